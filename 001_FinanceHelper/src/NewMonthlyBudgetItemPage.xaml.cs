/*
 * Builds and saves one new monthly budget item for the view model's current budget month. The
 * constructor sets up the page: it applies the saved screen colour, shows the ad in trial mode,
 * and fills the due-day picker. The category picker shows the due-day and paid controls for every
 * category except "Income". The OK button checks the text fields, maps the frequency label to a
 * one-letter code, and turns the picked day into a date in the current budget month. It then adds
 * the item to App.ViewModel, refreshes the live tile and navigates back. OnNavigatedTo takes back
 * the last ad-click credit when the page is reached again within five seconds of an ad opening.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using FinanceHelper.DataModel;

namespace FinanceHelper
{
    public partial class NewMonthlyBudgetItemPage : PhoneApplicationPage
    {
        /// <summary>
        /// Each page instance creates its own AppSettings; the page reads the screen colour,
        /// paid-version flag and ad-click records from it.
        /// </summary>
        private AppSettings settings = new AppSettings();

        public NewMonthlyBudgetItemPage()
        {
            // Language for InputScope
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);

            InitializeComponent();

            // The page's main brush and the system tray both use the saved colour, so a colour
            // change shows here only on a newly built page.
            mainColor.Color = settings.CurrentColor.Color;
            SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);

            // Only trial installs show the ad control.
            if (((App)Application.Current).IsTrial)
            {
                adControl1.Visibility = Visibility.Visible;
            }

            #region InputScope initialize
            // The currency keyboard is requested only when the page language tag exactly matches
            // the "en-us" string; other languages keep the text box's own input scope.
            if (Language.IetfLanguageTag == "en-us")
            {
                var scope = new InputScope();
                var nameValue = new InputScopeName();
                nameValue.NameValue = InputScopeNameValue.CurrencyAmountAndSymbol;
                scope.Names.Add(nameValue);
                newBudgetItemAmountTextBox.InputScope = scope;
            }
            #endregion

            // Set the data context of the page to the view model
            DataContext = App.ViewModel;

            // ValidateDueDateField and GetDueDate treat the picker's SelectedIndex as the day of
            // the month. The keys are added in order 0 through 31, with 0 as "Not Set" for no due
            // date.
            Dictionary<int, string> optionSource = new Dictionary<int, string>();
            optionSource.Add(0, "Not Set");
            optionSource.Add(1, "1st");
            optionSource.Add(2, "2nd");
            optionSource.Add(3, "3rd");
            optionSource.Add(4, "4th");
            optionSource.Add(5, "5th");
            optionSource.Add(6, "6th");
            optionSource.Add(7, "7th");
            optionSource.Add(8, "8th");
            optionSource.Add(9, "9th");
            optionSource.Add(10, "10th");
            optionSource.Add(11, "11th");
            optionSource.Add(12, "12th");
            optionSource.Add(13, "13th");
            optionSource.Add(14, "14th");
            optionSource.Add(15, "15th");
            optionSource.Add(16, "16th");
            optionSource.Add(17, "17th");
            optionSource.Add(18, "18th");
            optionSource.Add(19, "19th");
            optionSource.Add(20, "20th");
            optionSource.Add(21, "21st");
            optionSource.Add(22, "22nd");
            optionSource.Add(23, "23rd");
            optionSource.Add(24, "24th");
            optionSource.Add(25, "25th");
            optionSource.Add(26, "26th");
            optionSource.Add(27, "27th");
            optionSource.Add(28, "28th");
            optionSource.Add(29, "29th");
            optionSource.Add(30, "30th");
            optionSource.Add(31, "31st");

            dueDayListPicker.ItemsSource = optionSource;
        }

        private void categoriesListPicker_SelectionChanged(object sender, EventArgs e)
        {
            // The cast assumes the picker holds MonthlyBudgetItemCategory items; the hard-coded
            // "Income" string decides which layout is shown.
            MonthlyBudgetItemCategory category = (MonthlyBudgetItemCategory)categoriesListPicker.SelectedItem;

            if(category.Category != "Income")
            {
                   dueDayListPicker.Visibility = Visibility.Visible;
                    isPaidCheckBox.Visibility = Visibility.Visible;
                    dueDayListPickerText.Visibility = Visibility.Visible;
                    isPaidCheckBoxText.Text = "Paid";
                    isPaidCheckBoxText.Margin = new Thickness(10, 0, 0, 10);
                
            }
            else
            {
                // Income items have no due day or paid state, so these controls are collapsed. The
                // label's bottom margin is enlarged to fill the gap they leave.
                dueDayListPicker.Visibility = Visibility.Collapsed;
                isPaidCheckBox.Visibility = Visibility.Collapsed;
                dueDayListPickerText.Visibility = Visibility.Collapsed;
                isPaidCheckBoxText.Text = "";
                isPaidCheckBoxText.Margin = new Thickness(0, 0, 0, 100);
                    
            }

        }
        private void BtnRateApp_Click(object sender, EventArgs e)
        {
            // Launch the MarketplaceReviewTask
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        /// <summary>
        /// The scroll panel grows to 850 while a text box has focus and goes back to 696 on
        /// LostFocus.
        /// </summary>
        private void TextBox_GotFocus(object sender, EventArgs e)
        {
            ScrolPanel.Height = 850;
        }

        private void TextBox_LostFocus(object sender, EventArgs e)
        {
            ScrolPanel.Height = 696;
        }

        #region Appbar methods

        private void appBarOkButton_Click(object sender, EventArgs e)
        {
            // Both text boxes must be non-empty; whitespace-only text still passes this check.
            if (newBudgetItemDescTextBox.Text.Length > 0 && newBudgetItemAmountTextBox.Text.Length > 0)
            {  
                decimal amount;
                string frqncy = string.Empty;

                // The text is parsed with decimal.TryParse in the current culture, so a currency
                // symbol makes it fail and leads to the message below.
                if (decimal.TryParse(newBudgetItemAmountTextBox.Text, out amount))
                {
                    // Maps the selected ContentControl's label to a frequency code, for example
                    // "Weekly" becomes "W". Any label not listed leaves frqncy as an empty string.
                    switch ((((frequencyListPicker.SelectedItem) as ContentControl).Content)
                    .ToString())
                    {
                        case "Single Time":
                            frqncy = "S";
                            break;
                        case "Weekly":
                            frqncy = "W";
                            break;
                        case "Bi-Weekly":
                            frqncy = "B";
                            break;
                    }

                    DateTime dueDate;
                    // The day is checked here first, so an invalid day stops the save before the
                    // item is built. GetDueDate then runs the same check again to get the value.
                    if (dueDayListPicker.SelectedIndex != 0)
                    {
                        if (!ValidateDueDateField(out dueDate))
                        {
                            return;
                        }
                    }

                    MonthlyBudget mb = new MonthlyBudget
                    {
                        ItemDesc = newBudgetItemDescTextBox.Text,
                        BudgetDate = App.ViewModel.CurrentBudgetDate,
                        Amount = amount,
                        Frequency = frqncy,
                        Category = (MonthlyBudgetItemCategory)categoriesListPicker.SelectedItem,
                        DueDate = GetDueDate(),
                        IsPaid = isPaidCheckBox.IsChecked.Value
                    };

                    // The item is added before the tile update, so the tile count includes it.
                    App.ViewModel.AddMonthlyBudgetItem(mb);

                    App.ViewModel.UpdateLiveTile();


                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                }
                else
                {
                    MessageBox.Show("Amount must be a number.\n(Do not include currency symbols.)");

                    return;
                }
            }
            else
            {
                MessageBox.Show("All fields must be filled in.");
            }

           
        }

        /// <summary>
        /// Returns null when "Not Set" is picked or when the day does not exist in the current
        /// budget month; otherwise it returns that date.
        /// </summary>
        private DateTime? GetDueDate()
        {
            if (dueDayListPicker.SelectedIndex == 0)
            {
                return null;
            }

            DateTime dueDate;
            if (!ValidateDueDateField(out dueDate))
            {
                return null;
            }

            return dueDate;
        }

        private bool ValidateDueDateField(out DateTime dueDate)
        {
            // Builds an M/d/yyyy string from the budget month, the picked index and the budget
            // year. Month 2 with index 30 gives "2/30/…", which fails to parse.
            string currentBudgetMonth = App.ViewModel.CurrentBudgetDate.Month + "/"
                + dueDayListPicker.SelectedIndex + "/"
                + App.ViewModel.CurrentBudgetDate.Year;
            // With the invariant culture the first number is read as the month, whatever the
            // phone's own culture is.
            bool isValid = DateTime.TryParse(currentBudgetMonth, CultureInfo.InvariantCulture, DateTimeStyles.None, out dueDate);

            if(isValid)
            {
                return true;
            }

            // A failed parse shows this message and returns false; dueDate is left at
            // default(DateTime).
            MessageBox.Show("You have selected an invalid due day for this month.)");
            return false;
        }

        private void appBarCancelButton_Click(object sender, EventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        #endregion

        #region Click tracking/editing

        /// <summary>
        /// TimeAdOpened is checked on every arrival at this page, including the return from an ad.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // An ad that opened no more than five seconds ago counts as a quick open and close.
            if (App.ViewModel.TimeAdOpened != null
                && DateTime.Now.AddSeconds(-5) <= App.ViewModel.TimeAdOpened)
            {
                if (settings.AdsClickedToday.Count() > 0)
                {
                    // Removes the most recent click record and lowers ClickCount by one.
                    // TimeAdOpened is then cleared so the same ad visit is not taken back twice.
                    settings.AdsClickedToday.RemoveAt(settings.AdsClickedToday.Count() - 1);
                    settings.ClickCount += -1;
                    App.ViewModel.TimeAdOpened = null;

                    MessageBox.Show("Please allow the ad time to load and yourself some time to review it before closing the ad.  We cannot count quick open and close transactions as views.");
                }
            }


        }

        public void adControl_Tap(object sender, EventArgs e)
        {
            // Clicks are passed to AccountForAdClick only when settings.IsPaidVersion is true.
            if (!settings.IsPaidVersion)
            {
                return;
            }

            Microsoft.Advertising.Mobile.UI.AdControl myAdControl = sender as Microsoft.Advertising.Mobile.UI.AdControl;
            App.ViewModel.AccountForAdClick(myAdControl.AdUnitId);
        }
        #endregion
    }
}
