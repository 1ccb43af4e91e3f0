/*
 * Creates a monthly budget for a chosen month and year from the recurring budget, the previous
 * month's leftover funds, or both. The constructor fills the month and year pickers so the current
 * month and year are preselected, and trims the start-balance choices when no monthly budget
 * exists yet. The OK handler refuses a duplicate month or an empty recurring budget. It then
 * builds an opening income item, together with any copies produced by
 * CopyApplicableItemsFromRecurringBudget, saves them through App.ViewModel, reloads the monthly
 * budgets and navigates back. OnNavigatedTo and adControl_Tap keep the ad click tally in
 * AppSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using FinanceHelper.ViewModel;
using System.Threading;
using FinanceHelper.DataModel;
using Microsoft.Phone.Tasks;
using Microsoft.Advertising.Mobile.UI;

namespace FinanceHelper
{
    public partial class AddNewMonthlyBudgetPage : PhoneApplicationPage
    {
        /// <summary>
        /// Settings instance shared by the constructor's colour setup and the ad click handling in
        /// OnNavigatedTo and adControl_Tap.
        /// </summary>
        private AppSettings settings = new AppSettings();
      
        // Constructor
        public AddNewMonthlyBudgetPage()
        {
            // Uses the thread's culture for the page language so bound values are formatted for
            // that culture.
            this.Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);

            InitializeComponent();

            mainColor.Color = settings.CurrentColor.Color;
            SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);

            App currentApp = Application.Current as App;
            if (currentApp.IsTrial)
            {
                this.adControl1.Visibility = Visibility.Visible;
            }

            IList<String> monthList = new List<string>();
            monthList.Add("January");
            monthList.Add("February");
            monthList.Add("March");
            monthList.Add("April");
            monthList.Add("May");
            monthList.Add("June");
            monthList.Add("July");
            monthList.Add("August");
            monthList.Add("September");
            monthList.Add("October");
            monthList.Add("November");
            monthList.Add("December");
            monthListPicker.ItemsSource = monthList;

            // The previous month's number, used as a zero-based index, lands on the current month:
            // in March, February gives 2, which is "March". In January, December gives 12, which
            // is out of range, so it wraps to 0 ("January").
            int currentMonth = DateTime.Now.AddMonths(-1).Month;
            if (currentMonth == 12)
            {
                currentMonth = 0;
            }
            monthListPicker.SelectedIndex = currentMonth;

            IList<int> yearList = new List<int>();
            yearList.Add(DateTime.Now.AddYears(-1).Year);
            yearList.Add(DateTime.Now.Year);
            yearList.Add(DateTime.Now.AddYears(1).Year);
            yearListPicker.ItemsSource = yearList;
            // Index 1 is the current year, between last year and next year.
            yearListPicker.SelectedIndex = 1;

            // With no monthly budgets yet, the first two start-balance choices are removed by
            // deleting index 0 twice.
            if (App.ViewModel.AllMonthlyBudgetDates.Count == 0)
            {
                startBalanceListPicker.Items.RemoveAt(0);
                startBalanceListPicker.Items.RemoveAt(0);
            }

            this.DataContext = App.ViewModel;
        }

        private void BtnRateApp_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask mrTask = new MarketplaceReviewTask();
            mrTask.Show();
        }


        private void appBarOkButton_Click(object sender, EventArgs e)
        {
            DateTime budgetDate;
            int month = 1;
            IList<MonthlyBudget> budgetItemsCopiedFromRecurring = new List<MonthlyBudget>();

            // A name that matches no case leaves month at its default of 1.
            string monthString = monthListPicker.SelectedItem.ToString();
            switch (monthString)
            {
                case "January": month = 1;
                    break;
                case "February": month = 2;
                    break;
                case "March": month = 3;
                    break;
                case "April": month = 4;
                    break;
                case "May": month = 5;
                    break;
                case "June": month = 6;
                    break;
                case "July": month = 7;
                    break;
                case "August": month = 8;
                    break;
                case "September": month = 9;
                    break;
                case "October": month = 10;
                    break;
                case "November": month = 11;
                    break;
                case "December": month = 12;
                    break;
            }

            // The picker holds ints, so parsing their string form gives back the selected year.
            int year = int.Parse(yearListPicker.SelectedItem.ToString());

            // Every monthly budget is keyed by the first day of its month, so the duplicate check
            // compares exact DateTime values.
            budgetDate = new DateTime(year, month, 1);

            //check to see if budget already exists
            if (App.ViewModel.AllMonthlyBudgetItems.Where(mb => mb.BudgetDate == budgetDate).Any())
            {
                MessageBox.Show("A budget already exists for this month and year.");
                return;
            }

            //check to make sure that budget recurring exists
            if (App.ViewModel.AllBudgetItems.Count < 1)
            {
                MessageBox.Show("You must setup your Recurring Budget before your monthly budgets.");
                return;
            }

            // Loads the target month's items before the totals and remaining funds below are read.
            App.ViewModel.LoadMonthlyBudgetItemsFromDatabase(budgetDate);

            decimal startAmount = 0;
            string itemDescription = "Monthly Funds";
            
            ContentControl startBalanceContentControl = (ContentControl) startBalanceListPicker.SelectedItem;
            if (startBalanceContentControl.Content.ToString() == "Recurring Budget Only")
            {
                // The recurring budget's remaining total is first adjusted by the items that get
                // copied in as separate rows.
                startAmount = App.ViewModel.TotalMontlyRemaining;
                startAmount = CopyApplicableItemsFromRecurringBudget(budgetItemsCopiedFromRecurring, startAmount, budgetDate);
            }
            else if (startBalanceContentControl.Content.ToString() == "Last Monthly Budget Only")
            {
                // GetLastMonthsRemainingFunds returns -1 when there is no budget for the prior
                // month. Creating a March budget gives the description "Feb Remaining", with the
                // abbreviation taken from the current culture.
                startAmount = App.ViewModel.GetLastMonthsRemainingFunds(budgetDate.AddMonths(-1));
                itemDescription = budgetDate.AddMonths(-1).ToString("MMM") + " Remaining";
                if (startAmount == -1)
                {
                    MessageBox.Show("You do not have a budget from last month to start from. You can create one or use the remaining funds from your Recurring Budget to start this month off.");
                    return;
                }
            }
            else
            {
                // Combined choice: the opening item carries last month's remainder, and an extra
                // "Monthly Funds" item carries the adjusted recurring total. If last month is
                // missing, the method returns before anything is saved.
                startAmount = App.ViewModel.GetLastMonthsRemainingFunds(budgetDate.AddMonths(-1));
                itemDescription = budgetDate.AddMonths(-1).ToString("MMM") + " Remaining";
                if (startAmount == -1)
                {
                    MessageBox.Show("You do not have a budget from last month to start from. You can create one or use the remaining funds from your Recurring Budget to start this month off.");
                    return;
                }
                string monthlyFundsDesc = "Monthly Funds";
                Decimal monthlyFundsAmount = App.ViewModel.TotalMontlyRemaining;
                monthlyFundsAmount = CopyApplicableItemsFromRecurringBudget(budgetItemsCopiedFromRecurring, monthlyFundsAmount, budgetDate);

                MonthlyBudget budgetItemMonthly = new MonthlyBudget()
                {
                    ItemDesc = monthlyFundsDesc,
                    BudgetDate = budgetDate,
                    Amount = monthlyFundsAmount,
                    Frequency = "S",
                    Category = App.ViewModel.IncomeCategory
                };

                // In this branch the "Monthly Funds" item is stored before the opening item and
                // the copied items.
                App.ViewModel.AddMonthlyBudgetItem(budgetItemMonthly);
            }

            // Opening income item, typed "S" and placed in the income category.
            MonthlyBudget budgetItem = new MonthlyBudget()
            {
                ItemDesc = itemDescription,
                BudgetDate = budgetDate,
                Amount = startAmount,
                Frequency = "S",
                Category = App.ViewModel.IncomeCategory
            };

            App.ViewModel.AddMonthlyBudgetItem(budgetItem);

            foreach (MonthlyBudget mb in budgetItemsCopiedFromRecurring)
            {
                App.ViewModel.AddMonthlyBudgetItem(mb);
            }

            // Reloads the month list so the new budget appears once the page navigates back.
            App.ViewModel.LoadMonthlyBudgetsFromDatabase();

            if (NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
            
        }

        /// <summary>
        /// Adds a monthly copy of each income and expense item flagged CopyToMonthlyBudget to the
        /// given list. It returns the amount with the monthly-equivalent value of each copied item
        /// removed: income is subtracted and expenses are added back. Each copy keeps the item's
        /// raw Amount and turns frequency "M" into "S".
        /// </summary>
        private decimal CopyApplicableItemsFromRecurringBudget(IList<MonthlyBudget> budgetItemsCopiedFromRecurring, decimal amount, DateTime budgetDate)
        {
            foreach (Budget budgetItem in App.ViewModel.IncomeItems.Where(b => b.CopyToMonthlyBudget))
            {
                MonthlyBudget budgetItemMonthly = new MonthlyBudget()
                {
                    ItemDesc = budgetItem.ItemDesc,
                    BudgetDate = budgetDate,
                    Amount = budgetItem.Amount,
                    Frequency = budgetItem.Frequency == "M" ? "S" : budgetItem.Frequency,
                    Category = budgetItem.Category.Category == "Income" ? App.ViewModel.IncomeCategory : App.ViewModel.ExpenseCategory,
                    IsPaid = false
                };

                budgetItemsCopiedFromRecurring.Add(budgetItemMonthly);

                // Weekly items are scaled by 4.3333 and bi-weekly items by 2.1666. For example, a
                // weekly income of 100 lowers the amount by 433.33. Any other frequency leaves the
                // amount unchanged.
                switch (budgetItem.Frequency)
                {
                    case "M":
                        amount = amount - budgetItem.Amount;
                        break;
                    case "W":
                        amount = amount - (budgetItem.Amount * 4.3333m);
                        break;
                    case "B":
                        amount = amount - (budgetItem.Amount * 2.1666m);
                        break;
                }
                       
            }

            foreach (Budget budgetItem in App.ViewModel.ExpenseItems.Where(b => b.CopyToMonthlyBudget))
            {
                DateTime? itemDueDate = null;
                // A DueDay that is null or not above zero leaves the copy without a due date.
                if (budgetItem.DueDay != null && budgetItem.DueDay > 0)
                {
                    int daysInMonth = DateTime.DaysInMonth(budgetDate.Year, budgetDate.Month);
                    int dayOfMonth = (int) budgetItem.DueDay;

                    // Clamps the due day to the month's length, so day 31 in a 30-day month
                    // becomes 30 and the DateTime constructor gets a valid day.
                    while (dayOfMonth > daysInMonth) //error if invalid day of month selected
                    {
                        dayOfMonth--;
                    }

                    itemDueDate = new DateTime(budgetDate.Year, budgetDate.Month, dayOfMonth);
                }

                MonthlyBudget budgetItemMonthly = new MonthlyBudget()
                {
                    ItemDesc = budgetItem.ItemDesc,
                    BudgetDate = budgetDate,
                    Amount = budgetItem.Amount,
                    Frequency = budgetItem.Frequency == "M" ? "S" : budgetItem.Frequency,
                    Category = App.ViewModel.ExpenseCategory,
                    DueDate = itemDueDate,
                    IsPaid = false
                };

                budgetItemsCopiedFromRecurring.Add(budgetItemMonthly);

                switch (budgetItem.Frequency)
                {
                    case "M":
                        amount = amount + budgetItem.Amount;
                        break;
                    case "W":
                        amount = amount + (budgetItem.Amount * 4.3333m);
                        break;
                    case "B":
                        amount = amount + (budgetItem.Amount * 2.1666m);
                        break;
                }
            }

            return amount;
        }

        private void appBarCancelButton_Click(object sender, EventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // An ad opened less than five seconds before the user came back is not counted: the
            // most recent entry in AdsClickedToday is removed and ClickCount is decremented.
            // TimeAdOpened is cleared only when the list is non-empty.
            if (App.ViewModel.TimeAdOpened != null)
            {
                DateTime fiveSecondsAgo = DateTime.Now.AddSeconds(-5);
                if (fiveSecondsAgo <= App.ViewModel.TimeAdOpened)
                {
                    if (settings.AdsClickedToday.Count() > 0)
                    {
                        settings.AdsClickedToday.RemoveAt(settings.AdsClickedToday.Count() - 1);
                        settings.ClickCount += -1;
                        App.ViewModel.TimeAdOpened = null;
                        MessageBox.Show("Please allow the ad time to load and yourself some time to review it before closing the ad.  We cannot count quick open and close transactions as views.");
                    }
                }
            }
        }

        public void adControl_Tap(object sender, EventArgs e)
        {
            // The click is recorded, by ad unit id, only when settings.IsPaidVersion is true.
            if (settings.IsPaidVersion)
            {
                AdControl originalAdControl = sender as AdControl;
                App.ViewModel.AccountForAdClick(originalAdControl.AdUnitId);
            }
        }
    }
}
