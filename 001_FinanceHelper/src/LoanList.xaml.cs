/*
 * Lists the loans held by App.ViewModel and is the starting point for viewing, editing and adding
 * loans. Tapping a row sets LoanToEdit, builds the amortization schedule and opens the details
 * page; the pencil button sets LoanToEdit and opens the edit page. Returning here clears
 * LoanToEdit and the selection, and leaving the page saves pending changes to the database.
 */
using System;
using System.Windows;
using System.Windows.Markup;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using FinanceHelper.DataModel;
using Microsoft.Advertising.Mobile;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Advertising;
using System.Windows.Controls;
using Phone.Controls;
using Microsoft.Phone.Tasks;

namespace FinanceHelper
{
    public partial class LoanList : PhoneApplicationPage
    {
        AppSettings settings = new AppSettings();
        // Constructor
        public LoanList()
        {
            
            // Loads from the database only when no list has been loaded yet, so later instances of
            // this page reuse the view model's loans.
            if(App.ViewModel.AllLoans == null)
                App.ViewModel.LoadLoansFromDatabase();

            this.Language = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);

            InitializeComponent();
            mainColor.Color = settings.CurrentColor.Color;
            SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);

            
           
      
            // As on the edit page, the ad is made visible only in trial mode.
            if ((App.Current as App).IsTrial)
                adControl1.Visibility = Visibility.Visible;

            
            
            // The list binds to the view model's loans through this context.
            DataContext = App.ViewModel;
        }

        

      
        private void BtnRateApp_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show(); 
        }

        private void helpAppBarButton_Click(object sender, EventArgs e)
        {
            MessageBox.Show("Loan Calculator allows you to enter a loan and calculate the monthly payment with a full amortization schedule. It also has an option to enter an extra payment and extra payment start date so you can see how much interest you would save and how much the loan term would be reduced by if you chose to pay an extra amount each month. By entering the total loan amount, interest rate and loan period in years along with a short loan description and the estimated first payment date it will calculate your estimated loan payment along with the total interest accrued over the life of the loan.  This will allow you to see the total cost of the item you are getting the loan for.  A full amortization schedule will also be generated allowing you to see how each payment is applied across principal and interest and how much interest has been paid at any given payment date in the loan period.  Once you have entered the loan you can view the Loan Details by selecting the loan description from the list.  This will take you to the Loan Details page which has two tabs.  The “Summary” tab will display loan amount, payment amount, cumulative interest, interest rate, loan term and total number of payments.  The “Amortization Schedule” tab will display the full amortization schedule for the loan.  The amortization schedule will display the payment number, payment date, beginning balance, Principal (amount of the payment applied to principal), Interest (amount of the payment applied to interest), ending balance and cumulative interest.   Once entered you may edit the loan by selecting the Pencil icon next to the loan you wish to edit.  From the edit screen you can edit any field of the loan, delete it or enter your extra payment amount and extra payment start date.");
        }

        private void newLoanAppBarButton_Click(object sender, EventArgs e)
        {
            // Opens the page for entering a new loan.
            NavigationService.Navigate(new Uri("/AddNewLoanPage.xaml", UriKind.Relative));

        }


        private void loanListBox_SelectionChanged(object sender, RoutedEventArgs e)
        {
            // If selected index is not -1 (nothing is selected)
            ListBox lb = sender as ListBox;
            if (lb != null)
            {
                // The -1 check is needed because OnNavigatedTo resets SelectedIndex to -1, which
                // raises this event again with nothing selected.
                if (lb.SelectedIndex != -1)
                {
                    // The warning is shown and the title hidden before the schedule is calculated
                    // on this thread. The page's return visit restores both.
                    CalculatingWarning.Visibility = Visibility.Visible;
                    ApplicationTitle.Visibility = Visibility.Collapsed;

                    Loan selected = lb.SelectedItem as Loan;
                    // LoanToEdit must be set before CalculateAmortizationScheduleItems runs and
                    // before the details page opens.
                    App.ViewModel.LoanToEdit = selected;
                    App.ViewModel.CalculateAmortizationScheduleItems();
                    NavigationService.Navigate(new Uri("/LoanDetails.xaml", UriKind.Relative));
                }
            }
        }
        private void loanEditButton_Click(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b != null)
            {
                // The button's DataContext is the loan bound to its list row.
                Loan l = b.DataContext as Loan;
                App.ViewModel.LoanToEdit = l;
                // The edit page reads LoanToEdit in its constructor, so it is set before
                // navigating.
                NavigationService.Navigate(new Uri("/LoanEditPage.xaml",UriKind.Relative));
            }
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Clears the loan chosen on the previous visit.
            App.ViewModel.LoanToEdit = null;
            // Clearing the selection lets the same loan be tapped again, since SelectionChanged
            // fires only when the selection changes.
            this.loanListBox.SelectedIndex = -1;
            CalculatingWarning.Visibility = Visibility.Collapsed;
            ApplicationTitle.Visibility = Visibility.Visible;

        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Runs on every navigation away from this page, including to the details, edit and new
            // loan pages.
            App.ViewModel.SaveChangesToDB();
            
        }
    }
}
