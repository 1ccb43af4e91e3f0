/*
 * Edits one monthly budget entry: the one held in the view model's MonthlyBudgetToEdit. That
 * property must be set before this page is built, because the constructor reads it at once to fill
 * the category, frequency, description, amount, due-day and paid controls. The OK button checks
 * the fields, writes them back into that same object, saves through the view model, refreshes the
 * live tile and goes back; the delete button removes the entry instead. A due day is stored as a
 * picker index combined with the month and year of the view model's CurrentBudgetDate. Returning
 * within five seconds of an ad being opened undoes the last recorded ad click.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;

namespace FinanceHelper
{
    public partial class EditMonthlyBudgetItemPage : PhoneApplicationPage
    {
        /// <summary>
        /// Settings object read for the theme colour and for the ad-click records and count that
        /// OnNavigatedTo adjusts.
        /// </summary>
        AppSettings settings = new AppSettings();
        
        public EditMonthlyBudgetItemPage()
        {
            // Page language follows the thread's current culture, which also decides the en-us
            // check below.
            this.Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            InitializeComponent();

            mainColor.Color = settings.CurrentColor.Color;
            Microsoft.Phone.Shell.SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);

            if ((Application.Current as App).IsTrial)
            {
                adControl1.Visibility = System.Windows.Visibility.Visible;
            }
            // Only an en-us language tag gives the amount box the currency-amount-and-symbol input
            // scope; for any other tag the scope is left as it is.
            if (this.Language.IetfLanguageTag == "en-us")
            {
                InputScope amountScope = new InputScope();
                InputScopeName amountScopeName = new InputScopeName();
                amountScopeName.NameValue = InputScopeNameValue.CurrencyAmountAndSymbol;
                amountScope.Names.Add(amountScopeName);
                editBudgetItemAmountTextBox.InputScope = amountScope;
            }
            
            DataContext = App.ViewModel;

            // Maps the stored one-letter frequency code to a picker position: S is 0, W is 1, B is
            // 2, and any other code falls back to 0.
            int frequencyIndex = 0;
            FinanceHelper.DataModel.MonthlyBudget currentTask = App.ViewModel.MonthlyBudgetToEdit;
            switch (currentTask.Frequency)
            {
                case "S":
                    frequencyIndex = 0;
                    break;
                case "W":
                    frequencyIndex = 1;
                    break;
                case "B":
                    frequencyIndex = 2;
                    break;
            }
            
            categoriesListPicker.SelectedItem = currentTask.Category;
            frequencyListPicker.SelectedIndex = frequencyIndex;
            editBudgetItemDescTextBox.Text = currentTask.ItemDesc;
            // Formatted with n2, e.g. 1234.5 shows as 1,234.50 under en-US; decimal.TryParse in
            // the OK handler accepts that grouped form back under the same culture.
            editBudgetItemAmountTextBox.Text = currentTask.Amount.ToString("n2");

            // Key 0 means no due day and keys 1 to 31 are days of the month, added in key order,
            // so the picker's selected index is used directly as the day number here and in
            // ValidateDueDateField.
            Dictionary<int, string> dueDayListPickerItems = new Dictionary<int, string>();
            dueDayListPickerItems.Add(0, "Not Set");
            dueDayListPickerItems.Add(1, "1st");
            dueDayListPickerItems.Add(2, "2nd");
            dueDayListPickerItems.Add(3, "3rd");
            dueDayListPickerItems.Add(4, "4th");
            dueDayListPickerItems.Add(5, "5th");
            dueDayListPickerItems.Add(6, "6th");
            dueDayListPickerItems.Add(7, "7th");
            dueDayListPickerItems.Add(8, "8th");
            dueDayListPickerItems.Add(9, "9th");
            dueDayListPickerItems.Add(10, "10th");
            dueDayListPickerItems.Add(11, "11th");
            dueDayListPickerItems.Add(12, "12th");
            dueDayListPickerItems.Add(13, "13th");
            dueDayListPickerItems.Add(14, "14th");
            dueDayListPickerItems.Add(15, "15th");
            dueDayListPickerItems.Add(16, "16th");
            dueDayListPickerItems.Add(17, "17th");
            dueDayListPickerItems.Add(18, "18th");
            dueDayListPickerItems.Add(19, "19th");
            dueDayListPickerItems.Add(20, "20th");
            dueDayListPickerItems.Add(21, "21st");
            dueDayListPickerItems.Add(22, "22nd");
            dueDayListPickerItems.Add(23, "23rd");
            dueDayListPickerItems.Add(24, "24th");
            dueDayListPickerItems.Add(25, "25th");
            dueDayListPickerItems.Add(26, "26th");
            dueDayListPickerItems.Add(27, "27th");
            dueDayListPickerItems.Add(28, "28th");
            dueDayListPickerItems.Add(29, "29th");
            dueDayListPickerItems.Add(30, "30th");
            dueDayListPickerItems.Add(31, "31st");

            dueDayListPicker.ItemsSource = dueDayListPickerItems;

            // A stored due date selects its day of month, e.g. the 15th of any month selects index
            // 15 ("15th"); no due date selects "Not Set".
            if (currentTask.DueDate != null)
            {
                dueDayListPicker.SelectedIndex = currentTask.DueDate.Value.Day;
            }
            else
            {
                dueDayListPicker.SelectedIndex = 0;
            }

            isPaidCheckBox.IsChecked = currentTask.IsPaid;

            // Income entries show no due day or paid state, so those controls are collapsed and
            // the empty paid label keeps a 100-unit bottom margin as spacing.
            if (currentTask.Category.Category == "Income")
            {
                dueDayListPicker.Visibility = System.Windows.Visibility.Collapsed;
                isPaidCheckBox.Visibility = System.Windows.Visibility.Collapsed;
                dueDayListPickerText.Visibility = System.Windows.Visibility.Collapsed;
                isPaidCheckBoxText.Text = "";
                isPaidCheckBoxText.Margin = new Thickness(0, 0, 0, 100);
            }
        }

        /// <summary>
        /// Rebuilds the same layout as the constructor when the category changes. Index 0 collapses
        /// the due-day and paid controls, with an 80-unit margin here rather than 100. Any other
        /// index shows them again with the "Paid" label.
        /// </summary>
        private void categoriesListPicker_SelectionChanged(object sender, EventArgs e)
        {
            if (categoriesListPicker.SelectedIndex == 0)
            {
                dueDayListPicker.Visibility = System.Windows.Visibility.Collapsed;
                isPaidCheckBox.Visibility = System.Windows.Visibility.Collapsed;
                dueDayListPickerText.Visibility = System.Windows.Visibility.Collapsed;
                isPaidCheckBoxText.Text = "";
                isPaidCheckBoxText.Margin = new Thickness(0, 0, 0, 80);
            }
            else
            {
                dueDayListPicker.Visibility = System.Windows.Visibility.Visible;
                isPaidCheckBox.Visibility = System.Windows.Visibility.Visible;
                dueDayListPickerText.Visibility = System.Windows.Visibility.Visible;
                isPaidCheckBoxText.Text = "Paid";
                isPaidCheckBoxText.Margin = new Thickness(10, 0, 0, 0);
            }
        }

        private void BtnRateApp_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        /// <summary>
        /// The scroll panel is 850 tall while a text box has focus and returns to 696 when focus
        /// leaves.
        /// </summary>
        private void TextBox_GotFocus(object sender, EventArgs e)
        {
            ScrolPanel.Height = 850;
        }

        private void TextBox_LostFocus(object sender, EventArgs e)
        {
            ScrolPanel.Height = 696;
        }

        /// <summary>
        /// Every check runs before MonthlyBudgetToEdit is written. An empty field, a non-numeric
        /// amount or an impossible due day therefore leaves the entry unchanged and the page open.
        /// </summary>
        private void appBarOkButton_Click(object sender, EventArgs e)
        {
            if (editBudgetItemDescTextBox.Text.Length > 0 && editBudgetItemAmountTextBox.Text.Length > 0)
            {
                decimal amountParsed;
                string frequency = string.Empty;
                // Parsed under the current culture's number rules; a currency symbol makes the
                // parse fail and leads to the message in the else branch.
                if (decimal.TryParse(editBudgetItemAmountTextBox.Text, out amountParsed))
                {
                    // Maps the selected label back to its code; a label outside the three cases
                    // leaves frequency as an empty string, and that empty string is then stored.
                    switch ((frequencyListPicker.SelectedItem as ContentControl).Content.ToString())
                    {
                        case "Single Time":
                            frequency = "S";
                            break;
                        case "Weekly":
                            frequency = "W";
                            break;
                        case "Bi-Weekly":
                            frequency = "B";
                            break;
                    }
                    DateTime dueDate;
                    // Checked here so that an invalid day stops the save before any field is
                    // written; GetDueDate repeats the same check later to produce the value.
                    if (dueDayListPicker.SelectedIndex != 0)
                    {
                        if (!ValidateDueDateField(out dueDate))
                        {
                            return;
                        }
                    }
                    
                    FinanceHelper.DataModel.MonthlyBudget currentTask = App.ViewModel.MonthlyBudgetToEdit;
                    
                    currentTask.ItemDesc = editBudgetItemDescTextBox.Text;
                    currentTask.Amount = amountParsed;
                    currentTask.Frequency = frequency;
                    currentTask.Category = (FinanceHelper.DataModel.MonthlyBudgetItemCategory)categoriesListPicker.SelectedItem;
                    // GetDueDate gives null for "Not Set" and otherwise the validated date, which
                    // passes because the same check already succeeded above.
                    currentTask.DueDate = GetDueDate();
                    currentTask.IsPaid = isPaidCheckBox.IsChecked.Value;

                    // Saving and the tile refresh run only after every field has been assigned, so
                    // both see the edited values.
                    App.ViewModel.SaveChangesToResetableMonthlyBudgetDB();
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
        /// Returns null for index 0 ("Not Set") or for a day that does not exist in the budget
        /// month; otherwise returns the date built by ValidateDueDateField.
        /// </summary>
        private DateTime? GetDueDate()
        {
            if (dueDayListPicker.SelectedIndex == 0)
            {
                return null;
            }
            else
            {
                DateTime dueDate;
                if (!ValidateDueDateField(out dueDate))
                {
                    return null;
                }
                else
                {
                    return dueDate;
                }
            }     
        }

        /// <summary>
        /// Builds a month/day/year string from the month and year of CurrentBudgetDate, using the
        /// picker index as the day, and parses it with the invariant culture, which reads that
        /// order. Example: February 2023 with index 30 gives "2/30/2023", which fails, so the
        /// message is shown and false returned; index 28 gives 28 February 2023. On failure dueDate
        /// holds DateTime.MinValue.
        /// </summary>
        private bool ValidateDueDateField(out DateTime dueDate)
        {
            string dueDateFromUserInput = App.ViewModel.CurrentBudgetDate.Month + "/" + dueDayListPicker.SelectedIndex + "/" + App.ViewModel.CurrentBudgetDate.Year;
            if (DateTime.TryParse(dueDateFromUserInput, CultureInfo.InvariantCulture, DateTimeStyles.None, out dueDate))
            {
                return true;
            }
            else
            {
                MessageBox.Show("You have selected an invalid due day for this month.)");
                return false;
            }
        }

        /// <summary>
        /// After confirmation the entry is removed through the view model and the page goes back;
        /// Cancel changes nothing. Focus returns to the page either way.
        /// </summary>
        private void appBarDeleteButton_Click(object sender, EventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("Are you sure you want to delete this monthly budget item?",
            "Confirm Delete", MessageBoxButton.OKCancel);

            switch (result)
            {
                case MessageBoxResult.OK:
                    FinanceHelper.DataModel.MonthlyBudget currentTask = App.ViewModel.MonthlyBudgetToEdit;
                    App.ViewModel.DeleteMonthlyBudgetItem(currentTask);
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                    break;
                case MessageBoxResult.Cancel:
                    break;
            }
            this.Focus();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // An ad opened at most five seconds before this arrival counts as a quick close. E.g.
            // opened at 10:00:00 and back at 10:00:04: 09:59:59 is not later than 10:00:00, so the
            // last AdsClickedToday entry is removed and ClickCount drops by one. TimeAdOpened is
            // cleared so the same open is not undone twice. With no recorded clicks nothing
            // changes.
            if (App.ViewModel.TimeAdOpened != null)
            {
                if (DateTime.Now.AddSeconds(-5) <= App.ViewModel.TimeAdOpened && settings.AdsClickedToday.Count() > 0)
                {
                    settings.AdsClickedToday.RemoveAt(settings.AdsClickedToday.Count() - 1);
                    settings.ClickCount += -1;
                    App.ViewModel.TimeAdOpened = null;
                    MessageBox.Show("Please allow the ad time to load and yourself some time to review it before closing the ad.  We cannot count quick open and close transactions as views.");
                }
            }
        }

        /// <summary>
        /// A tap is counted through AccountForAdClick with the tapped control's AdUnitId only when
        /// settings report the paid version; otherwise this handler ignores it.
        /// </summary>
        public void adControl_Tap(object sender, EventArgs e)
        {
            if (settings.IsPaidVersion)
            {
                var config = sender as Microsoft.Advertising.Mobile.UI.AdControl;
                App.ViewModel.AccountForAdClick(config.AdUnitId);
            }
        }
    }
}
