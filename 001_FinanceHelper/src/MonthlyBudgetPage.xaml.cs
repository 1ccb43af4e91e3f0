/*
 * Shows the monthly budget for the view model's CurrentBudgetDate and reloads its income and
 * expense items on every navigation to the page, so changes made on the new and edit pages appear.
 * Selecting an item stores it in App.ViewModel.MonthlyBudgetToEdit before opening the edit page,
 * which reads it; both list selections are cleared on return so the same item can be chosen again.
 * The email action builds a plain-text summary whose columns are lined up by measuring strings in
 * off-screen TextBlocks and padding them with spaces. Arriving within five seconds of opening an
 * ad undoes the last recorded ad click.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System.ComponentModel;
using System.Windows.Navigation;
using System.Windows.Media;

namespace FinanceHelper
{
    public partial class MonthlyBudgetPage : PhoneApplicationPage
    {
        /// <summary>
        /// Settings object read for the theme colour and for the ad-click records and count
        /// adjusted in OnNavigatedTo.
        /// </summary>
        AppSettings settings = new AppSettings();

        // Constructor
        public MonthlyBudgetPage()
        {
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            InitializeComponent();

            mainColor.Color = settings.CurrentColor.Color;
            Microsoft.Phone.Shell.SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);
            
            DataContext = App.ViewModel;
            // Trial installs make all three ad controls visible.
            if ((Application.Current as App).IsTrial)
            {
                adControl1.Visibility = System.Windows.Visibility.Visible;
                adControl2.Visibility = System.Windows.Visibility.Visible;
                adControl3.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void BtnRateApp_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        private void helpAppBarButton_Click(object sender, EventArgs e)
        {
            MessageBox.Show("This page is similar to the recurring budget setup page.  You have the same three tabs “Budget”, “Income” and “Expense”.  The difference here is that these income and expense entries will just be for this month.  If you chose to start with your recurring budget you will see an entry for “Monthly Funds”.  This is your remaining balance from your recurring budget after your normal monthly expenses.  This gives you a good starting point each month without requiring you to re-enter all your normal income and expense items every month.  Also, the items from your recurring budget that you chose to “Show on Monthly Budget” will be listed here.  To make adjustments to them simply click the name and the edit screen will allow you to adjust all the fields for that item.   For example if your water bill is 120.00 this month and you estimated 110.00 in your recurring budget you can adjust it here to accurately account for this months costs.  If for some reason this item is not needed this month you can always delete it from this monthly budget and it will still appear on your next monthly budget as long as you do not remove it from your recurring budget.   Here is also where you enter all your non-recurring income and expenses for this month.  Items like “Repair Car – 245.00” and “Dinner out - 65.00” will be entered here and only show on this month’s budget.\n\nYou have the option to email your monthly budget by selecting the ellipsis (...) button on the application bar.");
        }
        /// <summary>
        /// Two TextBlocks that are never added to the page serve as measuring tools in Segoe WP at
        /// size 10. Each candidate string is assigned to Text, its ActualWidth is read, and spaces
        /// are added until a target width is reached.
        /// </summary>
        private void emailMonthlyBudgetButton_Click(object sender, EventArgs e)
        {
            TextBlock tbFake = new TextBlock()
            {
                FontFamily = new FontFamily("Segoe WP"),
                FontSize = 10
            };

            TextBlock tbFake2 = new TextBlock()
            {
                FontFamily = new FontFamily("Segoe WP"),
                FontSize = 10
            };

            string monthlyIncome = App.ViewModel.ActualMonthlyBudget["Income"];
            string monthlyExpenses = App.ViewModel.ActualMonthlyBudget["Expenses"];
            string monthlyRemainder = App.ViewModel.ActualMonthlyBudget["Remainder"];

            tbFake.Text = App.ViewModel.ActualMonthlyBudget["Income"];
            tbFake2.Text = App.ViewModel.ActualMonthlyBudget["Expenses"];

            // The wider of the Income and Expenses totals sets the target width. All three totals,
            // Remainder included, are then left-padded until at least that wide; e.g. "980.00"
            // gains leading spaces until it measures as wide as "2,500.00". A Remainder wider than
            // both stays unpadded.
            string result = (tbFake.ActualWidth >= tbFake2.ActualWidth) ? App.ViewModel.ActualMonthlyBudget["Income"] : App.ViewModel.ActualMonthlyBudget["Expenses"];
            tbFake.Text = result;
            double maxWidthActualBudget = tbFake.ActualWidth;
            tbFake.Text = monthlyIncome;
            while (tbFake.ActualWidth < maxWidthActualBudget)
            {
                monthlyIncome = " " + monthlyIncome;
                tbFake.Text = monthlyIncome;
            }
            tbFake.Text = monthlyExpenses;
            while (tbFake.ActualWidth < maxWidthActualBudget)
            {
                monthlyExpenses = " " + monthlyExpenses;
                tbFake.Text = monthlyExpenses;
            }
            tbFake.Text = monthlyRemainder;
            while (tbFake.ActualWidth < maxWidthActualBudget)
            {
                monthlyRemainder = " " + monthlyRemainder;
                tbFake.Text = monthlyRemainder;
            }
            string monthlyBudgetEmailBody;
            // The key of the first ActualMonthlyBudget entry titles both the body heading and the
            // email subject; the fixed spacing after each label is the only alignment for the left
            // side of the totals.
            var monthlyBudgetItem = App.ViewModel.ActualMonthlyBudget.FirstOrDefault();
            string keyMonthlyBudget = monthlyBudgetItem.Key;
            monthlyBudgetEmailBody = keyMonthlyBudget + " Budget"
                        + "\nIncome:         " + monthlyIncome
                        + "\nExpenses:     " + monthlyExpenses
                        + "\nRemainder:  " + monthlyRemainder;

            double maxWidth;
            int maxLength = 0;
            string longestWord = string.Empty;
            double maxWidthText;
            int maxLengthText = 0;
            string longestWordText = string.Empty;
            // Income column widths come from two measurements: the longest description by
            // character count, measured with two extra spaces as a gap, and the longest n2 amount
            // string. A description with fewer characters can still render wider than maxWidth; it
            // then gets no padding.
            monthlyBudgetEmailBody += "\n\nIncome Items" + "\n";
            foreach (var item in App.ViewModel.MonthlyIncomeItems)
            {
                if (item.ItemDesc.Length > maxLength)
                {
                    maxLength = item.ItemDesc.Length;
                    longestWord = item.ItemDesc;
                }
                if (item.Amount.ToString("n2").Length > maxLengthText)
                {
                    maxLengthText = item.Amount.ToString("n2").Length;
                    longestWordText = item.Amount.ToString("n2");
                }
            }
            tbFake.Text = longestWord + "  ";
            maxWidth = tbFake.ActualWidth;
            tbFake.Text = longestWordText;
            maxWidthText = tbFake.ActualWidth;

            foreach (var item in App.ViewModel.MonthlyIncomeItems)
            {
                string frequency = string.Empty;
                switch (item.Frequency)
                {
                    case "W":
                        frequency = " - Weekly";
                        break;
                    case "B":
                        frequency = " - Bi-Weekly";
                        break;
                }
                string description = item.ItemDesc;
                tbFake.Text = description;
                // Descriptions are padded on the right and amounts on the left, so descriptions
                // line up at their start and amounts at their end. For example, if "12,000.00"
                // sets maxWidthText, then "45.00" gains leading spaces. Weekly and bi-weekly items
                // get a suffix; any other code, S included, gets none.
                while (tbFake.ActualWidth < maxWidth)
                {
                    description += " ";
                    tbFake.Text = description;
                }
                string amount = item.Amount.ToString("n2");
                tbFake.Text = amount;
                while (tbFake.ActualWidth < maxWidthText)
                {
                    amount = " " + amount;
                    tbFake.Text = amount;
                }
                monthlyBudgetEmailBody += description + amount + frequency + "\n";
            }
            monthlyBudgetEmailBody += "\n\nExpense Items" + "\n";
            // Only the description length is reset for expenses; maxLengthText and longestWordText
            // carry over, so the expense amount column is as wide as the widest amount across both
            // lists. With no expense items, longestWord keeps the income value, and that
            // measurement then goes unused.
            maxLength = 0;
            foreach (var item in App.ViewModel.MonthlyExpenseItems)
            {
                if (item.ItemDesc.Length > maxLength)
                {
                    maxLength = item.ItemDesc.Length;
                    longestWord = item.ItemDesc;
                }
                if (item.Amount.ToString("n2").Length > maxLengthText)
                {
                    maxLengthText = item.Amount.ToString("n2").Length;
                    longestWordText = item.Amount.ToString("n2");
                }
            }
            tbFake.Text = longestWord + "  ";
            maxWidth = tbFake.ActualWidth;
            tbFake.Text = longestWordText;
            maxWidthText = tbFake.ActualWidth;

            foreach (var item in App.ViewModel.MonthlyExpenseItems)
            {
                // Expense lines add " - " plus the due date in MM/dd form when one is set, and " -
                // Paid" when IsPaid is true; a null IsPaid counts as unpaid.
                string paid = string.Empty;
                if (item.DueDate != null)
                {
                    paid += " - " + item.DueDate.Value.ToString("MM/dd");
                }
                if (item.IsPaid != null)
                {
                    if (item.IsPaid.Value)
                    {
                        paid += " - Paid";
                    }
                }
                string frequency = string.Empty;
                switch (item.Frequency)
                {
                    case "W":
                        frequency = " - Weekly";
                        break;
                    case "B":
                        frequency = " - Bi-Weekly";
                        break;
                }
                string description = item.ItemDesc;
                tbFake.Text = description;
                while (tbFake.ActualWidth < maxWidth)
                {
                    description += " ";
                    tbFake.Text = description;
                }
                string amount = item.Amount.ToString("n2");
                tbFake.Text = amount;
                while (tbFake.ActualWidth < maxWidthText)
                {
                    amount = " " + amount;
                    tbFake.Text = amount;
                }
                monthlyBudgetEmailBody += description + amount + paid + frequency + "\n";
            }

            // Opens the phone's email compose screen with the subject and body filled in; the user
            // picks recipients and sends from there.
            EmailComposeTask emailComposeTask = new EmailComposeTask();
            emailComposeTask.Subject = "Monthly Budget For " + keyMonthlyBudget;
            emailComposeTask.Body = monthlyBudgetEmailBody;
            emailComposeTask.Show();
        }

        /// <summary>
        /// Before the new-item page opens, the view model's category list is reordered. It is
        /// sorted ascending by Category when the pivot is on a tab past index 1, and descending
        /// otherwise.
        /// </summary>
        private void newTaskAppBarButton_Click(object sender, EventArgs e)
        {
            if (PivotList.SelectedIndex > 1)
            {
                App.ViewModel.MonthlyBudgetCategoriesList = App.ViewModel.MonthlyBudgetCategoriesList.OrderBy(x => x.Category).ToList();
            }
            else
            {
                App.ViewModel.MonthlyBudgetCategoriesList = App.ViewModel.MonthlyBudgetCategoriesList.OrderByDescending(x => x.Category).ToList();
            }

            NavigationService.Navigate(new Uri("/NewMonthlyBudgetItemPage.xaml", UriKind.Relative));
        }

        private void BudgetItemsListBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            var listBox = sender as ListBox;
            // SelectedIndex -1 comes from the reset in OnNavigatedTo, which also raises this
            // event; skipping it stops that reset from opening the edit page. MonthlyBudgetToEdit
            // is set before navigating because the edit page's constructor reads it.
            if (listBox != null && listBox.SelectedIndex != -1)
            {
                var selectedBudgetListItem = listBox.SelectedItem as FinanceHelper.DataModel.MonthlyBudget;
                App.ViewModel.MonthlyBudgetToEdit = selectedBudgetListItem;
                NavigationService.Navigate(new Uri("/EditMonthlyBudgetItemPage.xaml", UriKind.Relative));
            }
        }

        /// <summary>
        /// After confirmation, the row's delete button passes its DataContext budget item to
        /// DeleteMonthlyBudgetItem; a sender that is not a Button deletes nothing.
        /// </summary>
        private void deleteTaskButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this budget item?",
            "Confirm Delete", MessageBoxButton.OKCancel);

            switch (result)
            {
                case MessageBoxResult.OK:
                    var button = sender as Button;
                    if (button != null)
                    {
                        var currentBudgetItem = button.DataContext as FinanceHelper.DataModel.MonthlyBudget;
                        App.ViewModel.DeleteMonthlyBudgetItem(currentBudgetItem);
                    }
                    
                    break;
                case MessageBoxResult.Cancel:
                    break;
            }
            this.Focus();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Same five-second quick-close rule as the edit page: the last recorded click is
            // removed, ClickCount drops by one and TimeAdOpened is cleared.
            if (App.ViewModel.TimeAdOpened != null)
            {
                if (DateTime.Now.AddSeconds(-5) <= App.ViewModel.TimeAdOpened && settings.AdsClickedToday.Count() > 0)
                {
                    settings.AdsClickedToday.RemoveAt(settings.AdsClickedToday.Count() - 1);
                    settings.ClickCount += -1;
                    App.ViewModel.TimeAdOpened = null;
                    MessageBox.Show("Please allow the ad time to load and yourself some time to review it before closing the ad.  We cannot count quick open and close transactions as views.");
                }
            }

            // Items are reloaded for CurrentBudgetDate on every arrival, including returns from
            // the edit and new-item pages. Both list selections are then cleared so tapping the
            // item just edited raises SelectionChanged again.
            DateTime budgetDate = App.ViewModel.CurrentBudgetDate;
            App.ViewModel.LoadMonthlyBudgetItemsFromDatabase(budgetDate);
            incomeBudgetItemsListBox.SelectedIndex = -1;
            expenseBudgetItemsListBox.SelectedIndex = -1;
        }
        /// <summary>
        /// A tap is counted through AccountForAdClick with the tapped control's AdUnitId only when
        /// settings report the paid version.
        /// </summary>
        public void adControl_Tap(object sender, EventArgs e)
        {
            if (settings.IsPaidVersion)
            {
                var config = sender as Microsoft.Advertising.Mobile.UI.AdControl;
                App.ViewModel.AccountForAdClick(config.AdUnitId);
            }
        }
    }
}
