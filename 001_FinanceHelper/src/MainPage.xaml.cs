/*
 * Runs the app's start page. The constructor paints the saved accent color onto the page, the
 * system tray and the three button gradients, re-registers the background tile agent when that
 * setting is on, refreshes the live tile, and shows ads and one-time notices. Button handlers
 * darken their gradient, preload data into the shared App.ViewModel and navigate away.
 * OnNavigatedTo resets the gradients, drops the view-model collections and withdraws an ad view
 * that closed too quickly. OnNavigatedFrom saves view-model changes to the database.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace FinanceHelper
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Filled by StartPeriodicAgent; periodicTaskName is the key for both Find and Remove, so
        /// each start replaces the earlier registration instead of adding another.
        /// </summary>
        PeriodicTask periodicTask;
        string periodicTaskName = "PeriodicAgent";
        /// <summary>
        /// One settings object for the page: the constructor reads colors and flags from it, and
        /// the handlers below change its flags and ad-click count.
        /// </summary>
        AppSettings settings = new AppSettings();

        // Constructor
        public MainPage()
        {
            // Uses the thread's culture for the page language so bound currency and date values
            // follow regional formats rather than the default language.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            InitializeComponent();

            mainColor.Color = settings.CurrentColor.Color;
            SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);
            BtnBudgetGrad.Color = settings.CurrentColor.Color;
            BtnMonthlyGrad.Color = settings.CurrentColor.Color;
            BtnLoansGrad.Color = settings.CurrentColor.Color;

            // The agent is only registered when the setting is on, but the tile is refreshed on
            // every construction regardless.
            if (settings.EnableLiveTileUpdate)
            {
                StartPeriodicAgent();
            }
            App.ViewModel.UpdateLiveTile();
            
            //show ads only in the trial, remove otherwise
            if ((Application.Current as App).IsTrial)
            {
                // Ads show only when the app reports a trial license; the menu item below is added
                // at runtime, and only when the settings also mark the paid version.
                adControl1.Visibility = Visibility.Visible;
                if (settings.IsPaidVersion)//offer free removal after trial download
                {
                    var btnUpgrade = new ApplicationBarMenuItem();
                    btnUpgrade.Text = "remove ads";
                    btnUpgrade.Click += BtnUpgradeApp_Click;
                    this.ApplicationBar.MenuItems.Add(btnUpgrade);
                }
            }

            // Clearing JustInstalledFirstRun here means an update run shows only the update notice
            // and skips the first-run notice below.
            if (settings.UpdateJustInstalled)
            {
                settings.UpdateJustInstalled = false;
                settings.JustInstalledFirstRun = false;
                MessageBox.Show("***Update Added***\n\nChoose 'what's in this update' from the (...) menu to see what new features have been added.\n\n" +
                            "Don't forget to pin the live tile so you can be notified of what bills are coming due!!\n\n" +
                            "*At least one Monthly Budget must be setup in order to use the Live Tile feature.");
            }

            if (settings.JustInstalledFirstRun)
            {
                settings.JustInstalledFirstRun = false;
                MessageBox.Show("Don't forget to pin the live tile so you can be notified of what bills are coming due!!\n\n" +
                            "*At least one Monthly Budget must be setup in order to use the Live Tile feature.");
            }
        }

        /// <summary>
        /// Looks up any task with the same name and removes it before adding a fresh one, because
        /// Add fails when an action with that name is already scheduled.
        /// </summary>
        private void StartPeriodicAgent()
        {
            // Variable for tracking enabled status of background agents for this app.
            periodicTask = ScheduledActionService.Find(periodicTaskName) as PeriodicTask;

            // If agents are already registered for this app then unregister them.
            if (periodicTask != null)
            {
                RemoveAgent(periodicTaskName);
            }

            // Create a new background agent
            periodicTask = new PeriodicTask(periodicTaskName);

            // The description is required for background agents that can run for up to 25 seconds.
            periodicTask.Description = "This background task allows Finance Helper to update your App Tile with current due and past due item counts.";

            // Add periodic task to the current tasks known to the phone 
            try
            {
                // If background agents are disabled for the app, Add throws
                // InvalidOperationException; only that message text gets a dialog, and any other
                // InvalidOperationException is dropped silently.
                ScheduledActionService.Add(periodicTask);
            }
            catch (InvalidOperationException exception)
            {
                if (exception.Message.Contains("BNS Error: The action is disabled"))
                {
                    MessageBox.Show("Background tasks for this application have been disabled.\n\n" +
                                "The app tile will not be able to update with the correct count of items due.\n\n" +
                                "To enable the app tile to be updated go to your phone settings and then applications.  Choose background tasks and enable the background task for Finance Helper.\n\n" +
                                "To leave them turned off and stop this message from displaying on app start disable 'Live Tile Update' in Finance Helper's settings.");
                }
            }
            catch (SchedulerServiceException)
            {
                // No user action required.
            }
        }

        /// <summary>
        /// Swallows every failure, so startup carries on even if removal fails; any resulting
        /// problem surfaces instead at Add.
        /// </summary>
        private void RemoveAgent(string name)
        {
            try
            {
                ScheduledActionService.Remove(name);
            }
            catch (Exception)
            {
            }
        }

        //menu item on ads
        private void BtnUpgradeApp_Click(object sender, EventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            // MessageBox.Show blocks until dismissed, so the user reads the note before the
            // marketplace page opens.
            MessageBox.Show("You can purchase the app to remove the ads or for a free option to remove the ads see the settings page.");
            marketplaceDetailTask.Show();
        }

        private void helpAppBarButton_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Each of the main screens in this app has its own help button.  Read the full text of the help for each screen as some of the screens have hidden features you may overlook if you don’t learn about them in the help dialog.\n\n" +

                            "To configure your desired settings for the live tile press the ellipsis (...) button and choose settings.\n\n" +

                            "For additional help press the ellipsis (...) button and choose email support.");
        }

        private void BtnRateApp_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        private void BtnVersionListApp_Click(object sender, EventArgs e)
        {
            // Plain text shown from the menu; it has no effect on app behavior.
            MessageBox.Show("Current Version 1.9 - Who are we to tell you what color your screen should be?  " +
                            "Per user request you can now change the accent color to any 1 of 11 different colors.  " +
                            "The icon and splash screen will remain the default green... give us that at least. :)\n\n" +

                            "--Previous Updates--\n" + 
                            "version 1.8 - The trial download of the paid version now has 2 options to upgrade and remove the ads.  Keep in mind this ‘trial’ is not really a trial since it never expires.  " +
                            "It just leaves the ads enabled unless you choose to upgrade and remove them.  If you are a free version user and would like the option to " +
                            "remove the ads please download the trial of the paid version of Finance Helper.  If you switch be aware that your data will have to be re-entered as sharing data " +
                            "between apps (even 2 versions of the same app) is not possible due to app sandboxing on Windows Phones.\n\n" +

                            "version 1.7 - Added Live Tiles.  Now you can see what's due and past due on the live tile if you have the icon pinned to the start page and due dates set on your monthly expense items.\n\n" +

                            "If you are a small business owner or direct sales consultant check out our new app 'Quote To Order' now in the marketplace.\n\n" +

                            "Version 1.6 - Just an update to the UI.  Kept it simple but at least it's not just black and white anymore. :)\n\n" +

                            "Version 1.5 - Expense items on your Monthly Budgets now have an optional Due Date which allows you to fill in when these items are due and track them until they are marked Paid.\n\n" +

                            "The Due Date will appear in your expense items list on your Monthly Budgets and will turn yellow when due within the number of days set on the settings page and orange when due today and red when past due. " +
                            "When the item is marked paid it will move to the bottom of the list and return to the standard font color.\n\n" +

                            "A Due Day has been added to your Recurring Budget expense items so items marked 'show on monthly budget' can have a default due day set when they are copied over.\n\n" +

                            "Version 1.4 - Added support for regional currency and date formats.\n\n" +

                            "Version 1.3 - Added ability to email budget and loan data with a full amortization schedule that can be imported into Excel.\n\n" +

                            "Version 1.2 - Initial release");
        }

        private void BtnEmailSupport_Click(object sender, EventArgs e)
        {
            // Support and feedback handlers differ only in the Subject line.
            EmailComposeTask emailComposeTask = new EmailComposeTask();
            emailComposeTask.Subject = "Help";
            emailComposeTask.To = "support@budgetapp.example";
            emailComposeTask.Show();
        }

        private void BtnEmailFeedback_Click(object sender, System.EventArgs e)
        {
            EmailComposeTask emailComposeTask = new EmailComposeTask();
            emailComposeTask.Subject = "Feedback";
            emailComposeTask.To = "support@budgetapp.example";
            emailComposeTask.Show();
        }

        private void BtnBudget_Click(object sender, EventArgs e)
        {
            //darken background
            BtnBudgetGrad.Offset = 0.8;
         
            // Offset 0.8 darkens the button while navigation runs; OnNavigatedTo puts it back to
            // 0.573 on return.
            NavigationService.Navigate(new Uri("/BudgetEstimate.xaml", UriKind.Relative));
        }

        private void BtnMonthlyBudget_Click(object sender, EventArgs e)
        {
            //darken background
            BtnMonthlyGrad.Offset = 0.8;

            // Loaded before navigating so the list page has its data on arrival.
            App.ViewModel.LoadMonthlyBudgetsFromDatabase();

            NavigationService.Navigate(new Uri("/MonthlyBudgetList.xaml", UriKind.Relative));
        }

        private void BtnLoans_Click(object sender, EventArgs e)
        {
            //darken background
            BtnLoansGrad.Offset = 0.8;

            // Loans are loaded here, and AllLoans is set back to null when this page is shown
            // again.
            App.ViewModel.LoadLoansFromDatabase();

            NavigationService.Navigate(new Uri("/LoanList.xaml", UriKind.Relative));
        }

        private void BtnSettings_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            //if ad open on return then view was just too short, say so
            if (App.ViewModel.TimeAdOpened != null)
            {
                // Treats an ad closed within five seconds as not viewed. Opened 12:00:00, back at
                // 12:00:03: 11:59:58 <= 12:00:00, so the last entry in AdsClickedToday and one
                // ClickCount are withdrawn. Back at 12:00:07: 12:00:02 > 12:00:00, so the click
                // stays. The Count() check keeps RemoveAt from running on an empty list.
                if(DateTime.Now.AddSeconds(-5) <= App.ViewModel.TimeAdOpened.Value && settings.AdsClickedToday.Count() > 0)
                {
                    settings.AdsClickedToday.RemoveAt(settings.AdsClickedToday.Count() - 1);
                    settings.ClickCount += -1;

                    // Only cleared in this too-quick branch; a longer view leaves TimeAdOpened
                    // set.
                    App.ViewModel.TimeAdOpened = null;

                    MessageBox.Show("Please allow the ad time to load and yourself some time to review it before closing the ad.  We cannot count quick open and close transactions as views.");
                }
            }

            //set background gradients back to start color
            BtnBudgetGrad.Offset = 0.573;
            // 0.573 is the resting offset, undoing the 0.8 set by the click handlers.
            BtnMonthlyGrad.Offset = 0.573;
            BtnLoansGrad.Offset = 0.573;

            //setting these back to null in case they sit for too long on this page
            App.ViewModel.AllLoans = null;
            App.ViewModel.AllMonthlyBudgetItems = null;
            App.ViewModel.LoanAmortizationSchedule = null;
        }

        private void settings_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/SettingsPage.xaml", UriKind.Relative));
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Every navigation away from this page, including to settings or launched tasks, saves
            // pending view-model changes.
            App.ViewModel.SaveChangesToDB();
        }

        public void adControl_Tap(object sender, EventArgs e)
        {
            // Clicks are counted only when IsPaidVersion is set; otherwise the tap is ignored.
            if (!settings.IsPaidVersion) return;//don't count clicks on trial

            var adControl = sender as Microsoft.Advertising.Mobile.UI.AdControl;
            // The ad unit id is what the view model records for the click; the cast assumes the
            // handler is attached only to an AdControl.
            var appId = adControl.AdUnitId;

            App.ViewModel.AccountForAdClick(appId);
        }
    }
}
