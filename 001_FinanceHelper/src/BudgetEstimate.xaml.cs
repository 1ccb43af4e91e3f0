/*
 * Drives the recurring budget page: it binds to the shared view model held by App, shows the ad
 * controls in trial mode, and routes income and expense list actions to the new-item page, the
 * edit page or deletion through the view model. Its longest handler builds a plain-text email of
 * the budget totals and items. It pads each value with spaces until an offscreen TextBlock
 * measures it as wide as the widest value, so the columns line up even in a proportional font.
 * Pending view model changes are saved to the database whenever the page is navigated away from.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using FinanceHelper.DataModel;
 
namespace FinanceHelper
{
    public partial class BudgetEstimate : PhoneApplicationPage
    {
        /// <summary>
        /// A separate AppSettings instance, read here only for the theme color applied in the
        /// constructor.
        /// </summary>
        private AppSettings settings = new AppSettings();
        
        // Constructor
        public BudgetEstimate()
        {
            // Set before InitializeComponent so the bindings created by the XAML format numbers
            // and dates with the phone's current culture rather than the framework default.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            InitializeComponent();
            // The page's mainColor brush and the system tray background both take the color chosen
            // in settings.
            mainColor.Color = settings.CurrentColor.Color;
            Microsoft.Phone.Shell.SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);

            // Set the data context of the page to the view model
            DataContext = App.ViewModel;

            // Show banner ad if app is in trial mode
            App a = App.Current as App;
            // The ad controls keep their XAML visibility unless App reports trial mode, which App
            // recomputes on launch and on activation.
            if (a.IsTrial)
            {
                adControl1.Visibility = Visibility.Visible;
                adControl2.Visibility = Visibility.Visible;
                adControl3.Visibility = Visibility.Visible;
            }
        }

        private void BtnRateApp_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            // Opens the platform's store review page for this app; nothing comes back to the page.
            marketplaceReviewTask.Show();
        }

        private void emailRecurringBudgetButton_Click(object sender, EventArgs e)
        {
            // tb is never added to the visual tree; it serves only as a ruler whose ActualWidth
            // gives the width of whatever text is assigned, and tb2 lets a second value be
            // measured alongside it.
            TextBlock tb = new TextBlock();
            tb.FontFamily = new FontFamily("Segoe WP");
            tb.FontSize = 10;

            TextBlock tb2 = new TextBlock();
            tb2.FontFamily = new FontFamily("Segoe WP");
            tb2.FontSize = 10;

            // ActualBudget is read by string key; these local copies are padded below while the
            // dictionary entries stay unchanged.
            String monthlyIncome = App.ViewModel.ActualBudget["Income"];
            String monthlyExpenses = App.ViewModel.ActualBudget["Expenses"];
            String monthlyRemainder = App.ViewModel.ActualBudget["Remainder"];

            tb.Text = App.ViewModel.ActualBudget["Income"];
            tb2.Text = App.ViewModel.ActualBudget["Expenses"];
            // The target width is that of the wider of income and expenses; remainder is not part
            // of the comparison, so a remainder wider than both leaves its loop below without
            // running.
            String strTemp = tb.ActualWidth >= tb2.ActualWidth ? App.ViewModel.ActualBudget["Income"] : App.ViewModel.ActualBudget["Expenses"];
            tb.Text = strTemp;

            // Example: if income measures 60 and expenses 48, maxLen is 60, and expenses gains
            // leading spaces until it measures at least 60, so its last digit lines up under
            // income's.
            double maxLen = tb.ActualWidth;

            //Right-align numbers so they are listed in Dollars/Columns
            tb.Text = monthlyIncome;
            // Each pass prepends one space and remeasures; the loop stops at the first width at or
            // above maxLen, so a value can end up slightly wider than the target.
            while (tb.ActualWidth < maxLen)
            {
                monthlyIncome = " " + monthlyIncome;
                tb.Text = monthlyIncome;
            }

            tb.Text = monthlyExpenses;
            while (tb.ActualWidth < maxLen)
            {
                monthlyExpenses = " " + monthlyExpenses;
                tb.Text = monthlyExpenses;
            }

            tb.Text = monthlyRemainder;
            while (tb.ActualWidth < maxLen)
            {
                monthlyRemainder = " " + monthlyRemainder;
                tb.Text = monthlyRemainder;
            }

            // Keys with a trailing space hold the weekly figures; they are measured and padded
            // exactly like the monthly ones, but against their own width, maxLenW.
            String weeklyIncome = App.ViewModel.ActualBudget["Income "];
            String weeklyExpenses = App.ViewModel.ActualBudget["Expenses "];
            String weeklyRemainder = App.ViewModel.ActualBudget["Remainder "];

            tb.Text = App.ViewModel.ActualBudget["Income "];
            tb2.Text = App.ViewModel.ActualBudget["Expenses "];
            strTemp = tb.ActualWidth >= tb2.ActualWidth ? App.ViewModel.ActualBudget["Income "] : App.ViewModel.ActualBudget["Expenses "];
            tb.Text = strTemp;

            double maxLenW = tb.ActualWidth;

            //Right-align numbers so they are listed in Dollars/Columns
            tb.Text = weeklyIncome;
            while (tb.ActualWidth < maxLenW)
            {
                weeklyIncome = " " + weeklyIncome;
                tb.Text = weeklyIncome;
            }

            tb.Text = weeklyExpenses;
            while (tb.ActualWidth < maxLenW)
            {
                weeklyExpenses = " " + weeklyExpenses;
                tb.Text = weeklyExpenses;
            }

            tb.Text = weeklyRemainder;
            while (tb.ActualWidth < maxLenW)
            {
                weeklyRemainder = " " + weeklyRemainder;
                tb.Text = weeklyRemainder;
            }

           
            String bg;
            // The label spacing is fixed in these literals, so only the value padding adapts to
            // the measured text.
            bg = "Monthly\n" +
             "Income:         " + monthlyIncome + "\n" +
             "Expenses:     " + monthlyExpenses + "\n" +
             "Remainder:  " + monthlyRemainder + "\n\n" +
             "Weekly\n" +
             "Income:       " + weeklyIncome + "\n" +
             "Expenses:     " + weeklyExpenses + "\n" +
             "Remainder:  " + weeklyRemainder;

            // desScLen and amtCtrLen are target widths in pixels, while longestDesLen and
            // longestAmtLen are character counts used only to pick which string to measure.
            double desScLen = 0.0;
            int longestDesLen = 0;
            String longestDes = String.Empty;
            double amtCtrLen = 0.0;
            int longestAmtLen = 0;
            String longestAmt = String.Empty;

            bg += "\n\nIncome Items\n";
            foreach (Budget item2 in App.ViewModel.IncomeItems)
            {
                // The longest description and amount are chosen by character count rather than
                // measured width, so a shorter string of wider glyphs can measure wider than the
                // one picked.
                if (item2.ItemDesc.Length > longestDesLen)
                {
                    longestDesLen = item2.ItemDesc.Length;
                    longestDes = item2.ItemDesc;
                }
                if (item2.Amount.ToString("n2").Length > longestAmtLen)
                {
                    longestAmtLen = item2.Amount.ToString("n2").Length;
                    longestAmt = item2.Amount.ToString("n2");
                }
            }

            //Calculate length of longest notes field so can format
            tb.Text = longestDes + "  ";
            // The two trailing spaces are measured too, so every padded description ends with a
            // gap before its amount.
            desScLen = tb.ActualWidth;

            tb.Text = longestAmt;
            amtCtrLen = tb.ActualWidth;

            foreach (FinanceHelper.DataModel.Budget item2 in App.ViewModel.IncomeItems)
            {
                String monthlyWeekly = String.Empty;
                // Frequency codes other than M, B and W leave the label empty, so that line ends
                // in " - " alone.
                switch (item2.Frequency)
                {
                    case "M": monthlyWeekly = "Monthly"; break;
                    case "B": monthlyWeekly = "Bi-Weekly"; break;
                    case "W": monthlyWeekly = "Weekly"; break;
                }
                
                //Right-pad to same string length
                String itemDesc = item2.ItemDesc;
                tb.Text = itemDesc;
                // Descriptions are padded on the right so that the amount column starts at the
                // same measured offset on every line.
                while (tb.ActualWidth < desScLen)
                {
                    itemDesc += " ";
                    tb.Text = itemDesc;
                }

                //Right-align numbers so they are listed in Dollars/Columns
                String itemAmount = item2.Amount.ToString("n2");
                tb.Text = itemAmount;
                // Amounts are padded on the left so that their last digits line up.
                while (tb.ActualWidth < amtCtrLen)
                {
                    itemAmount = " " + itemAmount;
                    tb.Text = itemAmount;
                }

                // Each line reads: padded description, padded amount, a dash, then the frequency
                // label.
                bg = bg + itemDesc + itemAmount + " - " 
                    + monthlyWeekly + "\n";
            }

            bg += "\n\nExpense Items\n";
            // Only the description length resets here; longestAmtLen and longestAmt carry over
            // from the income pass, so the expense amount column is at least as wide as the widest
            // income amount. If every expense description is empty, longestDes keeps the income
            // value.
            longestDesLen = 0;
            foreach (Budget item2 in App.ViewModel.ExpenseItems)
            {
                if (item2.ItemDesc.Length > longestDesLen)
                {
                    longestDesLen = item2.ItemDesc.Length;
                    longestDes = item2.ItemDesc;
                }
                if (item2.Amount.ToString("n2").Length > longestAmtLen)
                {
                    longestAmtLen = item2.Amount.ToString("n2").Length;
                    longestAmt = item2.Amount.ToString("n2");
                }
            }

            //Calculate length of longest notes field so can format
            tb.Text = longestDes + "  ";
            desScLen = tb.ActualWidth;

            tb.Text = longestAmt;
            amtCtrLen = tb.ActualWidth;

            foreach (FinanceHelper.DataModel.Budget item2 in App.ViewModel.ExpenseItems)
            {
                String monthlyWeekly = String.Empty;
                switch (item2.Frequency)
                {
                    case "M": monthlyWeekly = "Monthly"; break;
                    case "B": monthlyWeekly = "Bi-Weekly"; break;
                    case "W": monthlyWeekly = "Weekly"; break;
                }

                //Right-pad to same string length
                String itemDesc = item2.ItemDesc;
                tb.Text = itemDesc;
                while (tb.ActualWidth < desScLen)
                {
                    itemDesc += " ";
                    tb.Text = itemDesc;
                }

                //Right-align numbers so they are listed in Dollars/Columns
                String itemAmount = item2.Amount.ToString("n2");
                tb.Text = itemAmount;
                while (tb.ActualWidth < amtCtrLen)
                {
                    itemAmount = " " + itemAmount;
                    tb.Text = itemAmount;
                }

                bg = bg + itemDesc + itemAmount + " - "
                    + monthlyWeekly + "\n";
            }

            // The email is only composed here; the user reviews and sends it from the platform
            // mail app.
            var emailComposeTask = new Microsoft.Phone.Tasks.EmailComposeTask
            {
                Subject = "Recurring Budget",
                Body = bg
            };
            emailComposeTask.Show();
        }

        /// <summary>
        /// Reorders the shared category list so its first entry matches the tab in use. Index 2 is
        /// the third tab, which the help text names Expenses, and ascending order puts "Expense"
        /// before "Income"; on the first two tabs, descending order puts "Income" first.
        /// </summary>
        private void newTaskAppBarButton_Click(object sender, EventArgs e)
        {
            //Set the default so it displays correctly on NewBudgetItemPage
            if (PivotList.SelectedIndex > 1)
            {
                App.ViewModel.BudgetCategoriesList = (from BudgetItemCategory bic in App.ViewModel.BudgetCategoriesList orderby bic.Category select bic).ToList();
            }
            else
            {
                App.ViewModel.BudgetCategoriesList = (from BudgetItemCategory bic in App.ViewModel.BudgetCategoriesList orderby bic.Category descending select bic).ToList();
            }

            // Navigate to the new page
            NavigationService.Navigate(new Uri("/NewBudgetItemPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Shows fixed help text only; it changes no state.
        /// </summary>
        private void helpAppBarButton_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Your recurring budget should contain all your recurring income (salary for example) and recurring expenses (house payment and car payment for example).  " +
                "Items that do not change from month to month like rent and salary can be entered once and only their remaining balance will be carried over to your monthly budgets.  " +
                "This will keep your monthly budgets from becoming cluttered.  " +
                "Items that do fluctuate can be entered in the recurring budget as an estimate and then flagged to “Show on Monthly Budget” so they will be automatically copied to each month’s monthly budget so the exact amount can be entered.  " +
                "For example if you estimate your Water Bill on your recurring budget at $140 but flag it to “Show on Monthly Budget” then when you create your monthly budget it will automatically be added for you but will also allow you to edit it for the exact amount that month.  " +
                "Items flagged to “Show on Monthly Budget” will appear in bold on your recurring budget.  " +
                "Enter one time income and expenses on the MONTHLY budgets. Items like “dinner with Mom - $40” or “Fix brakes on car - $245” or “bonus check - $500” will not be entered on your recurring budget just on the monthly budget where they happened.  " +
                "The screen has 3 tabs starting with “Budget” which displays your budget totals then “Income” which displays and allows you to add or delete income items and lastly “Expenses” which displays and allows you to add or delete expense items." +
                "\n\nYou have the option to email your recurring budget by selecting the ellipsis (...) button on the application bar.");
        }

        // Handle selection changed on Income and Expense ListBoxes
        private void BudgetItemsListBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // If selected index is -1 (no selection) do nothing
            if (sender as ListBox == null || (sender as ListBox).SelectedIndex == -1)
                return;

            // BudgetToEdit is set before navigating, so the chosen item is already in place on the
            // shared view model when the edit page loads.
            Budget budgetItemSelectedIndex = (sender as ListBox).SelectedItem as Budget;
            App.ViewModel.BudgetToEdit = budgetItemSelectedIndex;

            // Navigate to the new page
            NavigationService.Navigate(new Uri("/EditBudgetItemPage.xaml", UriKind.Relative));
        }

        private void deleteTaskButton_Click(object sender, RoutedEventArgs e)
        {
            // Ask user if they really want to delete it
            MessageBoxResult messageBoxResult = MessageBox.Show("Are you sure you want to delete this budget item?",
	            "Confirm Delete", MessageBoxButton.OKCancel);
            // Only OK deletes; Cancel, or any other result, goes straight on to the focus reset.
            switch (messageBoxResult)
            {
                case MessageBoxResult.OK:
					// Delete budget item
					Button button = sender as Button;
					// If it's (or what sender is) NULL do nothing
					if (button != null) 
					{
						// The item is read from the button's DataContext; the as-cast yields null
						// when that context is not a Budget.
						Budget item = button.DataContext as Budget;
						App.ViewModel.DeleteBudgetItem(item);
					}
                    break;
                case MessageBoxResult.Cancel:
                    //do nothing - we didn't delete the item
                    break;
            }

            //Set focus not on the button to avoid crash after deletion when the listboxitem that holded the button is no longer in tree so it can't get focus
            base.Focus();
        }
       
        /// <summary>
        /// Clearing both selections here means that returning from the edit page and tapping the
        /// same item again still raises SelectionChanged, and the handler's early return ignores
        /// the -1 set here.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            //Reset the selection index for each of the listBox when the page is navigated to
            incomeBudgetItemsListBox.SelectedIndex = -1;
            expenseBudgetItemsListBox.SelectedIndex = -1;
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Runs on every navigation away, including to the new-item and edit pages, so changes
            // held by the view model are written to the database before another page works with
            // it.
            App.ViewModel.SaveChangesToDB();
        }
    }
}
