/*
 * Drives the recurring budget screen through the phone harness and checks what it shows, what it
 * stores and what it emails. Each test opens the screen from a fresh start page and adds items
 * with AddRecurring. It then reads the monthly and weekly totals from actualBudgetListBox, and the
 * item rows from the income and expense list boxes. Stored rows are read back through a separate
 * BudgetDataContext on the shared Connection. Prompts are checked through LastMessage and the
 * queued Device.Answers, and the email through Device.LastTask.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using FinanceHelper.DataModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using PhoneStandIn;
using Xunit;

namespace FinanceHelper.Tests
{
    public class RecurringBudgetTests : PhoneTest
    {
        /// <summary>
        /// Every test begins here: it clicks BtnBudget on the page Start returns and casts whatever
        /// page the frame then shows, so the cast fails if that button leads anywhere else.
        /// </summary>
        private BudgetEstimate OpenRecurringBudget()
        {
            Click(Start(), "BtnBudget");
            return (BudgetEstimate)Current;
        }

        /// <summary>
        /// The rows are key/value pairs, and ToDictionary throws on a repeated key, so the monthly
        /// and weekly rows can share a table only because their labels differ.
        /// </summary>
        private static Dictionary<string, string> Totals(BudgetEstimate page)
        {
            return Find<ListBox>(page, "actualBudgetListBox").Items.Cast<KeyValuePair<string, string>>().ToDictionary(p => p.Key, p => p.Value);
        }

        [Fact]
        public void TotalsConvertEachFrequencyToMonthlyAndWeekly()
        {
            var page = OpenRecurringBudget();
            AddRecurring("Salary", "1000", "Monthly", "Income");
            AddRecurring("Paycheck", "500", "Bi-Weekly", "Income");
            AddRecurring("Food", "100", "Weekly", "Expense");

            var totals = Totals(page);
            // Monthly: income is 1,000 plus 1,083.30 for the 500 bi-weekly paycheck. Expenses are
            // 100 weekly × 52 / 12 = 433.33. The remainder is 2,083.30 − 433.33 = 1,649.97.
            Assert.Equal("$2,083.30", totals["Income"]);
            Assert.Equal("$433.33", totals["Expenses"]);
            Assert.Equal("$1,649.97", totals["Remainder"]);
            // Labels with a trailing space are the weekly rows. Income is 1,000 × 12 / 52 = 230.77
            // plus 500 bi-weekly / 2 = 250, giving 480.77. The weekly 100 stays 100, leaving
            // 380.77.
            Assert.Equal("$480.77", totals["Income "]);
            Assert.Equal("$100.00", totals["Expenses "]);
            Assert.Equal("$380.77", totals["Remainder "]);
            Assert.Equal(new[] { "Salary", "Paycheck" }, Find<ListBox>(page, "incomeBudgetItemsListBox").Items.Cast<Budget>().Select(b => b.ItemDesc));
            Assert.Equal("Food", Find<ListBox>(page, "expenseBudgetItemsListBox").Items.Cast<Budget>().Single().ItemDesc);
        }

        [Fact]
        public void AddingAnItemSavesItsFrequencyMonthlyFlagDueDayAndCategory()
        {
            var page = OpenRecurringBudget();
            // The add page opened next shows Expense as its category, and that default is asserted
            // while the pivot sits at index 2.
            Find<Pivot>(page, "PivotList").SelectedIndex = 2;
            Tap(page, "add");
            var add = Current;
            Assert.Equal("Expense", Display(Find<ListPicker>(add, "categoriesListPicker").SelectedItem));
            // The due day picker stays hidden until the monthly-copy picker is set to Yes, as the
            // check after that pick shows.
            Assert.Equal(Visibility.Collapsed, Find<ListPicker>(add, "dueDayListPicker").Visibility);

            Tap(add, "save");
            // Validation runs in two stages: empty fields are reported first, then an amount that
            // does not parse, such as "$40" with its currency sign.
            Assert.Equal("All fields must be filled in.", LastMessage);
            Type(add, "newBudgetItemDescTextBox", "Water");
            Type(add, "newBudgetItemAmountTextBox", "$40");
            Tap(add, "save");
            Assert.Equal("Amount must be a number.\n(Do not include currency symbols.)", LastMessage);

            Type(add, "newBudgetItemAmountTextBox", "40.50");
            Pick(add, "frequencyListPicker", "Bi-Weekly");
            Pick(add, "showMonthlyListPicker", "Yes");
            Assert.Equal(Visibility.Visible, Find<ListPicker>(add, "dueDayListPicker").Visibility);
            // Index 15 comes back from the database as DueDay 15, and Bi-Weekly is stored as the
            // code "B", as the tuple below shows.
            Find<ListPicker>(add, "dueDayListPicker").SelectedIndex = 15;
            Tap(add, "save");

            Assert.Same(page, Current);
            using (var db = new BudgetDataContext(Connection))
            {
                var water = db.BudgetItems.Single();
                Assert.Equal(("Water", 40.50m, "B", true, (int?)15, "Expense"), (water.ItemDesc, water.Amount, water.Frequency, water.CopyToMonthlyBudget, water.DueDay, water.Category.Category));
            }
        }

        [Fact]
        public void EditingAnItemSavesItAndMovesItBetweenIncomeAndExpenses()
        {
            var page = OpenRecurringBudget();
            AddRecurring("Bonus", "300", "Monthly", "Expense");
            var list = Find<ListBox>(page, "expenseBudgetItemsListBox");
            // Selecting a row is what navigates to the edit page, so no tap is needed here.
            list.SelectedIndex = 0;
            var edit = Current;
            Assert.IsType<EditBudgetItemPage>(edit);
            Assert.Equal("300.00", Find<TextBox>(edit, "editBudgetItemAmountTextBox").Text);

            Type(edit, "editBudgetItemAmountTextBox", "350");
            Pick(edit, "categoriesListPicker", "Income");
            Tap(edit, "save");

            Assert.Same(page, Current);
            // On return the list's selection is back at −1, and ExpenseItems is empty because the
            // category change moved the item to the income side.
            Assert.Equal(-1, list.SelectedIndex);
            Assert.Empty(App.ViewModel.ExpenseItems);
            Assert.Equal("$350.00", Totals(page)["Income"]);
            using (var db = new BudgetDataContext(Connection))
                Assert.Equal((350m, "Income"), (db.BudgetItems.Single().Amount, db.BudgetItems.Single().Category.Category));

            // Selecting the moved row opens the edit page again, and its delete returns to the
            // budget page with the table empty.
            Find<ListBox>(page, "incomeBudgetItemsListBox").SelectedIndex = 0;
            Tap(Current, "delete");
            Assert.Same(page, Current);
            using (var db = new BudgetDataContext(Connection))
                Assert.Empty(db.BudgetItems);
        }

        [Fact]
        public void DeletingFromTheListAsksFirstAndCancelKeepsTheItem()
        {
            var page = OpenRecurringBudget();
            AddRecurring("Rent", "900", "Monthly", "Expense");
            var rent = App.ViewModel.ExpenseItems.Single();

            // Only one answer is queued, so the first confirmation is cancelled and the row stays.
            // The second tap has no queued answer, and the item is then deleted.
            Device.Answers.Enqueue(MessageBoxResult.Cancel);
            TapInRow(page, "deleteTaskButton_Click", rent);
            Assert.Equal("Are you sure you want to delete this budget item?", LastMessage);
            Assert.Single(Find<ListBox>(page, "expenseBudgetItemsListBox").Items);

            TapInRow(page, "deleteTaskButton_Click", rent);
            Assert.Empty(Find<ListBox>(page, "expenseBudgetItemsListBox").Items);
            Assert.Equal("$0.00", Totals(page)["Expenses"]);
            using (var db = new BudgetDataContext(Connection))
                Assert.Empty(db.BudgetItems);
        }

        [Fact]
        public void EmailingTheBudgetLinesUpTheColumns()
        {
            var page = OpenRecurringBudget();
            AddRecurring("Salary", "2500", "Monthly", "Income");
            AddRecurring("Car", "45", "Weekly", "Expense");
            AddRecurring("Mortgage", "1200", "Monthly", "Expense");

            Tap(page, "email recurring budget");

            var email = (EmailComposeTask)Device.LastTask;
            Assert.Equal("Recurring Budget", email.Subject);
            var lines = email.Body.Split('\n');
            Assert.Equal("Income:         $2,500.00", lines[1]);
            Assert.Equal("Expenses:     $1,395.00", lines[2]);
            Assert.Equal("Remainder:  $1,105.00", lines[3]);
            // Takes the non-empty lines that follow the "Expense Items" heading.
            var expenses = lines.SkipWhile(l => l != "Expense Items").Skip(1).Where(l => l.Length > 0).ToList();
            // Name and amount are padded to one width: "Car" plus ten spaces plus "45.00" and
            // "Mortgage" plus two spaces plus "1,200.00" are both 18 characters.
            Assert.Equal(new[] { "Car          45.00 - Weekly", "Mortgage  1,200.00 - Monthly" }, expenses);
        }
    }
}
