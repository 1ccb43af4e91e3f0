/*
 * Exercises the monthly budget pages: creating a month from the recurring budget, from last
 * month's remainder or from both, deleting months and items, the totals and the e-mailed summary,
 * the due-day checks, the tile's due count and the colour of a due date. Most cases first build a
 * recurring budget through OpenMonthlyBudgets. They then work on one month through CreateMonth,
 * OpenMonth and AddMonthlyItem, and check the results on the pages and, through Items, in the
 * database. Months are fixed to April of the running year, or to the current month where the tile
 * depends on today.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FinanceHelper.DataModel;
using FinanceHelper.ViewModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using PhoneStandIn;
using Xunit;

namespace FinanceHelper.Tests
{
    public class MonthlyBudgetTests : PhoneTest
    {
        /// <summary>
        /// April of the running year, so CreateMonth can pick it from the year picker. Months up to
        /// April + 4 stay in the same year.
        /// </summary>
        private static readonly DateTime April = new DateTime(DateTime.Now.Year, 4, 1);

        /// <summary>A recurring budget with flagged items, then the monthly budgets list.</summary>
        private MonthlyBudgetList OpenMonthlyBudgets(bool flaggedItems = true)
        {
            // Salary is the only item not flagged to show monthly. The three flagged ones are
            // Bi-Weekly, Monthly with due day 31, and Weekly.
            Click(Start(), "BtnBudget");
            AddRecurring("Salary", "3000", "Monthly", "Income");
            if (flaggedItems)
            {
                AddRecurring("Side job", "200", "Bi-Weekly", "Income", "Yes");
                AddRecurring("Phone", "60", "Monthly", "Expense", "Yes", 31);
                AddRecurring("Gas", "40", "Weekly", "Expense", "Yes");
            }
            // Goes back from the recurring budget page to the start page, which holds the monthly
            // budget button.
            App.RootFrame.GoBack();
            Click(Current, "BtnMonthlyBudget");
            return (MonthlyBudgetList)Current;
        }

        private MonthlyBudgetPage OpenMonth(DateTime month)
        {
            var list = Find<ListBox>(Current, "budgetListBox");
            // Selecting a row opens that month's page.
            list.SelectedItem = list.Items.Cast<MonthlyBudgetListItem>().Single(i => i.BudgetMonth == month);
            return (MonthlyBudgetPage)Current;
        }

        /// <summary>On a month's page: adds an item through NewMonthlyBudgetItemPage.</summary>
        private void AddMonthlyItem(string desc, string amount, string category, int dueDay, bool paid = false)
        {
            Tap(Current, "add");
            var page = Current;
            Pick(page, "categoriesListPicker", category);
            Type(page, "newBudgetItemDescTextBox", desc);
            Type(page, "newBudgetItemAmountTextBox", amount);
            // Index 0 of the due-day picker means no due day and index n means day n, as the later
            // checks on Gas and on the edit page show.
            Find<ListPicker>(page, "dueDayListPicker").SelectedIndex = dueDay;
            Find<CheckBox>(page, "isPaidCheckBox").IsChecked = paid;
            Tap(page, "save");
        }

        private static List<MonthlyBudget> Items(DateTime month)
        {
            using (var db = new BudgetDataContext(Connection))
                return db.MonthlyBudgetItems.Where(m => m.BudgetDate == month).ToList();
        }

        [Fact]
        public void TheListShowsMonthsNewestFirstAndDeletesAMonthWithItsItems()
        {
            var list = OpenMonthlyBudgets();
            CreateMonth(April, "Recurring Budget Only");
            CreateMonth(April.AddMonths(1), "Last Monthly Budget Only");
            var listBox = Find<ListBox>(list, "budgetListBox");
            Assert.Equal(new[] { April.AddMonths(1), April }, listBox.Items.Cast<MonthlyBudgetListItem>().Select(i => i.BudgetMonth));

            // Deleting the older April row asks for confirmation, then removes the month and its
            // items from the store.
            TapInRow(list, "deleteTaskButton_Click", listBox.Items.Cast<MonthlyBudgetListItem>().Last());

            Assert.Equal("Are you sure you want to delete this monthly budget?", LastMessage);
            Assert.Equal(April.AddMonths(1), listBox.Items.Cast<MonthlyBudgetListItem>().Single().BudgetMonth);
            Assert.Empty(Items(April));
        }

        [Fact]
        public void ANewMonthStartsFromTheRecurringBudgetLastMonthOrBoth()
        {
            var list = OpenMonthlyBudgets();
            Tap(list, "add");
            // With no month yet, the recurring budget is the only starting point offered.
            Assert.Equal(new[] { "Recurring Budget Only" }, Find<ListPicker>(Current, "startBalanceListPicker").Items.Select(Display));
            Tap(Current, "cancel");

            CreateMonth(April, "Recurring Budget Only");
            var april = Items(April);
            // Salary, which is not flagged, reaches the month as Monthly Funds of 3000, while each
            // flagged item is copied under its own name.
            Assert.Equal(new[] { "Monthly Funds", "Side job", "Phone", "Gas" }, april.Select(m => m.ItemDesc));
            Assert.Equal(3000m, april[0].Amount);
            Assert.Equal(("B", "Income"), (april[1].Frequency, april[1].Category.Category));
            // Phone's due day 31 falls past the end of April and becomes 30 April, unpaid. Gas,
            // with no due day, gets no date.
            Assert.Equal(("S", (DateTime?)new DateTime(April.Year, 4, 30), false), (april[2].Frequency, april[2].DueDate, april[2].IsPaid.Value));
            Assert.Null(april[3].DueDate);

            CreateMonth(April.AddMonths(1), "Last Monthly Budget Only");
            var may = Items(April.AddMonths(1)).Single();
            // 3100 equals the April amounts taken once each: 3000 + 200 − 60 − 40.
            Assert.Equal(("Apr Remaining", 3100m), (may.ItemDesc, may.Amount));

            CreateMonth(April.AddMonths(2), "Last Monthly Budget + Recurring Budget");
            // Starting from both puts Monthly Funds and May's remainder first, then the flagged
            // items.
            Assert.Equal(new[] { "Monthly Funds", "May Remaining", "Side job", "Phone", "Gas" }, Items(April.AddMonths(2)).Select(m => m.ItemDesc));

            // A second April is refused. A start from last month fails for August because July has
            // no budget, and nothing is stored. Each time the add page stays open, hence the
            // cancels.
            CreateMonth(April, "Recurring Budget Only");
            Assert.Equal("A budget already exists for this month and year.", LastMessage);
            Tap(Current, "cancel");
            CreateMonth(April.AddMonths(4), "Last Monthly Budget Only");
            Assert.StartsWith("You do not have a budget from last month to start from.", LastMessage);
            Assert.Empty(Items(April.AddMonths(4)));
            Tap(Current, "cancel");
            // Only April, May and June were created.
            Assert.Equal(3, Find<ListBox>(list, "budgetListBox").Items.Count);
        }

        [Fact]
        public void AMonthNeedsARecurringBudgetFirst()
        {
            Click(Start(), "BtnMonthlyBudget");
            // Without a recurring budget, no month can be created.
            CreateMonth(April, "Recurring Budget Only");
            Assert.Equal("You must setup your Recurring Budget before your monthly budgets.", LastMessage);
        }

        [Fact]
        public void AMonthShowsItsTotalsAndListsAndDeletesAndEmailsItsItems()
        {
            OpenMonthlyBudgets();
            CreateMonth(April, "Recurring Budget Only");
            var page = OpenMonth(April);
            AddMonthlyItem("Insurance", "120", "Expense", 10, paid: true);
            AddMonthlyItem("Water", "35", "Expense", 5);

            // Expenses are 388.33 = 120 + 35 + 60 + 173.33, counting the weekly 40 as 40 × 52 /
            // 12. The remainder is 3433.32 − 388.33 = 3044.99.
            var totals = App.ViewModel.ActualMonthlyBudget;
            Assert.Equal("April", totals.Keys.First());
            Assert.Equal(("$3,433.32", "$388.33", "$3,044.99"), (totals["Income"], totals["Expenses"], totals["Remainder"]));
            Assert.Equal(new[] { "Monthly Funds", "Side job" }, Find<ListBox>(page, "incomeBudgetItemsListBox").Items.Cast<MonthlyBudget>().Select(m => m.ItemDesc));
            var expenses = Find<ListBox>(page, "expenseBudgetItemsListBox");
            // The expected order puts the unpaid dated items, Water (5th) and Phone (30th), ahead
            // of the paid Insurance and the undated Gas.
            Assert.Equal(new[] { "Water", "Phone", "Insurance", "Gas" }, expenses.Items.Cast<MonthlyBudget>().Select(m => m.ItemDesc));

            Tap(page, "email monthly budget");
            var email = (EmailComposeTask)Device.LastTask;
            Assert.Equal("Monthly Budget For April", email.Subject);
            // Each line pads the description and right-aligns the amount. It then gives the due
            // date as MM/dd followed by Paid, or the frequency for an undated item.
            Assert.Contains("Insurance    120.00 - 04/10 - Paid\n", email.Body);
            Assert.Contains("Gas           40.00 - Weekly\n", email.Body);

            // Deleting Water removes it from the list and from the store.
            TapInRow(page, "deleteTaskButton_Click", expenses.Items.Cast<MonthlyBudget>().First());
            Assert.Equal(new[] { "Phone", "Insurance", "Gas" }, expenses.Items.Cast<MonthlyBudget>().Select(m => m.ItemDesc));
            Assert.DoesNotContain(Items(April), m => m.ItemDesc == "Water");
        }

        [Fact]
        public void AddingAMonthlyItemChecksItsDueDayAndRefreshesTheTile()
        {
            // Picks a 30-day month other than the current one (April, or June when it is April
            // now), so the current month can still be created below.
            var thirtyDays = new DateTime(DateTime.Now.Year, DateTime.Now.Month == 4 ? 6 : 4, 1);
            OpenMonthlyBudgets(flaggedItems: false);
            CreateMonth(thirtyDays, "Recurring Budget Only");
            OpenMonth(thirtyDays);
            AddMonthlyItem("Cable", "80", "Expense", 31);
            // Due day 31 is refused for a 30-day month, and the add page stays open.
            Assert.Equal("You have selected an invalid due day for this month.)", LastMessage);
            Assert.IsType<NewMonthlyBudgetItemPage>(Current);
            Tap(Current, "cancel");
            // Goes back from the month page to the list.
            App.RootFrame.GoBack();

            // The first of this month: on the 17th, Today.AddDays(1 − 17) goes back 16 days.
            CreateMonth(DateTime.Today.AddDays(1 - DateTime.Today.Day), "Recurring Budget Only");
            OpenMonth(DateTime.Today.AddDays(1 - DateTime.Today.Day));
            AddMonthlyItem("Cable", "80", "Expense", DateTime.Today.Day);
            AddMonthlyItem("Gym", "30", "Expense", DateTime.Today.Day, paid: true);

            var cable = Items(DateTime.Today.AddDays(1 - DateTime.Today.Day)).Single(m => m.ItemDesc == "Cable");
            Assert.Equal((DateTime?)DateTime.Today, cable.DueDate);
            Assert.Equal("Due: " + DateTime.Today.ToShortDateString() + "  ", cable.DueDateAsString);
            var tile = (StandardTileData)Device.PrimaryTile;
            // Only the unpaid Cable counts as due today, so the tile shows 1 due. The paid Gym is
            // left out, and nothing is past due.
            Assert.Equal((1, "1 Due\n\n0 Past Due"), (tile.Count, tile.BackContent));
        }

        [Fact]
        public void EditingAMonthlyItemSavesPaidAndDueDayRefreshesTheTileAndDeletes()
        {
            var thisMonth = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            OpenMonthlyBudgets(flaggedItems: false);
            CreateMonth(thisMonth, "Recurring Budget Only");
            var page = OpenMonth(thisMonth);
            AddMonthlyItem("Cable", "80", "Expense", DateTime.Today.Day);
            Assert.Equal(1, ((StandardTileData)Device.PrimaryTile).Count);

            Find<ListBox>(page, "expenseBudgetItemsListBox").SelectedIndex = 0;
            var edit = Current;
            // The edit page opens with the stored due day selected, so the index equals the day.
            Assert.Equal(DateTime.Today.Day, Find<ListPicker>(edit, "dueDayListPicker").SelectedIndex);
            Find<CheckBox>(edit, "isPaidCheckBox").IsChecked = true;
            Find<ListPicker>(edit, "dueDayListPicker").SelectedIndex = 1;
            Tap(edit, "save");

            Assert.Same(page, Current);
            var cable = Items(thisMonth).Single(m => m.ItemDesc == "Cable");
            // Index 1 moves the due date to the 1st, which is thisMonth itself. Marking the item
            // paid drops the tile count to 0.
            Assert.Equal((true, (DateTime?)thisMonth), (cable.IsPaid.Value, cable.DueDate));
            Assert.Equal(0, ((StandardTileData)Device.PrimaryTile).Count);

            Find<ListBox>(page, "expenseBudgetItemsListBox").SelectedIndex = 0;
            Tap(Current, "delete");
            Assert.Equal("Are you sure you want to delete this monthly budget item?", LastMessage);
            Assert.Same(page, Current);
            Assert.Empty(Find<ListBox>(page, "expenseBudgetItemsListBox").Items);
            // With no flagged items, only Monthly Funds remains after the delete.
            Assert.Single(Items(thisMonth));
        }

        [Fact]
        public void DueDatesAreColouredByHowSoonTheyFallDue()
        {
            Start();
            // Builds an unsaved item due the given number of days from today and reads the colour
            // of its brush.
            Func<int?, bool, Color> colour = (days, paid) => new MonthlyBudget { DueDate = days.HasValue ? DateTime.Today.AddDays(days.Value) : (DateTime?)null, IsPaid = paid }.DueDateColor.Color;
            // For unpaid items, past due is red, due today is orange, within 5 days is yellow and
            // 6 days on is green. A paid item is white even when past due.
            Assert.Equal(Colors.Red, colour(-1, false));
            Assert.Equal(Colors.Orange, colour(0, false));
            Assert.Equal(Colors.Yellow, colour(5, false));
            Assert.Equal(Colors.Green, colour(6, false));
            Assert.Equal(Colors.White, colour(-1, true));
            Device.DarkTheme = false;
            // The light theme applies after a restart, and an undated unpaid item then shows
            // black.
            Restart();
            Assert.Equal(Colors.Black, colour(null, false));
        }
    }
}
