using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using FinanceHelper.DataModel;
using System.Threading;
using Microsoft.Phone.Tasks;

namespace FinanceHelper
{
    public partial class AddNewLoanPage : PhoneApplicationPage
    {
        private AppSettings settings = new AppSettings();

        public AddNewLoanPage()
        {
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            InitializeComponent();

            mainColor.Color = settings.CurrentColor.Color;

            //this next line sets the system tray icon to match the app theme.  The app is light blue theme, so the system tray needs to
            //have light blue background with an opaque foreground (foreground should make icons visible).  If you choose a different color
            //theme then make sure the system tray background matches it.
            Microsoft.Phone.Shell.SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);

            //if language is english add numberical input scope to numeric textboxes
            //this will bring up the numeric keypad on fields that need it
            if (this.Language.IetfLanguageTag == "en-us")
            {
                InputScope newNumericInputScope = new InputScope();
                InputScopeName newInputScopeName = new InputScopeName();
                newInputScopeName.NameValue = InputScopeNameValue.Number;
                newNumericInputScope.Names.Add(newInputScopeName);
                interestRateTextBox.InputScope = newNumericInputScope;
                loanAmountTextBox.InputScope = newNumericInputScope;
            }

            //set page data context
            this.DataContext = App.ViewModel;
        }

        private void BtnRateApp_Click(object sender, EventArgs e)
        {
            var rateTask = new MarketplaceReviewTask();
            rateTask.Show();
        }

        private void TextBox_GotFocus(object sender, EventArgs e)
        {
            // Enlarges the scroll area while a field has focus; LostFocus restores the 696 height.
            ScrolPanel.Height = 1000;
        }

        private void TextBox_LostFocus(object sender, EventArgs e)
        {
            ScrolPanel.Height = 696;
        }

        /// <summary>
        /// The checks run in order and stop at the first failure, so the user sees one message at a
        /// time.
        /// </summary>
        private void appBarOkButton_Click(object sender, EventArgs e)
        {
            if (this.ValidateAllFieldsPopulated())
            {
                if (!this.ValidateLoanDescField()) { return; }
                decimal loanAmount;
                if (!this.ValidateLoanAmountField(out loanAmount)) { return; }
                decimal interestRate;
                if (!this.ValidateLoanInterestRateField(out interestRate)) { return; }
                int loanPeriod;
                if (!this.ValidateLoanPeriodField(out loanPeriod)) { return; }

                //payments per year defaults to 12
                int paymentsPerYear = 12;

                // The loan period is in years, so the number of payments is years times 12.
                decimal paymentAmount = calcPayment(loanAmount, loanPeriod * paymentsPerYear, interestRate, paymentsPerYear);

                // -1 is the error value from calcPayment when the rate or the term makes a divisor
                // zero.
                if (paymentAmount == -1)
                {
                    MessageBox.Show("The values you have entered are not valid.  " +
                                    "Please check them and try again.  " +
                                    "Keep in mind values of zero are not valid in any of the fields.");
                    return;
                }

                // The extra-payment start is set to the first payment date, and the extra amount
                // is set to zero.
                DateTime firstPaymentDate_plusExtra = firstPaymentDatePicker.Value.Value;

                //creates a new loan with the required fields
                Loan loanToAdd = new Loan
                {
                    LoanDesc = loanDescTextBox.Text,
                    LoanAmount = loanAmount,
                    InterestRate = interestRate,
                    LoanPeriod = loanPeriod,
                    PaymentsPerYear = paymentsPerYear,
                    PaymentAmount = paymentAmount,
                    ExtraPaymentAmount = 0,
                    ExtraPaymentStartDate = firstPaymentDate_plusExtra,
                    FirstPaymentDate = firstPaymentDate_plusExtra,
                };
                App.ViewModel.AddLoan(loanToAdd);

                //go back to previous page which caused this popup to be opened
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }

            }
        }

        /// <summary>
        /// Standard annuity payment: P * r / (1 - (1 + r)^-n), where r is the annual percent
        /// divided by (payments per year * 100). For 10000 at 12% over 12 payments, r = 0.01 and
        /// (1.01)^12 = 1.126825, so the result is 10000 * 0.01 / 0.112551 = 888.49.
        /// </summary>
        private static decimal calcPayment(decimal presentValue, int financingPeriod, decimal interestRatePerYear, int paymentsPerYear)
        {
            try
            {
                double financingRate = Math.Pow((double)(decimal.Divide(interestRatePerYear, paymentsPerYear * 100) + 1), (double)financingPeriod);
                financingRate = 1 / financingRate;
                financingRate = 1 - financingRate;
                decimal frDecimal = (decimal)(double)financingRate;

                // A zero rate makes frDecimal zero, and the decimal division then throws, so the
                // catch below returns -1. A zero payments-per-year value fails the same way.
                decimal paymentAmt = presentValue * (interestRatePerYear / (paymentsPerYear * 100)) / frDecimal;
                return paymentAmt;
            }
            catch (DivideByZeroException)
            {
                return -1;
            }
        }

        private bool ValidateAllFieldsPopulated()
        {
            //make sure all fields are populated
            if (loanDescTextBox.Text.Length > 0
                && loanAmountTextBox.Text.Length > 0
                && interestRateTextBox.Text.Length > 0
                && loanPeriodTextBox.Text.Length > 0)
            {
                return true;
            }
            else
            {
                MessageBox.Show("All fields must be filled in.");
                return false;
            }
        }

        private bool ValidateLoanDescField()
        {
            //validate the description length
            if (loanDescTextBox.Text.Length <= 11)
            {
                return true;
            }
            else
            {
                MessageBox.Show("Loan Description must be 11 characters or less.");
                return false;
            }
        }

        private bool ValidateLoanAmountField(out decimal loanAmount)
        {
            //make sure amount is a number
            if (decimal.TryParse(loanAmountTextBox.Text, out loanAmount))
            {
                return true;
            }
            else
            {
                MessageBox.Show("Loan Amount must be a number.\n(Do not include currency symbols.)");
                return false;
            }
        }

        private bool ValidateLoanInterestRateField(out decimal interestRate)
        {
            //make sure interest rate is a number
            if (decimal.TryParse(interestRateTextBox.Text, out interestRate))
            {
                return true;
            }
            else
            {
                MessageBox.Show("Interest Rate must be a number");
                return false;
            }
        }

        private bool ValidateLoanPeriodField(out int loanPeriod)
        {
            //make sure loan period is a number
            if (int.TryParse(loanPeriodTextBox.Text, out loanPeriod))
            {
                return true;
            }
            else
            {
                MessageBox.Show("Loan Period must be a whole number.");
                return false;
            }
        }

        //handler for cancel button - close window
        private void appBarCancelButton_Click(object sender, EventArgs e)
        {
            //go back to previous page which caused this popup to be opened
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
    }
}
