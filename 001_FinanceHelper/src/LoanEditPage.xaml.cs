/*
 * Edits the loan held in App.ViewModel.LoanToEdit. The constructor fills the text boxes and the
 * month and year pickers from that loan. It then calls CalculateCumulativeInterest twice, once
 * with no extra payment and once with the stored extra payment, to show the interest saved and how
 * much sooner the loan is paid off. Leaving the extra payment box recomputes only the with-extra
 * figures against the baseline from the constructor. Save validates each field, recomputes the
 * monthly payment with calcPayment, writes every value back onto the same Loan object, saves to
 * the database and reloads the list. While the extra payment box has focus, doNotGoBack makes save
 * and cancel only move focus instead of leaving the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.Generic;
using System.Linq;
using FinanceHelper.DataModel;
using Phone.Controls;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Tasks;

namespace FinanceHelper
{
    public partial class LoanEditPage : PhoneApplicationPage
    {
        /// <summary>
        /// Supplies CurrentColor, which tints mainColor and the system tray.
        /// </summary>
        AppSettings settings = new AppSettings();
        public LoanEditPage()
        {
            // Taken from the thread culture before InitializeComponent, so the page's XAML
            // formatting follows the device culture.
            this.Language = XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            InitializeComponent();
            mainColor.Color = settings.CurrentColor.Color;
            SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);

          

            // Ads are shown only in trial mode.
            if ((App.Current as App).IsTrial)
                adControl1.Visibility = Visibility.Visible;

            // The tag must equal "en-us" exactly. For any other tag, the three amount boxes keep
            // whatever input scope the XAML gives them.
            if (Language.IetfLanguageTag == "en-us")
            {
                var inputScope = new InputScope();
                var scopeName = new InputScopeName();
                scopeName.NameValue = InputScopeNameValue.Number;
                inputScope.Names.Add(scopeName);

                loanAmountTextBox.InputScope = inputScope;
                interestRateTextBox.InputScope = inputScope;
                extraPaymentTextBox.InputScope = inputScope;
            }
            
            // LoanToEdit is read at once, so it must be set before this page is built; LoanList
            // sets it in loanEditButton_Click just before navigating here.
            DataContext = App.ViewModel;
            Loan selected = App.ViewModel.LoanToEdit;

            loanDescTextBox.Text = selected.LoanDesc;
            loanAmountTextBox.Text = selected.LoanAmount.ToString("n2");
            // InterestRate is stored as a percentage number, such as 5.25. The "p3" format
            // multiplies by 100, so it is divided first to display 5.250 %.
            // ValidateLoanInterestRateField strips the percent sign and parses the text back to
            // 5.250.
            interestRateTextBox.Text = (selected.InterestRate / 100).ToString("p3");
            loanPeriodTextBox.Text = selected.LoanPeriod.ToString();
            firstPaymentDatePicker.Value = selected.FirstPaymentDate;
            extraPaymentTextBox.Text = selected.ExtraPaymentAmount.ToString("n2");

            // The index order runs from January at 0. The switch statements in the handlers map
            // the selected text back to 1–12, so these strings must match their case labels
            // exactly.
            IList<string> monthList = new List<string>();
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
            
            // Maps a month m to index m-1: AddMonths(-1) gives m-1 for February through December
            // and 12 for January, and 12 is then turned into 0. For example, March gives 2, which
            // selects "March".
            int monthInt =(selected.ExtraPaymentStartDate.AddMonths(-1)).Month;
            if (monthInt == 12)
                monthInt = 0;
            monthListPicker.SelectedIndex = monthInt;

            // Holds one entry per year of the loan term, starting at the first payment year. A
            // period of 3 with first year Y gives Y, Y+1 and Y+2; a period of 0 leaves the list
            // empty.
            int loanYears = selected.LoanPeriod;
            int loanStart = (selected.FirstPaymentDate).Year;
            IList<int> yearList = new List<int>();
            while (loanYears > 0)
            {
                yearList.Add(loanStart);
                loanStart++;
                loanYears--;
                
            }
            yearListPicker.ItemsSource = yearList;
            // The index is the year offset from the first payment year, so Y+1 selects index 1.
            // The stored start year must lie inside the listed years.
            yearListPicker.SelectedIndex = selected.ExtraPaymentStartDate.Year - selected.FirstPaymentDate.Year;

            // Shows the regular payment plus the extra payment.
            totalPaymentTextBlock.Text = (selected.PaymentAmount + selected.ExtraPaymentAmount).ToString("c");

            // This is the no-extra baseline. Its term comes back through the out parameter and is
            // counted in payments (months), since CalculatePaidOffEarlyBy splits the difference by
            // 12. Only this constructor computes the baseline.
            cumulativeInterestNoExtraPay =  App.ViewModel.CalculateCumulativeInterest(0, selected.ExtraPaymentStartDate, out loanTermNoExtraPay);

            
            cumulativeInterestWithExtraPay = App.ViewModel.CalculateCumulativeInterest(selected.ExtraPaymentAmount, selected.ExtraPaymentStartDate, out loanTermWithExtraPay);
            // -1 is the error value. The message is shown, but the page still goes on to display
            // whatever values were returned.
            if (cumulativeInterestNoExtraPay == -1 || cumulativeInterestWithExtraPay == -1)
            {
                MessageBox.Show("There was a problem caluclating cumulative interest on this loan. Check that your interest rate is set correctly.", "Error", MessageBoxButton.OK);
            }
            
            payoffEarlyByTextBlock.Text = CalculatePaidOffEarlyBy();
       
            interestWithoutExtraTextBlock.Text = cumulativeInterestNoExtraPay.ToString("c");

            interestWithExtraTextBlock.Text = cumulativeInterestWithExtraPay.ToString("c");

            interestSavingsTextBlock.Text = (cumulativeInterestNoExtraPay - cumulativeInterestWithExtraPay).ToString("c");

            // Set last, so a LostFocus raised while the page is still being built returns early.
            controlsInitialized = true;
        }

        /// <summary>
        /// The baseline is kept for the page's lifetime, and every savings figure subtracts from
        /// it.
        /// </summary>
        decimal cumulativeInterestNoExtraPay;
        decimal cumulativeInterestWithExtraPay;
        /// <summary>
        /// Loan terms in months, filled through the out parameters of CalculateCumulativeInterest.
        /// </summary>
        int loanTermNoExtraPay;
        int loanTermWithExtraPay;
        /// <summary>
        /// True while the extra payment box has focus. Save and cancel check it so that the
        /// LostFocus recalculation happens before the page is left.
        /// </summary>
        bool doNotGoBack;
        bool controlsInitialized;
        /// <summary>
        /// Opens the store review page for the app.
        /// </summary>
        private void BtnRateApp_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show(); 
        }


        private void ExtraPayDateHelpButton_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show("You can use this date to enter a future date to start making extra payments.  Or if you have entered an existing loan with a First Payment Date in the past and want to see the interest you can save if you start making extra payments now or at a date in the future.");
        }

        /// <summary>
        /// Recomputes the with-extra figures from the amount typed in the box and the date selected
        /// in the pickers, without changing the stored loan.
        /// </summary>
        private void ExtraPaymentTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            if (!controlsInitialized)
            {
                return;
            }
            decimal extraPaymentAmount;
            // An invalid amount shows the validation message. The flag is cleared so save and
            // cancel work again, and the displayed figures stay as they were.
            if (!ValidateExtraPaymentAmountField(out extraPaymentAmount))
            {
                doNotGoBack = false;
                return;
            }
            // Defaults to 1, so text that matches no case is treated as January.
            int monthInt = 1;
            switch (monthListPicker.SelectedItem.ToString())
            {
                case "January":
                    monthInt = 1;
                    break;
                case "February":
                    monthInt = 2;
                    break;
                case "March":
                    monthInt = 3;
                    break;
                case "April":
                    monthInt = 4;
                    break;
                case "May":
                    monthInt = 5;
                    break;
                case "June":
                    monthInt = 6;
                    break;
                case "July":
                    monthInt = 7;
                    break;
                case "August":
                    monthInt = 8;
                    break;
                case "September":
                    monthInt = 9;
                    break;
                case "October":
                    monthInt = 10;
                    break;
                case "November":
                    monthInt = 11;
                    break;
                case "December":
                    monthInt = 12;
                    break;
                default:
                    break;
            }
            // The year list holds ints, so the selected item's text always parses as one.
            int year = int.Parse(yearListPicker.SelectedItem.ToString());
            // Clamps the first payment's day to the length of the chosen month. For example, day
            // 31 with February in a non-leap year gives 28, which keeps the DateTime constructor
            // from throwing.
            int day = Math.Min(App.ViewModel.LoanToEdit.FirstPaymentDate.Day, DateTime.DaysInMonth(year, monthInt));
            System.DateTime updatedExtraPaymentStartDate = new DateTime(year, monthInt, day);
            
            // The baseline computed in the constructor is not recalculated, so only the with-extra
            // values and the savings change.
            this.cumulativeInterestWithExtraPay = App.ViewModel.CalculateCumulativeInterest(extraPaymentAmount, updatedExtraPaymentStartDate, out loanTermWithExtraPay);
            payoffEarlyByTextBlock.Text = CalculatePaidOffEarlyBy();
            interestWithExtraTextBlock.Text = cumulativeInterestWithExtraPay.ToString("c");
            interestSavingsTextBlock.Text = (cumulativeInterestNoExtraPay - cumulativeInterestWithExtraPay).ToString("c");
            // Rewrites the box in "n2" format, for example "50" becomes "50.00".
            extraPaymentTextBox.Text = extraPaymentAmount.ToString("n2");
            totalPaymentTextBlock.Text = (App.ViewModel.LoanToEdit.PaymentAmount + extraPaymentAmount).ToString("c");
            doNotGoBack = false;

        }

        /// <summary>
        /// Setting the flag here pairs with clearing it in LostFocus.
        /// </summary>
        private void ExtraPaymentTextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            doNotGoBack = true;
        }

        /// <summary>
        /// Turns the difference in months into years and months. For example, 360 − 331 = 29 gives
        /// "2 Years 5 Months". Integer division truncates toward zero, so a negative difference
        /// gives negative parts.
        /// </summary>
        private string CalculatePaidOffEarlyBy()
        {
            int paidOffEarlyBy = loanTermNoExtraPay - loanTermWithExtraPay;
            if (paidOffEarlyBy == 0)
                return "0 Years 0 Months";
            int years = paidOffEarlyBy / 12;
            int months = paidOffEarlyBy - (years * 12);
            return string.Format("{0} Years {1} Months", years, months);
        }

        /// <summary>
        /// Only OK deletes the loan through the view model and goes back; Cancel and any other
        /// result leave everything unchanged.
        /// </summary>
        private void BtnDeleteLoan_Click(object sender, EventArgs e)
        {
            MessageBoxResult messageBoxResult =
                MessageBox.Show("Are you sure you want to delete this loan?", "Confirm Delete", MessageBoxButton.OKCancel);
            switch (messageBoxResult)
            {
                case MessageBoxResult.OK:
                    App.ViewModel.DeleteLoan(App.ViewModel.LoanToEdit);
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                    break;
                case MessageBoxResult.Cancel:
                    break;
                default:
                    break;
            }
        }
        private void appBarSaveButton_Click(object sender, EventArgs e)
        {
            // If the extra payment box still has focus, focus moves to the page, which raises
            // LostFocus and the recalculation. The method then returns without saving, so the user
            // presses save again.
            if (doNotGoBack)
            {
                Focus();
                return;
            }
            // The checks run in this order and stop at the first failure, each showing its own
            // message. An empty extra payment box is not checked here, but it fails the TryParse
            // in ValidateExtraPaymentAmountField.
            if (ValidateAllFieldsPopulated())
            {
                if (!ValidateLoanDescField())
                {
                    return;
                }
                decimal loanAmount;
                if (!ValidateLoanAmountField(out loanAmount))
                {
                    return;
                }
                decimal extraPaymentAmount;
                if (!ValidateExtraPaymentAmountField(out extraPaymentAmount))
                {
                    return;
                }
                decimal interestRate;
                if (!ValidateLoanInterestRateField(out interestRate))
                {
                    return;
                }
                int loanPeriod;
                if (!ValidateLoanPeriodField(out loanPeriod))
                {
                    return;
                }
                // Payments are always monthly, so the financing period passed below is the number
                // of years times 12.
                int paymentsPerYear = 12;
                Loan loan = App.ViewModel.LoanToEdit;
                decimal monthlyPayment = calcPayment(loanAmount, (loanPeriod * paymentsPerYear), interestRate, paymentsPerYear);
                // calcPayment returns -1 when a division by zero occurs, for example with a zero
                // rate or a zero period.
                if (monthlyPayment == -1)
                {
                    MessageBox.Show("The values you have entered are not valid.  Please check them and try again.  Keep in mind values of zero are not valid in any of the fields.");
                    return;
                }
                // Value is a nullable DateTime, so the picker must hold a date.
                DateTime firstPaymentDate = firstPaymentDatePicker.Value.Value;
                int monthInt = 1;
                switch (monthListPicker.SelectedItem.ToString())
                {
                    case "January":
                        monthInt = 1;
                        break;
                    case "February":
                        monthInt = 2;
                        break;
                    case "March":
                        monthInt = 3;
                        break;
                    case "April":
                        monthInt = 4;
                        break;
                    case "May":
                        monthInt = 5;
                        break;
                    case "June":
                        monthInt = 6;
                        break;
                    case "July":
                        monthInt = 7;
                        break;
                    case "August":
                        monthInt = 8;
                        break;
                    case "September":
                        monthInt = 9;
                        break;
                    case "October":
                        monthInt = 10;
                        break;
                    case "November":
                        monthInt = 11;
                        break;
                    case "December":
                        monthInt = 12;
                        break;
                    default:
                        break;
                }
                int year = int.Parse(yearListPicker.SelectedItem.ToString());
                // The day comes from the stored FirstPaymentDate, which is read here before it is
                // overwritten with the picker's date further down.
                int day = Math.Min(loan.FirstPaymentDate.Day, DateTime.DaysInMonth(year, monthInt));
                System.DateTime extraPaymentStartDate = new DateTime(year, monthInt, day);
                
                
                // These writes go to the Loan object held by the view model, so SaveChangesToDB
                // persists them.
                loan.LoanDesc = loanDescTextBox.Text;
                loan.LoanAmount = loanAmount;
                loan.InterestRate = interestRate;
                loan.LoanPeriod = loanPeriod;
                loan.PaymentsPerYear = paymentsPerYear;
                loan.PaymentAmount = monthlyPayment;
                loan.ExtraPaymentAmount = extraPaymentAmount;
                loan.ExtraPaymentStartDate = extraPaymentStartDate;
                loan.FirstPaymentDate = firstPaymentDate;
                
                App.ViewModel.SaveChangesToDB();
                // The list is reloaded so LoanList shows the updated loan when navigation returns
                // there.
                App.ViewModel.LoadLoansFromDatabase();
                
                if (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }

            }
        }
        /// <summary>
        /// Computes the standard amortized payment P·r / (1 − (1+r)^−n), where r is the annual
        /// percentage divided by paymentsPerYear·100. For example, 12000 at 6 over 12 payments
        /// gives r = 0.005, (1.005)^12 ≈ 1.061678, a compound factor of about 0.058095 and a
        /// payment of 60 / 0.058095 ≈ 1032.80. A zero rate or zero period makes the factor 0, the
        /// decimal division throws, and the method returns -1. A zero amount simply gives 0.
        /// </summary>
        private static decimal calcPayment(decimal presentValue, int financingPeriod, decimal interestRatePerYear, int paymentsPerYear)
        {
            try
            {
                double calcWork;
                decimal onePlusEffIntRate;
                decimal compoundFactorPeriod;
                decimal compoundFactor;
                decimal payment;
                // Despite its name, this holds the divisor paymentsPerYear·100, for example 1200,
                // which turns an annual percentage into a per-period fraction.
                decimal effectiveInterestRate = paymentsPerYear * 100;
                onePlusEffIntRate = (interestRatePerYear / effectiveInterestRate) + 1;
                compoundFactorPeriod = financingPeriod;
                // Math.Pow works on doubles, so the base and exponent are converted, and the
                // result is converted back to decimal.
                calcWork = Math.Pow((double)onePlusEffIntRate, (double)compoundFactorPeriod);
                calcWork = 1.0 / calcWork;
                calcWork = 1.0 - calcWork;
                compoundFactor = (decimal)calcWork;
                payment = ((presentValue * interestRatePerYear) / effectiveInterestRate) / compoundFactor;
                return payment;
            }
            catch (DivideByZeroException)
            {
                return -1;

            }
        }

        private bool ValidateAllFieldsPopulated()
        {
            // Only these four boxes are required here; the extra payment box is checked later by
            // its own parser.
            if (loanDescTextBox.Text.Length > 0 && loanAmountTextBox.Text.Length > 0 && interestRateTextBox.Text.Length > 0 && loanPeriodTextBox.Text.Length > 0)
                return true;

            else
            {
                MessageBox.Show("All fields must be filled in.");
                return false;
            }
        }
        private bool ValidateLoanDescField()
        {
            // Descriptions are limited to 11 characters.
            if (loanDescTextBox.Text.Length > 11)
            {
                MessageBox.Show("Loan Description must be 11 characters or less.");
                return false;
            }
            return true;
        }
        private bool ValidateLoanAmountField(out decimal loanAmount)
        {
            // Parses with the current culture and number style, so the thousands separators
            // written by the "n2" format parse back, but a currency symbol does not.
            bool result = Decimal.TryParse(loanAmountTextBox.Text, out loanAmount);
            if (!result)
            {
                MessageBox.Show("Loan Amount must be a number.\n(Do not include currency symbols.)");
                return false;
            }

            return true;
        }
        private bool ValidateExtraPaymentAmountField(out decimal extraPaymentAmount)
        {
            bool result = Decimal.TryParse(extraPaymentTextBox.Text, out extraPaymentAmount);
            if (!result)
            {
                MessageBox.Show("Optional Extra Monthly Payment must be a number (enter zero if you do not want any extra payment amount).");
                return false;
            }

            return true;
        }
        private bool ValidateLoanInterestRateField(out decimal interestRate)
        {
            // Removes the percent sign added by the "p3" display. For example, "5.250 %" becomes
            // "5.250 ", whose trailing space the parser accepts, giving 5.250.
            string correctedString = interestRateTextBox.Text.Replace(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.PercentSymbol, "");
            bool result = Decimal.TryParse(correctedString, out interestRate);

            if (!result)
            {
                MessageBox.Show("Interest Rate must be a number");
                return false;
            }
            return true;
        }
        private bool ValidateLoanPeriodField(out int loanPeriod)
        {
            // Rejects fractional periods such as "2.5".
            bool result = int.TryParse(loanPeriodTextBox.Text, out loanPeriod);
            if (!result)
            {
                MessageBox.Show("Loan Period must be a whole number.");
                return false;
            }

            return true;
        }

        private void appBarCancelButton_Click(object sender, EventArgs e)
        {
            // Leaves only when the extra payment box does not have focus.
            if (NavigationService.CanGoBack && !doNotGoBack)
            {
                NavigationService.GoBack();
            }
            else
            {
                // Restores the stored extra amount and moves focus away. That raises LostFocus,
                // which recomputes the figures for the restored amount and clears the flag, so a
                // second cancel goes back.
                extraPaymentTextBox.Text = App.ViewModel.LoanToEdit.ExtraPaymentAmount.ToString("n2");
                Focus();
            }
        }


    }
}
