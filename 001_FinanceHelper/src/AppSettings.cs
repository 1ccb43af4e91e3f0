using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.IsolatedStorage;
using System.Windows.Media;

namespace FinanceHelper
{
    /// <summary>
    /// All the settings available to the user go here.
    /// </summary>
    public class AppSettings
    {

        /// <summary>
        /// Indicates if this is the paid version or not
        /// </summary>
        public bool IsPaidVersion = true;

        /// <summary>
        /// Expects at least eight hex digits in ARGB order with no leading "#"; for example
        /// "FF336633" gives alpha 255, red 51, green 102, blue 51. Shorter or non-hex input throws.
        /// </summary>
        public static Color getColorFromHexString(string s) 
        {
            Byte a1 = System.Convert.ToByte(s.Substring(0, 2), 16);
            Byte r1 = System.Convert.ToByte(s.Substring(2, 2), 16);
            Byte g1 = System.Convert.ToByte(s.Substring(4, 2), 16);
            Byte b1 = System.Convert.ToByte(s.Substring(6, 2), 16);

            return Color.FromArgb(a1, r1, g1, b1);

        }

        // The key names of our settings
        const string UpdateJustInstalledKeyName = "UpdateJustInstalled";
        /// <summary>
        /// These key strings name values already stored on the device, so renaming one makes the
        /// stored value unreachable and the default returns.
        /// </summary>
        const string JustInstalledFirstRunKeyName = "JustInstalledFirstRun";
        const string DaysTillShowAsDueKeyName = "DaysTillShowAsDue";
        const string EnableLiveTileUpdateKeyName = "EnableLiveTileUpdate";
        const string AdsClickedTodayKeyName = "AdsClickedToday";
        const string ResetAdsClickedDateKeyName = "ResetAdsClickedDate";
        const string ClickCountKeyName = "ClickCount";
        const string CurrentColorKeyName = "CurrentColor";

        // The default value of our settings
        const bool DefaultUpdateJustInstalled = false;
        const bool DefaultJustInstalledFirstRun = true;
        const int DefaultDaysTillShowAsDue = 5;
        const bool DefaultEnableLiveTileUpdate = true;
        /// <summary>
        /// The same list instance is returned as the default until a list is stored under the key,
        /// so changes made to it are not persisted by themselves.
        /// </summary>
        List<string> DefaultAdsClickedToday = new List<string>();
        DateTime DefaultResetAdsClickedDate = new DateTime(2012, 1, 1);
        const int DefaultClickCount = 0;
        /// <summary>
        /// This matches the page's gradient colour #FF336633 (255, 51, 102, 51).
        /// </summary>
        ColorItem DefaultCurrentColor = new ColorItem() { Text = "Default", Color = Color.FromArgb(255, 51, 102, 51) };

        /// <summary>
        /// Property to hold isolated storage settings
        /// </summary>
        private IsolatedStorageSettings isolatedStore;

        /// <summary>
        /// If the settings store cannot be opened the field stays null, and any later read or write
        /// throws a NullReferenceException.
        /// </summary>
        public AppSettings()
        {
            try
            {
                // Get the settings for this application.
                isolatedStore = IsolatedStorageSettings.ApplicationSettings;

            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Update a setting value for our application. If the setting does not
        /// exist, then add the setting.
        /// </summary>
        /// <param name="Key"></param>
        /// <param name="value"></param>
        /// <returns>True if added, false if updated</returns>
        public bool AddOrUpdateValue(string Key, Object value)
        {
            // Returns true both when a key is added and when a value changes, so the result does
            // not separate the two cases.
            bool valueChanged = false;

            // if new value is different, set the new value
            if (isolatedStore.Contains(Key))
            {
                // This compares references, so a boxed int or bool equal to the stored value still
                // counts as different and is written again.
                if (isolatedStore[Key] != value)
                {
                    isolatedStore[Key] = value;
                    valueChanged = true;
                }
            }
            // otherwise create the new value
            else
            {
                // Add throws if the key already exists; the Contains check above keeps it from
                // being called twice.
                isolatedStore.Add(Key, value);
                valueChanged = true;
            }
            return valueChanged;
        }

        /// <summary>
        /// Get the current value of the setting, or if it is not found, set the 
        /// setting to the default setting.
        /// </summary>
        /// <typeparam name="valueType"></typeparam>
        /// <param name="Key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public valueType GetValueOrDefault<valueType>(string Key, valueType defaultValue)
        {
            // A missing key returns the default but does not store it.
            valueType value;

            // If the key exists, retrieve the value.
            if (isolatedStore.Contains(Key))
            {
                // The stored value must be of exactly valueType or the cast throws.
                value = (valueType)isolatedStore[Key];
            }
            // Otherwise, use the default value.
            else
            {
                value = defaultValue;
            }

            return value;
        }

        /// <summary>
        /// Save the settings.
        /// </summary>
        public void Save()
        {
            // Every property setter calls this, so each assignment writes the whole settings store
            // to the device.
            isolatedStore.Save();
        }

        /// <summary>
        /// Property to indicate if just installed
        /// </summary>
        public bool JustInstalledFirstRun
        {
            get
            {
                return GetValueOrDefault<bool>(JustInstalledFirstRunKeyName, DefaultJustInstalledFirstRun);
            }
            set
            {
                AddOrUpdateValue(JustInstalledFirstRunKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// Property to indicate if just installed
        /// </summary>
        public bool UpdateJustInstalled
        {
            get
            {
                return GetValueOrDefault<bool>(UpdateJustInstalledKeyName, DefaultUpdateJustInstalled);
            }
            set
            {
                AddOrUpdateValue(UpdateJustInstalledKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// Property to determine how many days prior to an item's due date to display it as due
        /// </summary>
        public int DaysTillShowAsDue
        {
            get
            {
                return GetValueOrDefault<int>(DaysTillShowAsDueKeyName, DefaultDaysTillShowAsDue);
            }
            set
            {
                AddOrUpdateValue(DaysTillShowAsDueKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// Property to indicate if Live Tile Updates are enabled
        /// </summary>
        public bool EnableLiveTileUpdate
        {
            get
            {
                return GetValueOrDefault<bool>(EnableLiveTileUpdateKeyName, DefaultEnableLiveTileUpdate);
            }
            set
            {
                AddOrUpdateValue(EnableLiveTileUpdateKeyName, value);
                Save();
            }
        }

       /// <summary>
       /// Property to keep track of the ads that are clicked on each day
       /// </summary>
        public List<string> AdsClickedToday
        {
            get
            {
                // Callers get the stored list itself; editing it changes memory only until some
                // setter calls Save.
                return GetValueOrDefault<List<string>>(AdsClickedTodayKeyName, DefaultAdsClickedToday);
            }
            set
            {
                AddOrUpdateValue(AdsClickedTodayKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// Property to hold the most recent date that the ads were clicked
        /// </summary>
        public DateTime ResetAdsClickedDate
        {
            get
            {
                return GetValueOrDefault<DateTime>(ResetAdsClickedDateKeyName, DefaultResetAdsClickedDate);
            }
            set
            {
                AddOrUpdateValue(ResetAdsClickedDateKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// Property to track overall number of ads displayed and thus ads clicked
        /// </summary>
        public int ClickCount
        {
            get
            {
                return GetValueOrDefault<int>(ClickCountKeyName, DefaultClickCount);
            }
            set
            {
                AddOrUpdateValue(ClickCountKeyName, value);
                Save();
            }
        }

        /// <summary>
        /// current background color
        /// </summary>
        public ColorItem CurrentColor
        {
            get
            {
                return GetValueOrDefault<ColorItem>(CurrentColorKeyName, DefaultCurrentColor);
            }
            set
            {
                AddOrUpdateValue(CurrentColorKeyName, value);
                Save();
            }
        }

    }
}
