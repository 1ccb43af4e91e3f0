/*
 * Backs the budgeting screens with data-bound state over a LINQ to SQL store: fixed budget items
 * and loans go through one DataContext, while dated monthly budget items go through a second
 * context that is rebuilt each time a month is loaded. Load methods query the database into
 * observable collections, add and delete methods submit the change and then patch those same
 * collections, and each change ends by rebuilding a string dictionary of formatted totals that the
 * view binds to. The loan methods run an amortization loop over LoanToEdit, which must be set
 * first. It also counts unpaid due items for the start tile, writing their due dates to shared
 * storage, and tracks ad clicks per day in AppSettings.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Linq;
using System;
using FinanceHelper.DataModel;
using Microsoft.Phone.Shell;
using System.Windows.Controls;
using SharedDataLink;

namespace FinanceHelper.ViewModel
{
    public class BudgetViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Context for fixed budget items, their categories and loans; it lives as long as the view
        /// model, so the entities it loaded stay tracked and SaveChangesToDB can submit edits made
        /// to them.
        /// </summary>
        private BudgetDataContext budgetDB;
        /// <summary>
        /// Context for dated monthly items; it starts on the same connection string and
        /// LoadMonthlyBudgetItemsFromDatabase replaces it, so every monthly method works against
        /// whichever instance was created last.
        /// </summary>
        private BudgetDataContext resetableMonthlyBudgetDB;
        /// <summary>
        /// Kept so that a fresh monthly context can be built later against the same store.
        /// </summary>
        private string BudgetConnectionString;
        /// <summary>
        /// Read for the live tile threshold and on/off switch, and read and written by the ad click
        /// tracking.
        /// </summary>
        private AppSettings settings = new AppSettings();

        #region Constructor / Images
        public BudgetViewModel(string budgetConnectionString)
        {
            budgetDB = new BudgetDataContext(budgetConnectionString);
            resetableMonthlyBudgetDB = new BudgetDataContext(budgetConnectionString);
            BudgetConnectionString = budgetConnectionString;
        }

        public string HelpImage
        {
            get
            {
                // The theme resource is Visible under the dark theme, which picks the icons under
                // /Images; any other value picks the copies under /ImagesLight.
                if ((Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"] == Visibility.Visible)
                    return "/Images/appbar.questionmark.rest.png";
                else
                    return "/ImagesLight/appbar.questionmark.rest.png";
            }
            // The setter discards any value, so the returned path depends only on the current
            // theme.
            private set { }
        }

        public string MailImage
        {
            get
            {
                if ((Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"] == Visibility.Visible)
                    return "/Images/appbar.feature.email.rest.png";
                else
                    return "/ImagesLight/appbar.feature.email.rest.png";
            }
            private set { }
        }
        #endregion

        #region Fixed Budget Items

        #region Bindings
        private ObservableCollection<Budget> _allBudgetItems;
        /// <summary>
        /// Every set raises PropertyChanged, so replacing the collection rebinds the view; Add and
        /// Remove on the existing collection are reported by the collection itself.
        /// </summary>
        public ObservableCollection<Budget> AllBudgetItems
        {
            get { return _allBudgetItems; }
            set
            {
                _allBudgetItems = value;
                NotifyPropertyChanged("AllBudgetItems");
            }
        }

        private ObservableCollection<Budget> _incomeItems;
        public ObservableCollection<Budget> IncomeItems
        {
            get { return _incomeItems; }
            set
            {
                _incomeItems = value;
                NotifyPropertyChanged("IncomeItems");
            }
        }

        private ObservableCollection<Budget> _expenseItems;
        public ObservableCollection<Budget> ExpenseItems
        {
            get { return _expenseItems; }
            set
            {
                _expenseItems = value;
                NotifyPropertyChanged("ExpenseItems");
            }
        }

        /// <summary>
        /// Label-to-text rows built by LoadFixedBudget in display order; keys must be unique, which
        /// is why some labels carry a trailing space.
        /// </summary>
        private Dictionary<string, string> _actualBudget;
        public Dictionary<string, string> ActualBudget
        {
            get { return _actualBudget; }
            set
            {
                _actualBudget = value;
                NotifyPropertyChanged("ActualBudget");
            }
        }

        private List<BudgetItemCategory> _budgetCategoriesList;
        public List<BudgetItemCategory> BudgetCategoriesList
        {
            get { return _budgetCategoriesList; }
            set
            {
                _budgetCategoriesList = value;
                NotifyPropertyChanged("BudgetCategoriesList");
            }
        }
        #endregion

        /// <summary>
        /// Reloads all fixed items, splits them by category and recomputes the totals. The split
        /// reads each category's own BudgetItems relation rather than filtering AllBudgetItems, so
        /// an item under any other category name shows up only in AllBudgetItems.
        /// </summary>
        public void LoadBudgetItemsFromDatabase()
        {
            IQueryable<Budget> allBudgetsQuery = from Budget budget in budgetDB.BudgetItems
                                                 select budget;

            AllBudgetItems = new ObservableCollection<Budget>(allBudgetsQuery);

            IQueryable<BudgetItemCategory> budgetCategoriesQuery =
                    from BudgetItemCategory category in budgetDB.BudgetItemCategories
                    select category;

            foreach (BudgetItemCategory category in budgetCategoriesQuery)
            {
                // LoadFixedBudget at the end expects both the Income and Expense names to be
                // present, so that both collections have been set.
                switch (category.Category)
                {
                    case "Income":
                        IncomeItems = new ObservableCollection<Budget>(category.BudgetItems);
                        break;
                    case "Expense":
                        ExpenseItems = new ObservableCollection<Budget>(category.BudgetItems);
                        break;
                }
            }

            BudgetCategoriesList = budgetDB.BudgetItemCategories.ToList();

            LoadFixedBudget();
        }

        /// <summary>
        /// Turns each item's amount into a monthly and a weekly figure by its Frequency code and
        /// sums income and expenses separately, taking a month as 4.3333 weeks. A 1000 item with
        /// code "M" adds 1000 monthly and 1000 / 4.3333 ≈ 230.77 weekly; a 100 item with "W" adds
        /// 433.33 monthly and 100 weekly. Items with any other code add nothing.
        /// </summary>
        public void LoadFixedBudget()
        {
            var budget = new Dictionary<string, string>();

            decimal totalMonthlyIncome = 0, totalWeeklyIncome = 0;
            decimal totalMonthlyExpenses = 0, totalWeeklyExpenses = 0;

            foreach (Budget item in IncomeItems)
            {
                switch (item.Frequency)
                {
                    case "M":
                        totalMonthlyIncome += item.Amount;
                        totalWeeklyIncome += item.Amount / 4.3333m;
                        break;
                    case "W":
                        totalMonthlyIncome += item.Amount * 4.3333m;
                        totalWeeklyIncome += item.Amount;
                        break;
                    // Code "B" counts half the amount per week and 2.1666 times it per month, so
                    // an amount of 200 adds 100 weekly and 433.32 monthly.
                    case "B":
                        totalMonthlyIncome += item.Amount * 2.1666m;
                        totalWeeklyIncome += item.Amount / 2;
                        break;
                }
            }

            foreach (Budget item in ExpenseItems)
            {
                switch (item.Frequency)
                {
                    case "M":
                        totalMonthlyExpenses += item.Amount;
                        totalWeeklyExpenses += item.Amount / 4.3333m;
                        break;
                    case "W":
                        totalMonthlyExpenses += item.Amount * 4.3333m;
                        totalWeeklyExpenses += item.Amount;
                        break;
                    case "B":
                        totalMonthlyExpenses += item.Amount * 2.1666m;
                        totalWeeklyExpenses += item.Amount / 2;
                        break;
                }
            }

            // Stored unrounded on the public property; the dictionary below shows only the rounded
            // currency text.
            TotalMontlyRemaining = totalMonthlyIncome - totalMonthlyExpenses;

            var totalWeeklyRemaining = totalWeeklyIncome - totalWeeklyExpenses;

            // Keys with empty values act as headings and the empty-string key as a spacer row.
            // Dictionary.Add throws on a repeated key, so the weekly labels end in a space to
            // differ from the monthly ones.
            budget.Add("Monthly", string.Empty);
            // Math.Round with two digits rounds midpoints to even before the "c" format applies
            // the current culture's currency symbol.
            budget.Add("Income", Math.Round(totalMonthlyIncome, 2).ToString("c"));
            budget.Add("Expenses", Math.Round(totalMonthlyExpenses, 2).ToString("c"));
            budget.Add("Remainder", Math.Round(TotalMontlyRemaining, 2).ToString("c"));
            budget.Add(string.Empty, string.Empty);
            budget.Add("Weekly", string.Empty);
            budget.Add("Income ", Math.Round(totalWeeklyIncome, 2).ToString("c"));
            budget.Add("Expenses ", Math.Round(totalWeeklyExpenses, 2).ToString("c"));
            budget.Add("Remainder ", Math.Round(totalWeeklyRemaining, 2).ToString("c"));

            // Replacing the whole dictionary is what raises PropertyChanged; a Dictionary does not
            // report changes made to it in place.
            ActualBudget = budget;
        }

        /// <summary>
        /// Set only by LoadFixedBudget and carries no change notification.
        /// </summary>
        public decimal TotalMontlyRemaining { get; set; }

        /// <summary>
        /// Inserts and submits first, so the item reaches the bound collections only once the row
        /// is stored; if SubmitChanges throws, the collections stay unchanged. The item's Category
        /// must be set, since the switch reads its name to pick the list, and the totals are
        /// recomputed last.
        /// </summary>
        public void AddBudgetItem(Budget newBudgetItem)
        {
            budgetDB.BudgetItems.InsertOnSubmit(newBudgetItem);
            budgetDB.SubmitChanges();
            AllBudgetItems.Add(newBudgetItem);

            switch (newBudgetItem.Category.Category)
            {
                case "Income":
                    IncomeItems.Add(newBudgetItem);
                    break;
                case "Expense":
                    ExpenseItems.Add(newBudgetItem);
                    break;
            }

            LoadFixedBudget();
        }

        /// <summary>
        /// The bound lists change before SubmitChanges runs, and the totals are recomputed only
        /// after it returns.
        /// </summary>
        public void DeleteBudgetItem(Budget budgetItemForDelete)
        {
            AllBudgetItems.Remove(budgetItemForDelete);
            budgetDB.BudgetItems.DeleteOnSubmit(budgetItemForDelete);

            switch (budgetItemForDelete.Category.Category)
            {
                case "Income":
                    IncomeItems.Remove(budgetItemForDelete);
                    break;
                case "Expense":
                    ExpenseItems.Remove(budgetItemForDelete);
                    break;
            }

            budgetDB.SubmitChanges();

            LoadFixedBudget();
        }
        #endregion

        #region Monthly Budget Items

        #region Bindings
        /// <summary>
        /// One entry per distinct monthly budget date, newest first, filled by
        /// LoadMonthlyBudgetsFromDatabase.
        /// </summary>
        private ObservableCollection<MonthlyBudgetListItem> _allMonthlyBudgetDates;
        public ObservableCollection<MonthlyBudgetListItem> AllMonthlyBudgetDates
        {
            get { return _allMonthlyBudgetDates; }
            set
            {
                _allMonthlyBudgetDates = value;
                NotifyPropertyChanged("AllMonthlyBudgetDates");
            }
        }

        private ObservableCollection<MonthlyBudget> _allMonthlyBudgetItems;
        public ObservableCollection<MonthlyBudget> AllMonthlyBudgetItems
        {
            get { return _allMonthlyBudgetItems; }
            set
            {
                _allMonthlyBudgetItems = value;
                NotifyPropertyChanged("AllMonthlyBudgetItems");
            }
        }

        private ObservableCollection<MonthlyBudget> _monthlyIncomeItems;
        public ObservableCollection<MonthlyBudget> MonthlyIncomeItems
        {
            get { return _monthlyIncomeItems; }
            set
            {
                _monthlyIncomeItems = value;
                NotifyPropertyChanged("MonthlyIncomeItems");
            }
        }

        private ObservableCollection<MonthlyBudget> _monthlyExpenseItems;
        public ObservableCollection<MonthlyBudget> MonthlyExpenseItems
        {
            get { return _monthlyExpenseItems; }
            set
            {
                _monthlyExpenseItems = value;
                NotifyPropertyChanged("MonthlyExpenseItems");
            }
        }

        private List<MonthlyBudgetItemCategory> _monthlyBudgetCategoriesList;
        public List<MonthlyBudgetItemCategory> MonthlyBudgetCategoriesList
        {
            get { return _monthlyBudgetCategoriesList; }
            set
            {
                _monthlyBudgetCategoriesList = value;
                NotifyPropertyChanged("MonthlyBudgetCategoriesList");
            }
        }

        private Dictionary<string, string> _actualMonthlyBudget;
        public Dictionary<string, string> ActualMonthlyBudget
        {
            get { return _actualMonthlyBudget; }
            set
            {
                _actualMonthlyBudget = value;
                NotifyPropertyChanged("ActualMonthlyBudget");
            }
        }

        /// <summary>
        /// Set by LoadMonthlyBudgetItemsFromDatabase to the date it loaded; a plain property with
        /// no change notification.
        /// </summary>
        public DateTime CurrentBudgetDate { get; set; }
        #endregion

        /// <summary>
        /// Reads every monthly item through the current monthly context, then builds the list of
        /// months from the distinct BudgetDate values ordered by their date part, newest first. The
        /// IQueryable runs twice, once for the items and once for the dates, so both reflect the
        /// store at call time.
        /// </summary>
        public void LoadMonthlyBudgetsFromDatabase()
        {
            IQueryable<MonthlyBudget> monthlyBudgetByDateQuery = from MonthlyBudget budget in resetableMonthlyBudgetDB.MonthlyBudgetItems
                                                                 select budget;

            AllMonthlyBudgetItems = new ObservableCollection<MonthlyBudget>(monthlyBudgetByDateQuery);

            AllMonthlyBudgetDates = new ObservableCollection<MonthlyBudgetListItem>();

            var budgetDates = monthlyBudgetByDateQuery.Select(mb => mb.BudgetDate).Distinct().OrderByDescending(mb => mb.Date);

            foreach (var budgetDate in budgetDates)
            {
                var mbli = new MonthlyBudgetListItem(budgetDate);
                AllMonthlyBudgetDates.Add(mbli);
            }
        }

        public void LoadMonthlyBudgetItemsFromDatabase(DateTime budgetDate)
        {
            CurrentBudgetDate = budgetDate;
            // A new DataContext drops the tracked entities of the previous one, so the queries
            // below return stored rows rather than cached objects; the add, delete, save and live
            // tile methods that follow all use this new instance.
            resetableMonthlyBudgetDB = new BudgetDataContext(BudgetConnectionString);
            IQueryable<MonthlyBudgetItemCategory> budgetCategoriesQuery =
                from MonthlyBudgetItemCategory category in resetableMonthlyBudgetDB.MonthlyBudgetItemCategories
                select category;

            foreach (MonthlyBudgetItemCategory category in budgetCategoriesQuery)
            {
                switch (category.Category)
                {
                    case "Income":
                        // Items are matched on an exact BudgetDate, so a month is identified by
                        // the same DateTime value its items were created with. Income keeps store
                        // order, while expenses are sorted by DueDateSort and then by ItemDesc.
                        MonthlyIncomeItems = new ObservableCollection<MonthlyBudget>(category.BudgetItems.Where(bi => bi.BudgetDate == budgetDate));
                        break;
                    case "Expense":
                        MonthlyExpenseItems = new ObservableCollection<MonthlyBudget>(category.BudgetItems.Where(bi => bi.BudgetDate == budgetDate).OrderBy(bi => bi.DueDateSort).ThenBy(bi => bi.ItemDesc));
                        break;
                }
            }

            MonthlyBudgetCategoriesList = resetableMonthlyBudgetDB.MonthlyBudgetItemCategories.ToList();

            LoadMonthlyBudget(budgetDate);
        }

        /// <summary>
        /// Marks every item of one budget date for deletion and removes them all in a single
        /// SubmitChanges. The bound monthly collections are not touched, so they keep the removed
        /// items until a load method runs again.
        /// </summary>
        public void DeleteMonthlyBudgetItmes(DateTime budgetDate)
        {
            IQueryable<MonthlyBudget> budgetsForDeletion = from MonthlyBudget budget in resetableMonthlyBudgetDB.MonthlyBudgetItems
                                                           where budget.BudgetDate == budgetDate
                                                           select budget;

            foreach (MonthlyBudget budget in budgetsForDeletion)
            {
                resetableMonthlyBudgetDB.MonthlyBudgetItems.DeleteOnSubmit(budget);
            }

            resetableMonthlyBudgetDB.SubmitChanges();
        }

        /// <summary>
        /// Nets one month's raw amounts: Income rows add and rows of any other category subtract,
        /// with no frequency scaling. Income 3000 with expenses 1200 and 800 returns 1000. A date
        /// with no rows returns -1.
        /// </summary>
        public decimal GetLastMonthsRemainingFunds(DateTime budgetDate)
        {
            decimal amount = 0;
            IQueryable<MonthlyBudget> lastMonthsBudgetQuery = from MonthlyBudget budget in resetableMonthlyBudgetDB.MonthlyBudgetItems
                                                              where budget.BudgetDate == budgetDate
                                                              select budget;

            // Count runs as its own database query, separate from the enumeration in the loop
            // below.
            if (lastMonthsBudgetQuery == null || lastMonthsBudgetQuery.Count() < 1)
                return -1;

            foreach (MonthlyBudget item in lastMonthsBudgetQuery)
            {
                if (item.Category.Category == "Income")
                    amount = amount + item.Amount;
                else
                    amount = amount - item.Amount;
            }

            return amount;
        }

        /// <summary>
        /// Queried on each read from the current monthly context; First throws
        /// InvalidOperationException when no category has this name. The result belongs to the same
        /// context that AddMonthlyBudgetItem inserts into.
        /// </summary>
        public MonthlyBudgetItemCategory IncomeCategory
        {
            get
            {
                IQueryable<MonthlyBudgetItemCategory> budgetCategoriesQuery = from MonthlyBudgetItemCategory category in resetableMonthlyBudgetDB.MonthlyBudgetItemCategories
                                                                              where category.Category == "Income"
                                                                              select category;

                return budgetCategoriesQuery.First();
            }
        }

        /// <summary>
        /// Same as IncomeCategory, for the Expense name.
        /// </summary>
        public MonthlyBudgetItemCategory ExpenseCategory
        {
            get
            {
                IQueryable<MonthlyBudgetItemCategory> budgetCategoriesQuery = from MonthlyBudgetItemCategory category in resetableMonthlyBudgetDB.MonthlyBudgetItemCategories
                                                                              where category.Category == "Expense"
                                                                              select category;

                return budgetCategoriesQuery.First();
            }
        }

        /// <summary>
        /// Same order as AddBudgetItem: store first, then the bound lists, then the totals, here
        /// for the new item's BudgetDate.
        /// </summary>
        public void AddMonthlyBudgetItem(MonthlyBudget newBudgetItem)
        {
            resetableMonthlyBudgetDB.MonthlyBudgetItems.InsertOnSubmit(newBudgetItem);
            resetableMonthlyBudgetDB.SubmitChanges();
            AllMonthlyBudgetItems.Add(newBudgetItem);

            switch (newBudgetItem.Category.Category)
            {
                case "Income":
                    MonthlyIncomeItems.Add(newBudgetItem);
                    break;
                case "Expense":
                    MonthlyExpenseItems.Add(newBudgetItem);
                    break;
            }

            LoadMonthlyBudget(newBudgetItem.BudgetDate);
        }

        /// <summary>
        /// Marks the delete, updates the income or expense list, then submits and recomputes the
        /// totals for the item's date.
        /// </summary>
        public void DeleteMonthlyBudgetItem(MonthlyBudget budgetItemForDelete)
        {
            resetableMonthlyBudgetDB.MonthlyBudgetItems.DeleteOnSubmit(budgetItemForDelete);

            switch (budgetItemForDelete.Category.Category)
            {
                case "Income":
                    MonthlyIncomeItems.Remove(budgetItemForDelete);
                    break;
                case "Expense":
                    MonthlyExpenseItems.Remove(budgetItemForDelete);
                    break;
            }

            resetableMonthlyBudgetDB.SubmitChanges();

            LoadMonthlyBudget(budgetItemForDelete.BudgetDate);
        }

        /// <summary>
        /// Builds the monthly summary from MonthlyIncomeItems and MonthlyExpenseItems, so it
        /// reflects whatever month those lists currently hold. Code "S" counts the amount once per
        /// month, "W" 4.3333 times and "B" 2.1666 times; any other code adds nothing.
        /// </summary>
        private void LoadMonthlyBudget(DateTime budgetDate)
        {
            var budget = new Dictionary<string, string>();

            decimal totalMonthlyIncome = 0, totalWeeklyIncome = 0;
            decimal totalMonthlyExpenses = 0, totalWeeklyExpenses = 0;

            foreach (MonthlyBudget item in MonthlyIncomeItems)
            {
                switch (item.Frequency)
                {
                    case "S":
                        totalMonthlyIncome += item.Amount;
                        totalWeeklyIncome += item.Amount / 4.3333m;
                        break;
                    case "W":
                        totalMonthlyIncome += item.Amount * 4.3333m;
                        totalWeeklyIncome += item.Amount;
                        break;
                    case "B":
                        totalMonthlyIncome += item.Amount * 2.1666m;
                        totalWeeklyIncome += item.Amount / 2;
                        break;
                }
            }

            foreach (MonthlyBudget item in MonthlyExpenseItems)
            {
                switch (item.Frequency)
                {
                    case "S":
                        totalMonthlyExpenses += item.Amount;
                        totalWeeklyExpenses += item.Amount / 4.3333m;
                        break;
                    case "W":
                        totalMonthlyExpenses += item.Amount * 4.3333m;
                        totalWeeklyExpenses += item.Amount;
                        break;
                    case "B":
                        totalMonthlyExpenses += item.Amount * 2.1666m;
                        totalWeeklyExpenses += item.Amount / 2;
                        break;
                }
            }

            var totalMonthlyRemaining = totalMonthlyIncome - totalMonthlyExpenses;

            var totalWeeklyRemaining = totalWeeklyIncome - totalWeeklyExpenses;

            // The first key is the month name of budgetDate in the current culture, shown as a
            // heading; the single-space key and value form a spacer row whose key differs from
            // every other label.
            budget.Add(budgetDate.ToString("MMMM"), string.Empty);
            budget.Add("Budget", string.Empty);
            budget.Add(" ", " ");
            budget.Add("Income", Math.Round(totalMonthlyIncome, 2).ToString("c"));
            budget.Add("Expenses", Math.Round(totalMonthlyExpenses, 2).ToString("c"));
            budget.Add("Remainder", Math.Round(totalMonthlyRemaining, 2).ToString("c"));

            ActualMonthlyBudget = budget;
        }
        #endregion

        #region Amortization Schedule

        #region Bindings
        /// <summary>
        /// Filled by CalculateAmortizationScheduleItems; these are plain properties, so the view
        /// sees new values only when it reads them again.
        /// </summary>
        public int NumberOfPayments { get; set; }
        public decimal CumulativeInterest { get; set; }
        public string LoanTerm { get; set; }
        public IList<AmortizationSchedule> LoanAmortizationSchedule { get; set; }
        #endregion

        /// <summary>
        /// Simulates the loan in LoanToEdit, which must be set first, adding extraPayment to each
        /// payment due on or after extraPaymentStartDate. It returns the total rounded interest and
        /// reports the payment count through the out parameter. Unlike the schedule method, it has
        /// no cap on the number of payments and runs until the balance reaches zero.
        /// </summary>
        public decimal CalculateCumulativeInterest(decimal extraPayment, DateTime extraPaymentStartDate, out int numberOfPayments)
        {
            decimal principle = LoanToEdit.LoanAmount;
            decimal interestRate = LoanToEdit.InterestRate;
            int paymentsPerYear = LoanToEdit.PaymentsPerYear;
            decimal paymentAmount = 0;
            DateTime paymentDueDate = LoanToEdit.FirstPaymentDate;

            decimal cumulativeInterest = 0;
            decimal periodBalance = principle;
            decimal periodPrincipal = 0;

            decimal periodInterest = 0;

            int tempPaymentNumbers = 1;

            while (periodBalance > 0)
            {
                try
                {
                    if (paymentDueDate >= extraPaymentStartDate)
                        paymentAmount = LoanToEdit.PaymentAmount + extraPayment;
                    else
                        paymentAmount = LoanToEdit.PaymentAmount;

                    // InterestRate is a yearly percentage spread over the payments in a year: a
                    // balance of 10000 at 6 with 12 payments a year gives 10000 × 6 / 1200 = 50
                    // interest, so a 200 payment puts 150 toward principal and leaves 9850.
                    periodInterest = periodBalance * (interestRate / (decimal)(paymentsPerYear * 100));

                    // Principal is taken from the unrounded interest, while only the rounded
                    // interest is added to the running total.
                    periodPrincipal = paymentAmount - periodInterest;

                    periodInterest = Math.Round(periodInterest, 2);

                    cumulativeInterest += periodInterest;

                    // The last payment is cut to the remaining balance, so the balance lands
                    // exactly on zero and the loop ends.
                    if (periodPrincipal > periodBalance)
                        periodPrincipal = periodBalance;

                    periodBalance = periodBalance - periodPrincipal;

                    // Due dates step one calendar month per payment whatever PaymentsPerYear says;
                    // the date only decides when the extra payment starts.
                    paymentDueDate = paymentDueDate.AddMonths(1);
                }
                catch (Exception)
                {
                    // Any exception inside an iteration, such as AddMonths passing
                    // DateTime.MaxValue or a decimal overflow, ends the run with -1 and a count of
                    // zero.
                    numberOfPayments = 0;
                    return -1;
                }

                // The counter starts at 1 and is bumped after every payment, so it ends one past
                // the number of payments made, hence the -1 below, as in the schedule method.
                tempPaymentNumbers++;
            }

            numberOfPayments = tempPaymentNumbers - 1;

            return Math.Round(cumulativeInterest, 2);
        }

        /// <summary>
        /// Builds the full schedule for LoanToEdit using its own ExtraPaymentAmount and
        /// ExtraPaymentStartDate, then publishes the count, total interest, rows and term text on
        /// the binding properties. The interest and principal steps match
        /// CalculateCumulativeInterest.
        /// </summary>
        public void CalculateAmortizationScheduleItems()
        {
            decimal principle = LoanToEdit.LoanAmount;
            decimal interestRate = LoanToEdit.InterestRate;
            int loanPeriod = LoanToEdit.LoanPeriod;
            int paymentsPerYear = LoanToEdit.PaymentsPerYear;
            decimal paymentAmount = 0;

            IList<AmortizationSchedule> loanSchedule = new List<AmortizationSchedule>();

            decimal cumulativeInterest = 0;
            decimal periodBalance = principle;
            decimal periodPrincipal = 0;

            decimal periodInterest = 0;
            DateTime paymentDueDate = LoanToEdit.FirstPaymentDate;
            int paymentNumber = 1;

            while (periodBalance > 0)
            {
                // Stops after LoanPeriod × PaymentsPerYear payments even if a balance remains, so
                // a LoanPeriod of 30 with 12 payments a year allows at most 360 rows.
                if (paymentNumber > loanPeriod * paymentsPerYear)
                    break;

                if (paymentDueDate >= LoanToEdit.ExtraPaymentStartDate)
                    paymentAmount = LoanToEdit.PaymentAmount + LoanToEdit.ExtraPaymentAmount;
                else
                    paymentAmount = LoanToEdit.PaymentAmount;

                periodInterest = periodBalance * (interestRate / (decimal)(paymentsPerYear * 100));

                periodPrincipal = paymentAmount - periodInterest;

                periodInterest = Math.Round(periodInterest, 2);

                cumulativeInterest += periodInterest;

                if (periodPrincipal > periodBalance)
                    periodPrincipal = periodBalance;

                // BeginningBalance is the balance before this payment's principal comes off;
                // Principal is rounded for display, while the unrounded value reduces the balance.
                var loanPayment = new AmortizationSchedule
                {
                    PaymentNumber = paymentNumber,
                    BeginningBalance = periodBalance,
                    Principal = Math.Round(periodPrincipal, 2),
                    Interest = periodInterest,
                    CumulativeInterest = cumulativeInterest,
                    PaymentDate = paymentDueDate
                };

                loanSchedule.Add(loanPayment);

                periodBalance = periodBalance - periodPrincipal;

                paymentDueDate = paymentDueDate.AddMonths(1);

                paymentNumber++;
            }

            // paymentNumber ends one past the last row, so subtracting 1 gives the number of rows.
            NumberOfPayments = paymentNumber - 1;
            CumulativeInterest = cumulativeInterest;
            LoanAmortizationSchedule = loanSchedule;
            LoanTerm = CalculateLoanTerm(paymentNumber - 1);
        }

        /// <summary>
        /// Splits a payment count into whole years of 12 plus leftover months: 125 gives "10 Years
        /// 5 Months", 120 gives "10 Years", and 0 gives "0 Years".
        /// </summary>
        private string CalculateLoanTerm(int numberOfPayments)
        {
            int years = numberOfPayments / 12;
            int months = numberOfPayments - years * 12;

            if (months > 0)
                return string.Format("{0} Years {1} Months", years, months);
            else
                return string.Format("{0} Years", years);
        }
        #endregion

        #region Loan Calculator

        #region Bindings
        private ObservableCollection<Loan> _allLoans;
        public ObservableCollection<Loan> AllLoans
        {
            get { return _allLoans; }
            set
            {
                _allLoans = value;
                NotifyPropertyChanged("AllLoans");
            }
        }

        //This is used as a temporary variable so our collection doesn't get updated before we hit save.
        private Loan _loanToEdit;
        public Loan LoanToEdit
        {
            get { return _loanToEdit; }
            set
            {
                _loanToEdit = value;
                NotifyPropertyChanged("LoanToEdit");
            }
        }
        #endregion

        //This is used as a temporary variable so our collection doesn't get updated before we hit save.
        private Budget _budgetToEdit;
        public Budget BudgetToEdit
        {
            get { return _budgetToEdit; }
            set
            {
                _budgetToEdit = value;
                NotifyPropertyChanged("BudgetToEdit");
            }
        }

        //This is used as a temporary variable so our collection doesn't get updated before we hit save.
        //This entity only exists in monthly budget items because they are tied to a date.  Other wise it is just like a regular budget item
        private MonthlyBudget _monthlyBudgetToEdit;
        public MonthlyBudget MonthlyBudgetToEdit
        {
            get { return _monthlyBudgetToEdit; }
            set
            {
                _monthlyBudgetToEdit = value;
                NotifyPropertyChanged("MonthlyBudgetToEdit");
            }
        }

        /// <summary>
        /// Loads every loan through the long-lived context; AddLoan and DeleteLoan then keep
        /// AllLoans in step after each submit.
        /// </summary>
        public void LoadLoansFromDatabase()
        {
            var query = from Loan loan in budgetDB.Loans
                        select loan;

            AllLoans = new ObservableCollection<Loan>(query);
        }

        /// <summary>
        /// The loan joins AllLoans only after SubmitChanges returns.
        /// </summary>
        public void AddLoan(Loan newLoan)
        {
            budgetDB.Loans.InsertOnSubmit(newLoan);
            budgetDB.SubmitChanges();
            AllLoans.Add(newLoan);
        }

        /// <summary>
        /// The loan leaves AllLoans only after the delete has been submitted.
        /// </summary>
        public void DeleteLoan(Loan loanToDelete)
        {
            budgetDB.Loans.DeleteOnSubmit(loanToDelete);
            budgetDB.SubmitChanges();
            AllLoans.Remove(loanToDelete);
        }
        #endregion

        /// <summary>
        /// Notify binding that we have changed this collection
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(string propertyName)
        {
            // The event is null when nothing has subscribed, and invoking it then would throw.
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Submits pending changes on the fixed budget and loan context, such as edits made to
        /// entities it tracks.
        /// </summary>
        public void SaveChangesToDB()
        {
            budgetDB.SubmitChanges();
        }

        /// <summary>
        /// Submits pending changes on whichever monthly context is current.
        /// </summary>
        public void SaveChangesToResetableMonthlyBudgetDB()
        {
            resetableMonthlyBudgetDB.SubmitChanges();
        }

        #region Integrated Live Tile
        /// <summary>
        /// Collects the due dates of unpaid monthly items, writes them with the due-soon threshold
        /// to shared storage through MutexedIsoStorageFile, then counts them for the tile. An item
        /// counts as unpaid when IsPaid is null or false, and only items with a DueDate are taken.
        /// Returns the back-of-tile text and puts in count the number due within the threshold,
        /// past-due items included.
        /// </summary>
        public string GetLiveTileInfoUpdateIsoStore(out int count)
        {
            int daysTillShowAsDue = settings.DaysTillShowAsDue;

            List<DateTime> nonPaidItemsDue = new List<DateTime>();

            var allMonthlyItems = from b in resetableMonthlyBudgetDB.MonthlyBudgetItems
                                  where (!b.IsPaid.HasValue || (b.IsPaid.HasValue && !b.IsPaid.Value)) && b.DueDate.HasValue
                                  select b;

            foreach (var mb in allMonthlyItems)
            {
                nonPaidItemsDue.Add(mb.DueDate.Value);
            }

            var isd = new IsoStorageData()
            {
                NonPaidItemsDue = nonPaidItemsDue,
                DaysTillShowAsDue = daysTillShowAsDue
            };

            MutexedIsoStorageFile.Write(isd);

            // This query builds on allMonthlyItems and runs again for each Count. With a threshold
            // of 3 days, today the 10th and unpaid items due the 8th, 11th, 12th and 20th, count
            // is 3, pastCount 1 and dueCount 2, giving "2 Due", a blank line, then "1 Past Due".
            IQueryable<MonthlyBudget> totalDue = from b in allMonthlyItems
                                                 where b.DueDate <= DateTime.Today.AddDays(daysTillShowAsDue)
                                                 select b;
            
            count = totalDue.Count();

            IQueryable<MonthlyBudget> totalPastDue = from b in allMonthlyItems
                                                     where b.DueDate < DateTime.Today
                                                     select b;
            
            var pastCount = totalPastDue.Count();
            var dueCount = count - pastCount;

            return dueCount.ToString() + " Due\n\n" + pastCount.ToString() + " Past Due";
        }

        /// <summary>
        /// Refreshes the first tile in ShellTile.ActiveTiles, which is the application's primary
        /// tile. The storage write in GetLiveTileInfoUpdateIsoStore happens even when live tile
        /// updates are turned off.
        /// </summary>
        public void UpdateLiveTile()
        {
            int count;
            string tileContext = GetLiveTileInfoUpdateIsoStore(out count);

            var tile = ShellTile.ActiveTiles.First();
            if (tile != null)
            {
                StandardTileData data;
                // With updates enabled, the front shows the due count and the back shows the due
                // text; otherwise the count and the back content are cleared.
                if (settings.EnableLiveTileUpdate)
                {
                    data = new StandardTileData
                    {
                        Title = "",
                        BackgroundImage = new Uri("/Images/LiveTile.png", UriKind.Relative),
                        Count = count,
                        BackTitle = "",
                        BackBackgroundImage = new Uri("/Images/LiveTileBack.png", UriKind.Relative),
                        BackContent = tileContext
                    };
                    tile.Update(data);
                }
                else
                {
                    data = new StandardTileData
                    {
                        Title = "",
                        BackgroundImage = new Uri("/Images/LiveTile.png", UriKind.Relative),
                        Count = 0,
                        BackTitle = "",
                        BackBackgroundImage = new Uri("", UriKind.Relative),
                        BackContent = ""
                    };
                    tile.Update(data);
                } 
            }
        }
        #endregion

        #region Track Ad Count
        /// <summary>
        /// Set to the current time whenever a click is counted; left unchanged for a repeat click.
        /// </summary>
        public DateTime? TimeAdOpened { get; set; }

        /// <summary>
        /// Counts at most one click per ad unit per day. The first call on a new day resets the
        /// stored list to just this unit and records the date; later calls that day add and count
        /// only a unit not yet in the list. ClickCount keeps growing across days.
        /// </summary>
        public void AccountForAdClick(string adUnitId)
        {
            if (settings.ResetAdsClickedDate != DateTime.Today.Date)
            {
                settings.ResetAdsClickedDate = DateTime.Today.Date;
                settings.AdsClickedToday.Clear();
                var ad = new List<string>();
                ad.Add(adUnitId);
                settings.AdsClickedToday = ad;
                settings.ClickCount += 1;
                TimeAdOpened = DateTime.Now;
            }
            else
            {
                if (!settings.AdsClickedToday.Contains(adUnitId))
                {
                    settings.AdsClickedToday.Add(adUnitId);
                    settings.ClickCount += 1;
                    TimeAdOpened = DateTime.Now;
                }
            }
        }
        #endregion

        #region Data-Binding Stuff
        /// <summary>
        /// Raised by NotifyPropertyChanged for each bound property that is replaced.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #endregion
    }
}
