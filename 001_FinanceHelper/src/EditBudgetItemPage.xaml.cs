/*
 * Edits the budget item held in App.ViewModel.BudgetToEdit. The constructor copies the item into
 * the controls: frequency codes become picker indexes, and the due-day list is built so that each
 * picker index equals the day number. The OK handler reverses that mapping, writes the values onto
 * the entity and saves through the view model. It then moves the item between IncomeItems and
 * ExpenseItems when the category changed, reloads the fixed budget and navigates back. The due-day
 * picker is shown only when copy-to-monthly is on and the category is not Income.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using FinanceHelper.DataModel;

namespace FinanceHelper
{
    public partial class EditBudgetItemPage : PhoneApplicationPage
    {
        /// <summary>
        /// Supplies the theme colour that is applied to the page and the system tray.
        /// </summary>
        private AppSettings settings = new AppSettings();

        public EditBudgetItemPage()
        {
            // Sets the page language from the thread culture so that XAML formatting follows the
            // device culture.
            Language = System.Windows.Markup.XmlLanguage.GetLanguage(System.Threading.Thread.CurrentThread.CurrentCulture.Name);
            InitializeComponent();

            mainColor.Color = settings.CurrentColor.Color;
            SystemTray.SetBackgroundColor(this, settings.CurrentColor.Color);

            if (((App)App.Current).IsTrial)
            {
                adControl1.Visibility = Visibility.Visible;
            }
            // The numeric keyboard is used only when the language tag is exactly "en-us"; other
            // cultures keep the default keyboard.
            if (Language.IetfLanguageTag == "en-us")
            {
                var inputScope = new System.Windows.Input.InputScope();
                var inputScopeName = new System.Windows.Input.InputScopeName();
                inputScopeName.NameValue = System.Windows.Input.InputScopeNameValue.Number;
                inputScope.Names.Add(inputScopeName);
                this.editBudgetItemAmountTextBox.InputScope = inputScope;
            }
            DataContext = App.ViewModel;

            var frequencyIndex = 0;
            var showMonthly = 0;
            var budgetItem = App.ViewModel.BudgetToEdit;

            // Maps the stored codes to indexes 0, 1 and 2 for Monthly, Weekly and Bi-Weekly. Any
            // other code leaves index 0, which selects Monthly.
            switch (budgetItem.Frequency)
            {
                case "M":
                    frequencyIndex = 0;
                    break;
                case "W":
                    frequencyIndex = 1;
                    break;
                case "B":
                    frequencyIndex = 2;
                    break;
            }

            // Index 1 is the "Yes" entry that the OK handler checks by its text.
            if (budgetItem.CopyToMonthlyBudget)
            {
                showMonthly = 1;
            }

            showMonthlyListPicker.SelectedIndex = showMonthly;

            categoriesListPicker.SelectedItem = budgetItem.Category;
            frequencyListPicker.SelectedIndex = frequencyIndex;
            editBudgetItemDescTextBox.Text = budgetItem.ItemDesc;
            editBudgetItemAmountTextBox.Text = budgetItem.Amount.ToString("n2");

            // Position i holds the label for day i, so SelectedIndex converts directly to a day
            // number; for example "15th" sits at index 15, and index 0 ("Not Set") stands for no
            // due day.
            var duedays = new List<string>();

            duedays.Add("Not Set");
            duedays.Add("1st");
            duedays.Add("2nd");
            duedays.Add("3rd");
            duedays.Add("4th");
            duedays.Add("5th");
            duedays.Add("6th");
            duedays.Add("7th");
            duedays.Add("8th");
            duedays.Add("9th");
            duedays.Add("10th");
            duedays.Add("11th");
            duedays.Add("12th");
            duedays.Add("13th");
            duedays.Add("14th");
            duedays.Add("15th");
            duedays.Add("16th");
            duedays.Add("17th");
            duedays.Add("18th");
            duedays.Add("19th");
            duedays.Add("20th");
            duedays.Add("21st");
            duedays.Add("22nd");
            duedays.Add("23rd");
            duedays.Add("24th");
            duedays.Add("25th");
            duedays.Add("26th");
            duedays.Add("27th");
            duedays.Add("28th");
            duedays.Add("29th");
            duedays.Add("30th");
            duedays.Add("31st");

            dueDayListPicker.ItemsSource = duedays;
            // A null DueDay selects "Not Set".
            dueDayListPicker.SelectedIndex = budgetItem.DueDay.HasValue ? budgetItem.DueDay.Value : 0;

            // Hides the due-day controls when copy-to-monthly is off (index 0) or the category is
            // Income; the selection handler applies the same test.
            if (showMonthlyListPicker.SelectedIndex == 0 || budgetItem.Category.Category == "Income")
            {
                dueDayListPicker.Visibility = Visibility.Collapsed;
                dueDayListPickerText.Visibility = Visibility.Collapsed;
            }
        }

        private void showMonthlyListPicker_SelectionChanged(object sender, System.EventArgs e)
        {
            // Returns early while either picker field is still null, as can happen if the event
            // fires while the page is still being built.
            if (showMonthlyListPicker == null)
            {
                return;
            }

            if (categoriesListPicker == null)
            {
                return;
            }

            var budgetItemCategory = (BudgetItemCategory)categoriesListPicker.SelectedItem;

            if (showMonthlyListPicker.SelectedIndex == 0 || budgetItemCategory.Category == "Income")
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

        private void BtnRateApp_Click(object sender, EventArgs e)
        {
            var marketplaceReviewTask = new MarketplaceReviewTask();
            marketplaceReviewTask.Show();
        }

        private void TextBox_GotFocus(object sender, EventArgs e)
        {
            // Gives the scroll panel extra height while a text box has focus; LostFocus restores
            // 696.
            ScrolPanel.Height = 850;
        }

        private void TextBox_LostFocus(object sender, EventArgs e)
        {
            ScrolPanel.Height = 696;
        }

        private void appBarOkButton_Click(object sender, System.EventArgs e)
        {
            // Both the description and the amount must be non-empty before anything is parsed or
            // saved.
            if (editBudgetItemDescTextBox.Text.Length > 0 && editBudgetItemAmountTextBox.Text.Length > 0)
            {
                // After the checks below, isExpenseToIncome means the old category was not
                // Expense, and isIncomeToExpense means the new one is not Expense.
                bool isIncomeToExpense = true;
                bool isExpenseToIncome = true;

                decimal amount;

                string frequencyTag = string.Empty;
                Boolean copyToMonthly = false;

                // Parsing uses the current culture, so under en-US "1,234.50" gives 1234.50, while
                // text containing a currency symbol fails.
                if (Decimal.TryParse(editBudgetItemAmountTextBox.Text, out amount))
                {
                    var frequencyItem = (ContentControl)frequencyListPicker.SelectedItem;

                    // Converts the picker text back to the code read in the constructor; unmatched
                    // text leaves the tag empty.
                    switch (frequencyItem.Content.ToString())
                    {
                        case "Monthly":
                            frequencyTag = "M";
                            break;
                        case "Weekly":
                            frequencyTag = "W";
                            break;
                        case "Bi-Weekly":
                            frequencyTag = "B";
                            break;
                    }

                    var showMonthlyItem = (ContentControl)showMonthlyListPicker.SelectedItem;

                    if (showMonthlyItem.Content.ToString() == "Yes")
                    {
                        copyToMonthly = true;
                    }

                    int? dueDay = null;

                    // Index 0 ("Not Set") is stored as null; any other index is the day itself.
                    if (dueDayListPicker.SelectedIndex != 0)
                    {
                        dueDay = dueDayListPicker.SelectedIndex;
                    }
                   
                    var budget = App.ViewModel.BudgetToEdit;

                    // The old category must be read here, before the category is overwritten
                    // below.
                    if (budget.Category.Category == "Expense")
                    {
                        isExpenseToIncome = false;
                    }

                    budget.ItemDesc = editBudgetItemDescTextBox.Text;
                    budget.Amount = amount;
                    budget.Frequency = frequencyTag;
                    budget.CopyToMonthlyBudget = copyToMonthly;
                    // The old category was Income and the new one is Expense: the item moves from
                    // the income list to the expense list.
                    budget.Category = (BudgetItemCategory)categoriesListPicker.SelectedItem;
                    budget.DueDay = dueDay;

                    if (budget.Category.Category == "Expense")
                    {
                        isIncomeToExpense = false;
                    }

                    App.ViewModel.SaveChangesToDB();

                    if (isExpenseToIncome && !isIncomeToExpense)
                    {
                        App.ViewModel.IncomeItems.Remove(budget);
                        App.ViewModel.ExpenseItems.Add(budget);
                    }

                    // The old category was Expense and the new one is not: the item moves the
                    // other way. When the category is unchanged, neither branch runs.
                    if (!isExpenseToIncome)
                    {
                        if (isIncomeToExpense)
                        {
                            App.ViewModel.IncomeItems.Add(budget);
                            App.ViewModel.ExpenseItems.Remove(budget);
                        }
                    }                  

                    // Runs after both list moves, so the reload sees the item in its new list.
                    App.ViewModel.LoadFixedBudget();

                    // Navigates back only when there is a page to return to.
                    if (NavigationService.CanGoBack)
                    {
                        NavigationService.GoBack();
                    }
                }
                else
                {
                    MessageBox.Show("Amount must be a number.\n(Do not include currency symbols.)");
                }
            }
            else
            {
                MessageBox.Show("All fields must be filled in.");
            }
        }

        private void appBarDeleteButton_Click(object sender, System.EventArgs e)
        {
            // OKCancel makes the deletion opt-in; Cancel leaves the item untouched.
            MessageBoxResult res = MessageBox.Show("Are you sure you want to delete this budget item?",
                                                   "Confirm Delete",
                                                   MessageBoxButton.OKCancel);

            switch (res)
            {
                case MessageBoxResult.OK:

                    var budget = App.ViewModel.BudgetToEdit;

                    // The view model deletes the item that this page was opened to edit.
                    App.ViewModel.DeleteBudgetItem(budget);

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

    }
}
