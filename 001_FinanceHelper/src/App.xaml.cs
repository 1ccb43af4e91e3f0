using System.Diagnostics;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Controls;
using System.Data.Linq;
using FinanceHelper.DataModel;
using Microsoft.Phone.Data.Linq;
using System.Collections.Generic;
using Microsoft.Phone.Scheduler;

namespace FinanceHelper
{
    public partial class App : Application
    {
        /// <summary>
        /// Created once in the App constructor after the database is ready; pages read it through
        /// ViewModel.
        /// </summary>
        private static FinanceHelper.ViewModel.BudgetViewModel viewModel = null;
        /// <summary>
        /// Doubles as the database schema version. Raising it triggers the upgrade steps below on
        /// existing installs.
        /// </summary>
        public static int APP_VERSION = 5;
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// A static ViewModel used by the views to bind against.
        /// </summary>
        /// <returns>The ViewModel object.</returns>
        public static FinanceHelper.ViewModel.BudgetViewModel ViewModel
        {
            get
            {
                return viewModel;
            }
        }

        public AppSettings settings = new AppSettings();
        // App.xaml.cs
        Microsoft.Phone.Marketplace.LicenseInformation _licenseInformation = new Microsoft.Phone.Marketplace.LicenseInformation();
        /// <summary>
        /// Ads show until CheckTrialMode runs and decides otherwise.
        /// </summary>
        bool _isTrial = true; // set default value to true;

        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {

            // Global handler for uncaught exceptions.
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Create the database if it does not exist.
            string DBConnectionString = "Data Source=isostore:/FinanceHelper.sdf";
            using (BudgetDataContext db = new BudgetDataContext(DBConnectionString))
            {
                // A fresh database is seeded with one Income and one Expense category for both
                // recurring and monthly budgets. It is then stamped with the current version, so
                // no upgrade step ever runs on it.
                if (db.DatabaseExists() == false)
                {
                    //Create the database
                    db.CreateDatabase();

                    //Create the Budget Category List
                    BudgetItemCategory itemCategory1 = new BudgetItemCategory()
                    {
                        Category = "Income"
                    };
                    db.BudgetItemCategories.InsertOnSubmit(itemCategory1);

                    BudgetItemCategory itemCategory2 = new BudgetItemCategory()
                    {
                        Category = "Expense"
                    };
                    db.BudgetItemCategories.InsertOnSubmit(itemCategory2);

                    MonthlyBudgetItemCategory itemCategory3 = new MonthlyBudgetItemCategory()
                    {
                        Category = "Income"
                    };
                    db.MonthlyBudgetItemCategories.InsertOnSubmit(itemCategory3);

                    MonthlyBudgetItemCategory itemCategory4 = new MonthlyBudgetItemCategory()
                    {
                        Category = "Expense"
                    };
                    db.MonthlyBudgetItemCategories.InsertOnSubmit(itemCategory4);
                    //Save changes to the database.
                    db.SubmitChanges();
                    // The version is stamped after SubmitChanges so the seed rows exist before the
                    // schema is marked current.
                    DatabaseSchemaUpdater dbUpdater = db.CreateDatabaseSchemaUpdater();
                    dbUpdater.DatabaseSchemaVersion = APP_VERSION;
                    dbUpdater.Execute();
                }
                else
                {
                    DatabaseSchemaUpdater dbUpdater = db.CreateDatabaseSchemaUpdater();
                    int currDBSchemaVersion = dbUpdater.DatabaseSchemaVersion;

                    // Upgrade steps are cumulative and keyed on the stored version. For example, a
                    // version 1 database gets the three new columns and is stamped 5 in one
                    // Execute call.
                    if (currDBSchemaVersion < APP_VERSION)
                    {                        
                        if (currDBSchemaVersion < 2)
                        {
                            // These columns must exist before the view model loads, because the
                            // mapped entities reference them.
                            dbUpdater.AddColumn<FinanceHelper.DataModel.MonthlyBudget>("DueDate");
                            dbUpdater.AddColumn<FinanceHelper.DataModel.MonthlyBudget>("IsPaid");
                            dbUpdater.AddColumn<FinanceHelper.DataModel.Budget>("DueDay");
                        }

                        dbUpdater.DatabaseSchemaVersion = APP_VERSION;
                        dbUpdater.Execute();

                        // Checked against the version read before stamping. Any install coming
                        // from below 5 flags the settings so the app can react to the update once.
                        if (currDBSchemaVersion < 5)
                        {
                            settings.UpdateJustInstalled = true;
                        }

                        db.SubmitChanges();
                    }
                }
                
            }
            // Built only after the schema is current. Loading items earlier would query columns an
            // old database may lack.
            viewModel = new FinanceHelper.ViewModel.BudgetViewModel(DBConnectionString);

            viewModel.LoadBudgetItemsFromDatabase();
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            // Launching and Activated are exclusive entry points, so both must refresh the trial
            // flag.
            CheckTrialMode();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            CheckTrialMode();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, System.Windows.Navigation.NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();

            }
        }

        // Code to execute on Unhandled Exceptions
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {

            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            // Guards against running twice, since the frame and its handlers must be attached only
            // once.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
        #region App.xaml.cs

        private void CheckTrialMode()
        {
            // Only a paid build consults the store license. Once ClickCount reaches 200, trial
            // mode is off regardless of the license. For example, at 199 clicks the license
            // decides, and at 200 ads stop.
            if (settings.IsPaidVersion)
            {
                // Code to test actual trial:
                _isTrial = settings.ClickCount < 200 ? _licenseInformation.IsTrial() : false;
            }
            else
            {
                // If it's not the paid version then we want to show the ads!
                _isTrial = true;
            }
        }

        public bool IsTrial
        {
            get { return _isTrial; }
        }
        #endregion
    }
}
