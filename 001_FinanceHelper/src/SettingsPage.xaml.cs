/*
 * Settings screen for the live-tile toggle, the "days till shown as due" value and the screen
 * colour, plus ad-view credit display in trial mode. The constructor loads the saved values and
 * builds the colour picker dialog. When the picker closes, the chosen ColorItem is written
 * straight to AppSettings and shown on this page. The OK button saves the toggle and the day
 * count, and then starts or stops the named periodic background task. It refreshes the live tile
 * and navigates back. StartPeriodicAgent removes and re-adds the task and turns the "action is
 * disabled" scheduler error into a message for the user.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Media;
using Phone.Controls;
using System.Collections.Generic;
using Microsoft.Phone.Scheduler;

namespace FinanceHelper
{
    public partial class SettingsPage : PhoneApplicationPage
    {
        /// <summary>
        /// Separate AppSettings instance; the colour from the picker is stored on it as soon as the
        /// picker closes, not when OK is pressed.
        /// </summary>
        private AppSettings settings = new AppSettings();
        /// <summary>
        /// StartPeriodicAgent and StopPeriodicAgent both look up and remove the scheduled task by
        /// this name.
        /// </summary>
        private string periodicTaskName = "PeriodicAgent";
        /// <summary>
        /// Holds the last task found or created; each start or stop call looks it up again, so its
        /// value does not carry over between calls.
        /// </summary>
        private PeriodicTask periodicTask;

        public SettingsPage()
        {
            InitializeComponent();
            
            mainColor.Color = settings.CurrentColor.Color;

            LoadCurrentSettings();
            InitCustomColorPickerDialog();


            // The "remove ads for free" menu item is added only when the app is a trial and
            // IsPaidVersion is set. The same pair of conditions controls the click-count labels in
            // LoadCurrentSettings.
            if (((App)Application.Current).IsTrial && settings.IsPaidVersion)
            {
                ApplicationBarMenuItem menuItem = new ApplicationBarMenuItem();
                menuItem.Text = "remove ads for free";
                menuItem.Click += removeAds_Click;
                ApplicationBar.MenuItems.Add(menuItem);
            }
        }

        private void LoadCurrentSettings()
        {
            liveTileToggle.IsChecked = settings.EnableLiveTileUpdate;
            daysTillShowAsDueTextBox.Text = settings.DaysTillShowAsDue.ToString();

            if (settings.IsPaidVersion && ((App)Application.Current).IsTrial)
            {
                clickCount1.Visibility = Visibility.Visible;
                clickCount2.Visibility = Visibility.Visible;
                clickCount3.Visibility = Visibility.Visible;
                // Only the first label gets the count; clickCount2 and clickCount3 are made
                // visible with whatever text they already have.
                clickCount1.Text = "Ads Viewed:  " + settings.ClickCount;
            }
        }

        #region Screen Color Selection Methods

        /// <summary>
        /// Builds the colour picker once per page instance; customDialog_Closed stores the item
        /// that is selected when it closes, and keeps the colour when none is.
        /// </summary>
        private  void InitCustomColorPickerDialog()
        {
            // customDialog is created here, so buttonColor_Click depends on the constructor having
            // called this method.
            customDialog = new PickerBoxDialog();
            customDialog.Title = "Screen Colors";
            customDialog.Style = Resources["Custom"] as Style;
            customDialog.Closed += new EventHandler(customDialog_Closed);
            customDialog.ItemSource = new List<ColorItem>()
            {
                new ColorItem(){Text = "default", Color = ConvertHexToColor("#FF336633") },
                new ColorItem(){Text = "orange", Color = Colors.Orange },
                new ColorItem(){Text = "red", Color = Colors.Red },
                new ColorItem(){Text = "blue", Color = Colors.Blue },
                new ColorItem(){Text = "magenta", Color = Colors.Magenta },
                new ColorItem(){Text = "purple", Color = Colors.Purple },
                new ColorItem(){Text = "green", Color = Colors.Green },
                new ColorItem(){Text = "cyan", Color = Colors.Cyan },
                new ColorItem(){Text = "brown", Color = Colors.Brown },
                new ColorItem(){Text = "yellow", Color = Colors.Yellow },
                new ColorItem(){Text = "Gray", Color = Colors.Gray },
            };
            // With no index selected, a close without a choice leaves SelectedItem null, and
            // customDialog_Closed then keeps the current colour.
            customDialog.SelectedIndex = -1;
            DataContext = settings.CurrentColor;
        }

        /// <summary>
        /// Accepts six or eight hex digits, with or without a leading '#'. For "#80112233" the hash
        /// is removed; the eight digits give alpha 0x80, red 0x11, green 0x22 and blue 0x33. A
        /// six-digit value keeps alpha at 0xFF.
        /// </summary>
        public Color ConvertHexToColor(string value)
        {
            // '## remove hash from string, if present
            string cleanValue = value;
            cleanValue = cleanValue.Replace("#", "");

            // '## create defaults for alpha, red, green and blue
            byte alpha = System.Convert.ToByte("ff", 16);
            byte red = 0;
            byte green = 0;
            byte blue = 0;
            // startIndex moves forward two characters for each channel read, first skipping the
            // alpha pair when there is one.
            byte startIndex = 0;

            // '## check to see if first two characters are for alpha
            if (cleanValue.Length == 8)
            {
                alpha = System.Convert.ToByte(cleanValue.Substring(startIndex, 2), 16);
                startIndex = (byte)(startIndex + 2);
            }

            // '## fill red, green and blue with correct, relative values
            red = System.Convert.ToByte(cleanValue.Substring(startIndex, 2), 16);
            startIndex = (byte)(startIndex + 2);
            green = System.Convert.ToByte(cleanValue.Substring(startIndex, 2), 16);
            startIndex = (byte)(startIndex + 2);
            blue = System.Convert.ToByte(cleanValue.Substring(startIndex, 2), 16);

            // '## build a color for the caller with alpha, red, green and blue
            Color convertedColor = Color.FromArgb(alpha, red, green, blue);
            return convertedColor;
        }

        /// <summary>
        /// Unlike ConvertHexToColor, this expects exactly eight hex digits in AARRGGBB order with
        /// no '#'.
        /// </summary>
        public Color getColorFromHexString(string s)
        {
            byte A = System.Convert.ToByte(s.Substring(0, 2), 16);
            byte R = System.Convert.ToByte(s.Substring(2, 2), 16);
            byte G = System.Convert.ToByte(s.Substring(4, 2), 16);
            byte B = System.Convert.ToByte(s.Substring(6, 2), 16);

            return Color.FromArgb(A, R, G, B);
        }

        private void customDialog_Closed(object sender, EventArgs e)
        {
            if (customDialog.SelectedItem == null)
                return;
            // The colour is stored in settings at once. Pressing cancel afterwards does not undo
            // it.
            settings.CurrentColor = (ColorItem)customDialog.SelectedItem;
            DataContext = settings.CurrentColor;
            // Only this page's brush is updated here; other pages read the colour in their
            // constructors, as the message says.
            mainColor.Color = settings.CurrentColor.Color;

            MessageBox.Show("This screen has been updated so you can see an example of your color choice.  However, you will need to close and reopen the app for the screen color changes to take affect on the other screens.");
        }

        private void buttonColor_Click(object sender, RoutedEventArgs e)
        {
            customDialog.Show();
        }
        #endregion

        #region Appbar Save Methods and Background Agent Handling

        private void appBarOkButton_Click(object sender, EventArgs e)
        {
            int daysTillShowAsDue;
            // An invalid number stops the save, so neither setting is written and no agent call is
            // made.
            if (!ValidateDaysTillShowAsDueField(out daysTillShowAsDue))
            {
                return;
            }

            settings.EnableLiveTileUpdate = liveTileToggle.IsChecked.Value;
            settings.DaysTillShowAsDue = daysTillShowAsDue;

            // The agent is restarted on every save while the toggle is on, not only when the
            // toggle changes.
            if (settings.EnableLiveTileUpdate)
            {
                StartPeriodicAgent();
            }
            else
            {
                StopPeriodicAgent();
            }

            // The tile is refreshed right away with the new due-day setting, without waiting for
            // the agent to run.
            App.ViewModel.UpdateLiveTile();

            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }

        private void StartPeriodicAgent()
        {
            periodicTask = ScheduledActionService.Find(periodicTaskName) as PeriodicTask;

            // If the task already exists and background agents are enabled for the
            // application, you must remove the task and then add it again to update 
            // the schedule.
            if (periodicTask != null)
            {
                // An existing task is removed so that the Add below registers a fresh schedule
                // instead of failing on the duplicate name.
                RemoveAgent(periodicTaskName);
            }

            periodicTask = new PeriodicTask(periodicTaskName);

            // The description is required for periodic agents. This is the string that the user
            // will see in the background services Settings page on the device.
            periodicTask.Description = "This background task allows Finance Helper to " +
                "update your App Tile with current due and past due item counts.";

            // Place the call to Add in a try block in case the user has disabled agents.
            try
            {
                // Add throws InvalidOperationException when the user has turned off background
                // agents for this app.
                ScheduledActionService.Add(periodicTask);
            }
            catch (InvalidOperationException exception)
            {
                // The message text is the only way this catch tells a disabled agent apart from
                // other invalid-operation failures; any other message is ignored silently.
                if (exception.Message.Contains("BNS Error: The action is disabled"))
                {
                    MessageBox.Show("Background tasks for this application have been disabled." +
                        "\n\nThe app tile will not be able to update with the correct count of items due." +
                        "\n\nTo enable the app tile to be updated go to your phone settings and then applications.  Choose background tasks and enable the background task for Finance Helper." +
                        "\n\nTo leave them turned off and stop this message from displaying on app start disable 'Live Tile Update' in Finance Helper's settings.");

                }
            }
            catch (SchedulerServiceException)
            {
                // No user action required.
            }

        }

        private void StopPeriodicAgent()
        {
            // If no task with this name exists, nothing is removed and no error is raised.
            periodicTask = ScheduledActionService.Find(periodicTaskName) as PeriodicTask;

            if (periodicTask != null)
            {
                RemoveAgent(periodicTaskName);
            }
        }

        private void RemoveAgent(string name)
        {
            try
            {
                // Any exception from Remove is swallowed, so callers go on as if the task was
                // removed.
                ScheduledActionService.Remove(name);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// int.TryParse accepts any whole number, including zero and negative values; only
        /// non-numeric or empty text shows the message and returns false.
        /// </summary>
        private bool ValidateDaysTillShowAsDueField(out int days)
        {
            string daysNullOrWhiteSpace = daysTillShowAsDueTextBox.Text;
            bool isNumber = int.TryParse(daysNullOrWhiteSpace, out days);

            if (isNumber)
            {
                return true;
            }

            MessageBox.Show("Show items due within... days must be a number.");
            return false;
        }


        #endregion
        #region Remove ad logic
        /// <summary>
        /// Holds the colour picker built in InitCustomColorPickerDialog; buttonColor_Click and
        /// customDialog_Closed both use it.
        /// </summary>
        private PickerBoxDialog customDialog;

        private void removeAds_Click(object sender, EventArgs e)
        {
            // Only shows the rules for earning ad-view credit; the counting itself happens in
            // App.ViewModel.AccountForAdClick.
            MessageBox.Show("We will credit you 1 point for each ad you open from the main menu or any of the ads in the Monthly Budgets section of the app.  Earn up to 7 points per day by opening different ads from different pages.  As soon as you reach 200 ad views simply close the app and reopen it and ALL of the ads in the app will be gone forever!  Opening the same ad on the same page will only give you 1 point per day.  You must allow the sponsor’s page to load so you can view it in order to receive credit for the ad view.\n\n*Please Note.  The ads viewed count is stored locally on your phone.  If your phone data becomes corrupt or you delete and re-install this app your ads viewed count will reset and the ads will return.");
        }
        #endregion
    }
}
