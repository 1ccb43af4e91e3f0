using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using FinanceHelper.ViewModel;
using FinanceHelper.DataModel;
using Microsoft.Phone.Shell;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Tasks;
using System.Threading;
using Microsoft.Advertising.Mobile.UI;

namespace FinanceHelper
{
    //This page displays a list of all the budgets the user has for each month.  It 
    //is never shown if the user has never entered a monthly budget. 
    public partial class MonthlyBudgetList : PhoneApplicationPage
    {
        /// <summary>
        /// Each page makes its own settings object, and all of them use the same application-wide
        /// store.
        /// </summary>
        AppSettings settings = new AppSettings();

        public MonthlyBudgetList()
        {
            // Sets the page language from the thread culture so bound dates such as the MMMM yyyy
            // month names follow the phone's regional format.
            Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);
            InitializeComponent();
            
            // The gradient top and the system tray take the saved colour, replacing the XAML
            // default.
            mainColor.Color = settings.CurrentColor.Color;
            SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);
            // Set the data context of the page to the view model
            DataContext = App.ViewModel;

            // The ad strip is collapsed in XAML and is shown only in trial mode.
            if ((Application.Current as App).IsTrial)
            {
                adControl1.Visibility = Visibility.Visible;
            }
        }

        // Respond to the navigated to event for this page.  Do any ad click 
        // processing that needs to be done.
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Make sure there's no item selection
            budgetListBox.SelectedIndex = -1;

            // Look to see if an ad was opened from this page.  If the user came back
            // within 5 seconds of opening the ad, it can't be counted as a view, so
            // remove the last ad clicked from the ads clicked today (the ad clicked
            // handler added it assuming it was a real view), take it off the click
            // count and tell the user.
            if (App.ViewModel.TimeAdOpened != null)
            {
                // True when the ad was opened no more than 5 seconds ago; for example opened at
                // 10:00:00 and back at 10:00:04 meets the test.
                if (DateTime.Now.AddSeconds(-5) <= App.ViewModel.TimeAdOpened)
                {
                    if (settings.AdsClickedToday.Count() > 0)
                    {

                        settings.AdsClickedToday.RemoveAt(settings.AdsClickedToday.Count() - 1);
                        // The -= goes through the setter, so it saves the store, including the
                        // list edit made just above.
                        settings.ClickCount -= 1;
                        // Clearing the time keeps the same ad from being taken off twice on a
                        // later return.
                        App.ViewModel.TimeAdOpened = null;
                        MessageBox.Show("Please allow the ad time to load and yourself some time to review it before closing the ad.  We cannot count quick open and close transactions as views.");
                    }
                }
            }
        }

        // Save changes to the database when the user navigates from this page.
        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Runs on every navigation away, including to another page in the app, so edits made
            // from this page are written to the database.
            App.ViewModel.SaveChangesToDB();
        }

        private void BtnRateApp_Click(object sender, EventArgs e)
        {
            //Open Windows Phone Store page for the current application's release.
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        private void helpAppBarButton_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Your Monthly Budgets should contain non-recurring income and expenses.  For example items like “dinner with Mom - $40” or “Fix brakes on car - $245” or “bonus check - $500” would all be entered on your monthly budget for the month they occurred in.  Each Monthly budget can be started with the remaining funds from your recurring budget or your remaining funds from your last monthly budget or the total of both (this is the most common since it accounts for your monthly funds available and any positive or negative balance you had left from last month).   As you create your monthly budgets they will appear in a list showing the Month and Year they are for.  You may enter the details of each of them by selecting the Month and Year from the list.  You may also delete old budgets by selecting the Trash Can icon next to the Month and Year of the budget you wish to remove.");
        }

        // Respond to the click event of the "Add Monthly Budget" button
        private void newBudgetAppBarButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/AddNewMonthlyBudgetPage.xaml", UriKind.Relative));
        }

        // Respond to the selection changed event of the list of monthly budgets.
        private void budgetListBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // If selected item is null (no selection) do nothing
            ListBox budgetListBox = sender as ListBox;

            // Setting SelectedIndex to -1 raises this event too, so the -1 check keeps that reset
            // from navigating.
            if (budgetListBox != null && budgetListBox.SelectedIndex != -1)
            {
                // Get the selected budget month
                MonthlyBudgetListItem monthlyBudgetListItem = (MonthlyBudgetListItem)budgetListBox.SelectedItem;

                // Store the current month being processed in the App.ViewModel
                App.ViewModel.CurrentBudgetDate = monthlyBudgetListItem.BudgetMonth;

                // Then navigate to the budget page for the selected month
                NavigationService.Navigate(new Uri("/MonthlyBudgetPage.xaml", UriKind.Relative));

            }
        }

        // Respond to the click event of the delete task button.  This is attached to the Monthly
        // Budget item, so the click pertains to the selected Monthly Budget.
        private void deleteTaskButton_Click(object sender, RoutedEventArgs e)
        {
            Button deleteTaskButton = sender as Button;

            if (deleteTaskButton != null)
            {
                // Get the budget item, which is required to look up 
                // information to indentfy the database rows to delete.
                MonthlyBudgetListItem monthlyBudgetListItem = (MonthlyBudgetListItem)deleteTaskButton.DataContext;

                // Confirm that the user wants to delete this budget
                var result = MessageBox.Show("Are you sure you want to delete this monthly budget?", "Confirm Delete", MessageBoxButton.OKCancel);

                // Delete if the user clicked OK
                if (result == MessageBoxResult.OK)
                {
                    // Delete all the budgets that match the current budget date.
                    App.ViewModel.DeleteMonthlyBudgetItmes(monthlyBudgetListItem.BudgetMonth);

                    // ListItems are not real-time like the BudgetItems.  If you just modify
                    // the budget list items passed into the view, the list never gets
                    // updated with the changes because it's just passed in an 
                    // observable collection at once.  So at this point, we need to do
                    // a reload of the budget items so the ListItem collection gets repopulated.
                    // This shouldn't be a big deal in terms of performance since the list and the
                    // driving monthly budget item table will almost never be terribly large.
                    App.ViewModel.LoadMonthlyBudgetsFromDatabase();
                }
            }
            // Moves focus back to the page after the delete button is used.
            Focus();
        }

        // Respond to a tap on the ad by accounting for the ad click.
        public void adControl_Tap(object sender, EventArgs e)
        {
            // Ads are only counted when the paid version flag is set
            if (settings.IsPaidVersion == false)
                return;

            // Now count the ad.
            var ad = sender as AdControl;
            
            // Account for the ad clicked.
            App.ViewModel.AccountForAdClick(ad.AdUnitId);
        }
    }
}
