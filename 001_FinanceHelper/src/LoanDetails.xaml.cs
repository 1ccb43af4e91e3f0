/*
 * Page for the loan that App.ViewModel holds as LoanToEdit. The constructor applies the thread's
 * culture, the app's colour and the view model as the data context. Its one handler builds a
 * plain-text email of the loan's figures and can append the full amortization schedule as
 * comma-separated rows. It then opens the phone's email composer with that text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Phone.Controls;
using System.Threading;
using System.Globalization;
using FinanceHelper.DataModel;
using Microsoft.Phone.Tasks;

namespace FinanceHelper
{
    public partial class LoanDetails : PhoneApplicationPage
    {
        private AppSettings settings;

        // Constructor
        public LoanDetails()
        {
            // Supplies the colour used for the page accent and the system tray.
            settings = new AppSettings();

            // Gives the page the thread's current culture, so bound numbers and dates are
            // formatted by it.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            InitializeComponent();

            mainColor.Color = settings.CurrentColor.Color;

            //this next line sets the system tray icon to match the app theme.  The app is light blue theme, so the system tray needs to
            //have light blue background with an opaque foreground (foreground should make icons visible).  If you choose a different color
            //theme then make sure the system tray background matches it.
            Microsoft.Phone.Shell.SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);

            //set page data context
            this.DataContext = App.ViewModel;
        }

        private void emailLoanDetailsButton_Click(object sender, RoutedEventArgs e)
        {
            // OK means the schedule is appended, and Cancel means only the summary lines are sent.
            MessageBoxResult includeAmortizationSchedule = MessageBox.Show("This email will include the full amortization " +
                "schedule. To send just the loan details without the schedule click Cancel", "Amortization Schedule Included", MessageBoxButton.OKCancel);

            // Saved first because the schedule branch switches the thread to en-US. It is restored
            // once the switch ends, so the page's culture is left as it was whichever button was
            // pressed.
            CultureInfo currentCulture = Thread.CurrentThread.CurrentCulture;

            Loan loan = App.ViewModel.LoanToEdit;

            // The summary lines are formatted with the user's culture: "c" gives the currency
            // style, and "p3" multiplies by 100 and shows three decimal places.
            const string emailFormat = "Loan Description: {0}" +
                                        "\nLoan Amount: {1}" +
                                        "\nCurrent Payment Amount: {2}" +
                                        "\nCumulative Interest: {3}" +
                                        "\nAnnual Interest Rate: {4}" +
                                        "\nLoan Period: {5}" +
                                        "\nNumber of Payments: {6}";
            // Despite its name, this string becomes the email body, not the subject.
            string subject = string.Format(emailFormat,
                                            loan.LoanDesc,
                                            loan.LoanAmount.ToString("c"),
                                            loan.TotalPaymentAmount.ToString("c"),
                                            App.ViewModel.CumulativeInterest.ToString("c"),
                                            loan.InterestPercent.ToString("p3"),
                                            App.ViewModel.LoanTerm,
                                            App.ViewModel.NumberOfPayments);

            switch (includeAmortizationSchedule)
            {
                case MessageBoxResult.OK:

                    subject += "\n\n" + "The amortization schedule below is formatted in comma separated values.  " +
                        "To view this data copy the below text and paste it into Notepad.  Save the Notepad file with a .csv files extension instead " +
                        "of a .txt file extension.  Close Notepad and open the .csv file you just created with Excel.  " +
                        "Excel will recognize the commas as column separators and format the data into a readable spreadsheet for you." +
                        "\n\n";

                    // The header and every data row share this seven-field, comma-joined layout.
                    const string scheduleHeaderFormat = "{0},{1},{2},{3},{4},{5},{6}";
                    string scheduleHeader = string.Format(scheduleHeaderFormat,
                                                    "Payment Number",
                                                    "Payment Date",
                                                    "Beginning Balance",
                                                    "Principal",
                                                    "Interest",
                                                    "Ending Balance",
                                                    "Cumulative Interest");

                    subject += scheduleHeader + "\n";

                    // Forcing en-US makes the decimal separator a period, so a culture that uses
                    // decimal commas can't add extra CSV columns. Dates also come out in en-US
                    // short form.
                    CultureInfo culture = new System.Globalization.CultureInfo("en-US");
                    Thread.CurrentThread.CurrentCulture = culture;

                    foreach (var amortItem in App.ViewModel.LoanAmortizationSchedule)
                    {
                        // "############.00" prints no thousands separators and exactly two
                        // decimals: 1234.5 gives "1234.50", and 0.5 gives ".50" with no leading
                        // zero.
                        string scheduleRow = string.Format(scheduleHeaderFormat,
                                                        amortItem.PaymentNumber,
                                                        amortItem.PaymentDate.ToShortDateString(),
                                                        amortItem.BeginningBalance.ToString("############.00"),
                                                        amortItem.Principal.ToString("############.00"),
                                                        amortItem.Interest.ToString("############.00"),
                                                        amortItem.EndingBalance.ToString("############.00"),
                                                        amortItem.CumulativeInterest.ToString("############.00"));

                        subject += scheduleRow + "\n";
                    }
                    break;
                case MessageBoxResult.Cancel:
                    //do nothing - this will be the default behavior
                    break;
            }

            //switch the culture back to what it was before the email formatting began
            Thread.CurrentThread.CurrentCulture = currentCulture;

            // The subject carries only the loan description, and all the text built above goes
            // into the body.
            EmailComposeTask emailTask = new EmailComposeTask
            {
                Subject = "Loan Details - " + loan.LoanDesc,
                Body = subject,
            };
            // Hands the prepared message to the system composer, where the user can still edit or
            // discard it.
            emailTask.Show();
        }
    }
}
