/*
 * Covers what happens on starting the app: seeding a new database, upgrading an old one, keeping
 * settings, the main menu extras and disabled background agents. Start launches the app on the
 * harness's Connection, and Restart launches it again over the same storage. Device.Messages shows
 * which one-time messages each launch raised. VersionOneContext, BudgetV1 and MonthlyBudgetV1
 * recreate the first schema, so the upgrade path runs against real old tables.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using FinanceHelper.DataModel;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Data.Linq;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using PhoneStandIn;
using Xunit;

namespace FinanceHelper.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void FirstStartSeedsTheDatabaseRegistersTheAgentAndGreetsOnce()
        {
            var main = Start();

            using (var db = new BudgetDataContext(Connection))
            {
                // A new database gets exactly Income then Expense in both category tables.
                Assert.Equal(new[] { "Income", "Expense" }, db.BudgetItemCategories.Select(c => c.Category).ToArray());
                Assert.Equal(new[] { "Income", "Expense" }, db.MonthlyBudgetItemCategories.Select(c => c.Category).ToArray());
                // After seeding, the schema version is 5, the same value the upgrade test expects.
                Assert.Equal(5, db.CreateDatabaseSchemaUpdater().DatabaseSchemaVersion);
            }
            Assert.Equal(Color.FromArgb(255, 51, 102, 51), Find<GradientStop>(main, "mainColor").Color);
            Assert.NotNull(ScheduledActionService.Find("PeriodicAgent"));
            // With no items, the tile's back text still lists both counts, as zeros.
            Assert.Equal("0 Due\n\n0 Past Due", Device.PrimaryTile.BackContent);
            Assert.True(App.IsTrial);
            Assert.Equal(Visibility.Visible, Find<AdControl>(main, "adControl1").Visibility);
            Assert.Contains(main.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>(), m => m.Text == "remove ads");
            // The first start raises exactly one message, the pin reminder, and the Restart below
            // raises none.
            Assert.StartsWith("Don't forget to pin the live tile", Assert.Single(Device.Messages));

            Restart();
            Assert.Empty(Device.Messages);
        }

        [Fact]
        public void AVersionOneDatabaseGetsTheNewColumnsAndTheUpdateMessageOnce()
        {
            // Builds the old tables through VersionOneContext so that Start finds a first-version
            // database.
            using (var db = new VersionOneContext(Connection))
            {
                db.CreateDatabase();
                var expense = new BudgetItemCategory { Category = "Expense" };
                db.MonthlyBudgetItemCategories.InsertOnSubmit(new MonthlyBudgetItemCategory { Category = "Income" });
                db.BudgetItemCategories.InsertOnSubmit(new BudgetItemCategory { Category = "Income" });
                db.BudgetItemCategories.InsertOnSubmit(expense);
                // This first SubmitChanges fills in expense.Id, which the recurring item below
                // uses as its category key.
                db.SubmitChanges();
                db.MonthlyBudgetItems.InsertOnSubmit(new MonthlyBudgetV1 { ItemDesc = "Rent", Amount = 900, BudgetDate = new DateTime(2012, 5, 1), Frequency = "S", _categoryId = 1 });
                db.BudgetItems.InsertOnSubmit(new BudgetV1 { ItemDesc = "Rent", Amount = 900, Frequency = "M", _categoryId = expense.Id });
                db.SubmitChanges();
                var updater = db.CreateDatabaseSchemaUpdater();
                // Marking the schema as version 1 makes Start run its upgrade.
                updater.DatabaseSchemaVersion = 1;
                updater.Execute();
            }

            Start();

            // The upgrade message appears once on this start, and the Restart below adds none.
            Assert.StartsWith("***Update Added***", Assert.Single(Device.Messages));
            var rent = Assert.Single(App.ViewModel.ExpenseItems);
            // The recurring row survives the upgrade with its new DueDay left null.
            Assert.Null(rent.DueDay);
            using (var db = new BudgetDataContext(Connection))
            {
                Assert.Equal(5, db.CreateDatabaseSchemaUpdater().DatabaseSchemaVersion);
                var item = db.MonthlyBudgetItems.Single();
                Assert.Null(item.DueDate);
                // The monthly row's new DueDate stays null, while IsPaid has a value of false
                // rather than null.
                Assert.False(item.IsPaid.Value);
            }
            Restart();
            Assert.Empty(Device.Messages);
        }

        [Fact]
        public void SettingsComeBackWithTheirTypesAfterARestart()
        {
            Start();
            var settings = new AppSettings();
            // One value of each stored kind is written: a ColorItem, a string list, a date, an int
            // and a bool; each must come back with its type after Restart.
            settings.CurrentColor = new ColorItem { Text = "red", Color = Colors.Red };
            settings.AdsClickedToday = new List<string> { "unit" };
            settings.ResetAdsClickedDate = new DateTime(2026, 3, 4);
            settings.DaysTillShowAsDue = 9;
            settings.EnableLiveTileUpdate = false;

            Restart();

            settings = new AppSettings();
            Assert.Equal(Colors.Red, settings.CurrentColor.Color);
            Assert.Equal(new[] { "unit" }, settings.AdsClickedToday);
            Assert.Equal(new DateTime(2026, 3, 4), settings.ResetAdsClickedDate);
            Assert.Equal(9, settings.DaysTillShowAsDue);
            Assert.False(settings.EnableLiveTileUpdate);
        }

        [Fact]
        public void TheMainMenuExtrasShowTheirMessagesAndOpenTheirTasks()
        {
            var main = Start();

            Tap(main, "help");
            Assert.StartsWith("Each of the main screens", LastMessage);
            Tap(main, "what's in this update");
            Assert.StartsWith("Current Version 1.9", LastMessage);
            Tap(main, "rate this app");
            Assert.IsType<MarketplaceReviewTask>(Device.LastTask);
            Tap(main, "email support");
            Assert.Equal("Help", ((EmailComposeTask)Device.LastTask).Subject);
            Tap(main, "email feedback");
            Assert.Equal("Feedback", ((EmailComposeTask)Device.LastTask).Subject);
            Assert.Equal("support@budgetapp.example", ((EmailComposeTask)Device.LastTask).To);
            Tap(main, "remove ads");
            Assert.IsType<MarketplaceDetailTask>(Device.LastTask);
        }

        [Fact]
        public void BackgroundAgentsTurnedOffGiveTheirMessageAtStart()
        {
            // Set before Start, so the launch sees agents disabled: it shows the message and
            // registers no agent.
            Device.BackgroundAgentsDisabled = true;
            Start();
            Assert.Contains(Device.Messages, m => m.StartsWith("Background tasks for this application have been disabled."));
            Assert.Null(ScheduledActionService.Find("PeriodicAgent"));
        }

        /// <summary>The data model as version 1 of the app created it: no DueDate, IsPaid or DueDay.</summary>
        private class VersionOneContext : DataContext
        {
            public VersionOneContext(string connection) : base(connection) { }
            /// <summary>
            /// Loans is also mapped, so CreateDatabase builds that table with the rest of the old
            /// schema.
            /// </summary>
            public Table<BudgetV1> BudgetItems;
            public Table<BudgetItemCategory> BudgetItemCategories;
            public Table<MonthlyBudgetV1> MonthlyBudgetItems;
            public Table<MonthlyBudgetItemCategory> MonthlyBudgetItemCategories;
            public Table<Loan> Loans;
        }

        /// <summary>
        /// The table names are the ones the current model uses, so the upgrade alters these same
        /// tables.
        /// </summary>
        [Table(Name = "Budget")]
        private class BudgetV1
        {
            [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int Id { get; set; }
            [Column] public string ItemDesc { get; set; }
            [Column] public decimal Amount { get; set; }
            [Column] public string Frequency { get; set; }
            [Column] public bool CopyToMonthlyBudget { get; set; }
            /// <summary>
            /// The category key is a bare column with no association, so the rows are linked only
            /// by setting this id.
            /// </summary>
            [Column] internal int _categoryId;
        }

        [Table(Name = "MonthlyBudget")]
        private class MonthlyBudgetV1
        {
            [Column(IsPrimaryKey = true, IsDbGenerated = true)] public int Id { get; set; }
            [Column] public DateTime BudgetDate { get; set; }
            [Column] public string ItemDesc { get; set; }
            [Column] public string Frequency { get; set; }
            [Column] public decimal Amount { get; set; }
            [Column] internal int _categoryId;
        }
    }
}
