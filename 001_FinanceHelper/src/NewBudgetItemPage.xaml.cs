/*
 * Adds one recurring budget item. The constructor sets the page colour, culture and ad visibility,
 * and fills a due-day picker whose index equals the day number, with "Not Set" at 0. The due-day
 * picker is shown only for expense items that are copied to monthly budgets. The OK handler
 * validates the text fields, maps the pickers' text to the stored frequency code, flag and due
 * day, and saves the item through App.ViewModel.AddBudgetItem before navigating back.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Input;
using FinanceHelper.DataModel;
using System.Threading;
using Microsoft.Phone.Tasks;
using Microsoft.Advertising.Mobile.UI;

namespace FinanceHelper
{
    public partial class NewBudgetItemPage : PhoneApplicationPage
    {
        /// <summary>
        /// Supplies the theme colour used in the constructor.
        /// </summary>
        private AppSettings settings = new AppSettings();

        // Constructor
        public NewBudgetItemPage()
        {
            this.Language = XmlLanguage.GetLanguage(Thread.CurrentThread.CurrentCulture.Name);

            InitializeComponent();

            mainColor.Color = settings.CurrentColor.Color;
            SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);

            App currentApp = Application.Current as App;
            if (currentApp.IsTrial)
            {
                this.adControl1.Visibility = Visibility.Visible;
            }

            // The numeric keyboard is requested only when the page language tag is exactly
            // "en-us".
            if (this.Language.IetfLanguageTag == "en-us")
            {
                InputScope numericScope = new InputScope();
                var nameValue = new InputScopeName();
                nameValue.NameValue = InputScopeNameValue.Number;
                numericScope.Names.Add(nameValue);
                newBudgetItemAmountTextBox.InputScope = numericScope;
            }
        

            this.DataContext = App.ViewModel;

            

            // Entries are in day order after "Not Set", so SelectedIndex can be stored directly as
            // the due day.
            IList<String> dueDayList = new List<string>();
            dueDayList.Add("Not Set");
            dueDayList.Add("1st");
            dueDayList.Add("2nd");
            dueDayList.Add("3rd");
            dueDayList.Add("4th");
            dueDayList.Add("5th");
            dueDayList.Add("6th");
            dueDayList.Add("7th");
            dueDayList.Add("8th");
            dueDayList.Add("9th");
            dueDayList.Add("10th");
            dueDayList.Add("11th");
            dueDayList.Add("12th");
            dueDayList.Add("13th");
            dueDayList.Add("14th");
            dueDayList.Add("15th");
            dueDayList.Add("16th");
            dueDayList.Add("17th");
            dueDayList.Add("18th");
            dueDayList.Add("19th");
            dueDayList.Add("20th");
            dueDayList.Add("21st");
            dueDayList.Add("22nd");
            dueDayList.Add("23rd");
            dueDayList.Add("24th");
            dueDayList.Add("25th");
            dueDayList.Add("26th");
            dueDayList.Add("27th");
            dueDayList.Add("28th");
            dueDayList.Add("29th");
            dueDayList.Add("30th");
            dueDayList.Add("31st");

            dueDayListPicker.ItemsSource = dueDayList;
            // Hidden at start. showMonthlyListPicker_SelectionChanged shows it when an item is
            // copied to monthly budgets.
            dueDayListPicker.Visibility = Visibility.Collapsed;
            dueDayListPickerText.Visibility = Visibility.Collapsed;
        }

        private void BtnRateApp_Click(object sender, EventArgs e)
        {
            MarketplaceReviewTask mrTask = new MarketplaceReviewTask();
            mrTask.Show();
        }

        private void TextBox_GotFocus(object sender, EventArgs e)
        {
           // Enlarges the scroll panel while a text box has focus. TextBox_LostFocus restores the
           // 696 height.
           ScrolPanel.Height = 850;
        }

        private void TextBox_LostFocus(object sender, EventArgs e)
        {
            ScrolPanel.Height = 696;
        }

        private void showMonthlyListPicker_SelectionChanged(object sender, EventArgs e)
        {
            // Selection events can fire while InitializeComponent is still running, before these
            // picker fields are assigned, so the handler returns early then.
            if (showMonthlyListPicker == null)
            {
                return;
            }

            if (categoriesListPicker == null)
            {
                return;
            }

            BudgetItemCategory category = (BudgetItemCategory)categoriesListPicker.SelectedItem;

            // Index 0 of showMonthlyListPicker means the item is not copied monthly. Income items
            // never get a due day.
            if (showMonthlyListPicker.SelectedIndex == 0 || category.Category == "Income")
            {
                dueDayListPicker.Visibility = Visibility.Collapsed;
                dueDayListPickerText.Visibility = Visibility.Collapsed;
            }
            else
            {
                dueDayListPicker.Visibility = Visibility.Visible;
                dueDayListPickerText.Visibility = Visibility.Visible;
            }
        }

        private void appBarOkButton_Click(object sender, EventArgs e)
        {
            if (newBudgetItemDescTextBox.Text.Length > 0 && newBudgetItemAmountTextBox.Text.Length > 0)
            {
                decimal newBudgetItemAmount;
                string frequency = string.Empty;
                bool copyToMonthlyBudget = false;

                // Parsing uses the current culture, so input with a currency symbol fails and
                // shows the message below.
                if (decimal.TryParse(newBudgetItemAmountTextBox.Text, out newBudgetItemAmount))
                {
                    ContentControl cc = (ContentControl)frequencyListPicker.SelectedItem;
                    // A label outside these three cases leaves frequency as an empty string.
                    switch (cc.Content.ToString())
                    {
                        case "Monthly": frequency = "M";
                            break;
                        case "Weekly": frequency = "W";
                            break;
                        case "Bi-Weekly": frequency = "B";
                            break;
                    }

                    ContentControl ccMonthly = (ContentControl)showMonthlyListPicker.SelectedItem;
                    if (ccMonthly.Content.ToString() == "Yes")
                    {
                        copyToMonthlyBudget = true;
                    }

                    int? dueDay = null;
                    // The index is read even while the picker is collapsed, so a day chosen before
                    // the picker was hidden is still saved.
                    if (dueDayListPicker.SelectedIndex != 0)
                    {
                        dueDay = dueDayListPicker.SelectedIndex;
                    }

                    Budget newBudgetItem = new Budget()
                    {
                        ItemDesc = newBudgetItemDescTextBox.Text,
                        Amount = newBudgetItemAmount,
                        Frequency = frequency,
                        CopyToMonthlyBudget = copyToMonthlyBudget,
                        Category = (BudgetItemCategory)categoriesListPicker.SelectedItem,
                        DueDay = dueDay
                    };
                    // The item is saved before navigating back, and the page stays open if there
                    // is no back entry.
                    App.ViewModel.AddBudgetItem(newBudgetItem);

                    if (NavigationService.CanGoBack)
                    {
                        this.NavigationService.GoBack();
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

        private void appBarCancelButton_Click(object sender, EventArgs e)
        {
            if (NavigationService.CanGoBack)
            {
                this.NavigationService.GoBack();
            }
        }
    }
}
