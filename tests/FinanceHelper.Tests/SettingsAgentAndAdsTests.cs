/*
 * Checks the settings page, the live tile, the background agent and the ad-tap reward against
 * items due around today. AddDueItems saves five bills through the view model and refreshes the
 * tile. The tests then read the tile through Device.PrimaryTile and the agent's registration
 * through ScheduledActionService. They also read the shared file through MutexedIsoStorageFile,
 * and the stored settings through a new AppSettings each time. The agent is run directly with
 * Device.RunScheduledAgent, and its once-per-day rule depends on the last-run date kept in that
 * shared file.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using FinanceHelper.DataModel;
using FinHelpScheduledTaskAgent;
using Microsoft.Advertising.Mobile.UI;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Phone.Controls;
using PhoneStandIn;
using SharedDataLink;
using Xunit;

namespace FinanceHelper.Tests
{
    public class SettingsAgentAndAdsTests : PhoneTest
    {
        /// <summary>Unpaid items due yesterday, today, in 5 and in 6 days, and a paid one due today, saved as the item pages save them.</summary>
        private void AddDueItems()
        {
            // Adding 1 − Day steps back to the first of the month; on the 17th that is
            // AddDays(−16).
            var month = DateTime.Today.AddDays(1 - DateTime.Today.Day);
            // Both loads come before any item is added, so each add has the current month's
            // collections to join.
            App.ViewModel.LoadMonthlyBudgetsFromDatabase();
            App.ViewModel.LoadMonthlyBudgetItemsFromDatabase(month);
            // Each pair is days from today and the paid flag. All five are "S" expense bills of 10
            // for the current month.
            foreach (var (days, paid) in new[] { (-1, false), (0, false), (5, false), (6, false), (0, true) })
                App.ViewModel.AddMonthlyBudgetItem(new MonthlyBudget { ItemDesc = "Bill", BudgetDate = month, Amount = 10, Frequency = "S", Category = App.ViewModel.ExpenseCategory, DueDate = DateTime.Today.AddDays(days), IsPaid = paid });
            // Recomputes the tile now, so the tests see the app's own count before any agent run.
            App.ViewModel.UpdateLiveTile();
        }

        [Fact]
        public void SettingsTurnTheLiveTileAndAgentOffAndOnAndKeepTheDays()
        {
            var main = Start();
            AddDueItems();
            Tap(main, "settings");
            var settings = (SettingsPage)Current;
            // On the first open, the live tile is enabled and the due window is 5 days.
            Assert.Equal((true, "5"), (Find<ToggleSwitch>(settings, "liveTileToggle").IsChecked, Find<TextBox>(settings, "daysTillShowAsDueTextBox").Text));

            Find<ToggleSwitch>(settings, "liveTileToggle").IsChecked = false;
            Tap(settings, "save");
            Assert.Same(main, Current);
            Assert.Null(ScheduledActionService.Find("PeriodicAgent"));
            // Turning the tile off unregisters "PeriodicAgent" and blanks the primary tile's count
            // and back text.
            Assert.Equal((0, ""), (((StandardTileData)Device.PrimaryTile).Count, Device.PrimaryTile.BackContent));

            Tap(main, "settings");
            settings = (SettingsPage)Current;
            Find<ToggleSwitch>(settings, "liveTileToggle").IsChecked = true;
            // A non-numeric day count is rejected with the message below, and the page stays open.
            Type(settings, "daysTillShowAsDueTextBox", "five");
            Tap(settings, "save");
            Assert.Equal("Show items due within... days must be a number.", LastMessage);
            Type(settings, "daysTillShowAsDueTextBox", "6");
            Tap(settings, "save");

            Assert.NotNull(ScheduledActionService.Find("PeriodicAgent"));
            // With 6 days, the items due today and in 5 and 6 days are due and yesterday's is past
            // due, so the count is 3 + 1 = 4; the paid item is left out.
            Assert.Equal((4, "3 Due\n\n1 Past Due"), (((StandardTileData)Device.PrimaryTile).Count, Device.PrimaryTile.BackContent));
            Assert.Equal(6, new AppSettings().DaysTillShowAsDue);
        }

        [Fact]
        public void TheColourPickerStoresTheChosenColour()
        {
            Tap(Start(), "settings");
            var settings = (SettingsPage)Current;
            // The default colour is ARGB 255, 51, 102, 51, the same one the main page's gradient
            // starts with.
            Assert.Equal(Color.FromArgb(255, 51, 102, 51), ((SolidColorBrush)Find<Button>(settings, "buttonColor").Background).Color);

            Click(settings, "buttonColor");
            // Dismissing the picker without a choice leaves the gradient colour unchanged.
            PickerBoxDialog.Open.Dismiss();
            Assert.Equal(Color.FromArgb(255, 51, 102, 51), Find<GradientStop>(settings, "mainColor").Color);

            Click(settings, "buttonColor");
            Assert.Equal("Screen Colors", PickerBoxDialog.Open.Title);
            // Entry 2 is red, as the asserted colour, name and button brush show.
            PickerBoxDialog.Open.Pick(2);

            Assert.StartsWith("This screen has been updated", LastMessage);
            Assert.Equal(Colors.Red, Find<GradientStop>(settings, "mainColor").Color);
            Assert.Equal(("red", Colors.Red), ((string)Find<Button>(settings, "buttonColor").Content, ((SolidColorBrush)Find<Button>(settings, "buttonColor").Background).Color));
            App.RootFrame.GoBack();
            // Restart rebuilds the main page, so red here proves the choice was saved and not just
            // applied to the open page.
            Assert.Equal(Colors.Red, Find<GradientStop>(Restart(), "mainColor").Color);
        }

        [Fact]
        public void TrialSettingsOfferRemovingAdsForFree()
        {
            Tap(Start(), "settings");
            var settings = (SettingsPage)Current;
            // In trial mode the ad count line is shown and starts at zero.
            Assert.Equal(("Ads Viewed:  0", Visibility.Visible), (Find<TextBlock>(settings, "clickCount1").Text, Find<TextBlock>(settings, "clickCount1").Visibility));
            Tap(settings, "remove ads for free");
            Assert.StartsWith("We will credit you 1 point for each ad you open", LastMessage);
        }

        [Fact]
        public void TheAgentCountsDueAndPastDueDatesIntoTheTileOncePerDay()
        {
            Start();
            AddDueItems();
            // Blanks the tile first, so every value read afterwards was written by the agent.
            ShellTile.ActiveTiles.First().Update(new StandardTileData());

            Assert.True(Device.RunScheduledAgent(typeof(ScheduledAgent)));

            var tile = (StandardTileData)Device.PrimaryTile;
            // With the default 5-day window, today and day 5 are due, day 6 falls outside and
            // yesterday is past due: 2 + 1 = 3.
            Assert.Equal((3, "2 Due\n\n1 Past Due", "/Images/LiveTileBack.png"), (tile.Count, tile.BackContent, tile.BackBackgroundImage.OriginalString));
            Assert.Equal(DateTime.Today, ((ScheduledTask)ScheduledActionService.Find("PeriodicAgent")).LastScheduledTime.Date);

            // A second run on the same day leaves the tile alone, so the planted 99 survives.
            ShellTile.ActiveTiles.First().Update(new StandardTileData { Count = 99 });
            Device.RunScheduledAgent(typeof(ScheduledAgent));
            Assert.Equal(99, ((StandardTileData)Device.PrimaryTile).Count);

            var lastRun = MutexedIsoStorageFile.Read();
            // Moving the recorded last run to yesterday is what lets the next run recompute the
            // tile.
            lastRun.AgentLastRanOn = DateTime.Today.AddDays(-1);
            MutexedIsoStorageFile.Write(lastRun);
            Device.RunScheduledAgent(typeof(ScheduledAgent));
            Assert.Equal(3, ((StandardTileData)Device.PrimaryTile).Count);
        }

        [Fact]
        public void TheAppAndItsAgentCountTheSameDueItems()
        {
            Start();
            AddDueItems();
            var fromApp = (StandardTileData)Device.PrimaryTile;
            // The shared file holds all four unpaid items whatever the window; the agent applies
            // the window itself.
            Assert.Equal(4, MutexedIsoStorageFile.Read().NonPaidItemsDue.Count);

            Device.RunScheduledAgent(typeof(ScheduledAgent));

            var fromAgent = (StandardTileData)Device.PrimaryTile;
            // The agent writes a new tile object, but its count and back text match the app's.
            Assert.NotSame(fromApp, fromAgent);
            Assert.Equal((fromApp.Count, fromApp.BackContent), (fromAgent.Count, fromAgent.BackContent));
        }

        [Fact]
        public void AnAdTapCountsOncePerUnitPerDayAndAQuickReturnUndoesIt()
        {
            var main = Start();
            var ad = Find<AdControl>(main, "adControl1");
            ad.RaiseTap();
            // A second tap on the same ad on the same day does not add to the count.
            ad.RaiseTap();
            Assert.Equal(1, new AppSettings().ClickCount);

            Click(main, "BtnBudget");
            // Leaving and returning right away takes the tap back, empties today's list and shows
            // the wait message.
            App.RootFrame.GoBack();
            Assert.Equal(0, new AppSettings().ClickCount);
            Assert.Empty(new AppSettings().AdsClickedToday);
            Assert.StartsWith("Please allow the ad time to load", LastMessage);

            ad.RaiseTap();
            // Backdating the open time by six seconds makes the same round trip keep the tap.
            App.ViewModel.TimeAdOpened = DateTime.Now.AddSeconds(-6);
            Click(main, "BtnBudget");
            App.RootFrame.GoBack();
            Assert.Equal(1, new AppSettings().ClickCount);
            Assert.Equal(DateTime.Today, new AppSettings().ResetAdsClickedDate);
        }

        [Fact]
        public void TwoHundredCountedTapsRemoveTheAdsAtTheNextStartOtherwiseTheStoreDecides()
        {
            Start();
            new AppSettings().ClickCount = 199;
            // 199 counted taps still leave the ad showing at restart.
            Assert.Equal(Visibility.Visible, Find<AdControl>(Restart(), "adControl1").Visibility);

            Device.StoreAnswersTrial = false;
            // When the store reports a full licence, the ad is hidden whatever the count.
            Assert.Equal(Visibility.Collapsed, Find<AdControl>(Restart(), "adControl1").Visibility);

            Device.StoreAnswersTrial = true;
            // At 200 taps the app stops treating itself as a trial, even though the store still
            // reports a trial; the ad and the "remove ads" item are both gone.
            new AppSettings().ClickCount = 200;
            var main = Restart();
            Assert.False(App.IsTrial);
            Assert.Equal(Visibility.Collapsed, Find<AdControl>(main, "adControl1").Visibility);
            Assert.DoesNotContain(main.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>(), m => m.Text == "remove ads");
        }
    }
}
