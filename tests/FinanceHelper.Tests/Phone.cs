/*
 * Base class for the app's tests. Its constructor fixes the culture and resets the shared device.
 * Its helpers start the app, find named elements on the current page and act on them through
 * app-bar taps, button clicks, typing, picking and taps in list rows. Pages are reached only
 * through App.RootFrame, so Start must run before any helper that reads Current. Parallel test
 * runs are turned off for the assembly because the device and the default culture are static and
 * shared. AddRecurring and CreateMonth fill in add pages used by several test classes.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using FinanceHelper;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using PhoneStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FinanceHelper.Tests
{
    /// <summary>Each case starts on a fresh device with an empty store, in en-US, and acts as the phone and its user.</summary>
    public abstract class PhoneTest
    {
        /// <summary>
        /// Tests open their own BudgetDataContext on this store to check what the app saved.
        /// </summary>
        protected const string Connection = "Data Source=isostore:/FinanceHelper.sdf";
        protected App App;

        protected PhoneTest()
        {
            // Sets both the default and the current culture, so currency and dates read as
            // $10,000.00 and 1/15/2026 on any thread.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
            Device.Reset();
        }

        /// <summary>As the phone starts the app: constructs App, raises Launching and opens the start page.</summary>
        protected MainPage Start()
        {
            App = new App();
            PhoneApplicationService.Current.RaiseLaunching();
            App.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            return (MainPage)App.RootFrame.Content;
        }

        protected MainPage Restart()
        {
            Device.EndApp();
            return Start();
        }

        protected PhoneApplicationPage Current { get { return (PhoneApplicationPage)App.RootFrame.Content; } }

        protected static T Find<T>(FrameworkElement page, string name) { return (T)page.FindName(name); }

        protected static void Tap(PhoneApplicationPage page, string appBarText)
        {
            // Buttons and menu items are searched together by their text. First throws if none
            // matches.
            page.ApplicationBar.Buttons.Cast<ApplicationBarMenuItem>().Concat(page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>())
                .First(b => b.Text == appBarText).RaiseClick();
        }

        protected static void Click(FrameworkElement page, string buttonName) { Find<Button>(page, buttonName).RaiseClick(); }

        /// <summary>Taps the button that a list row's template wires to this handler, in the row of this item.</summary>
        protected static void TapInRow(PhoneApplicationPage page, string handler, object item)
        {
            // Calls the non-public handler directly with a new Button whose DataContext is the
            // item, since list rows come from templates, which the XAML loader skips.
            page.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(page, new object[] { new Button { DataContext = item }, new RoutedEventArgs() });
        }

        protected static void Type(FrameworkElement page, string textBoxName, string text)
        {
            var box = Find<TextBox>(page, textBoxName);
            box.Focus();
            box.Text = text;
        }

        protected static void Pick(FrameworkElement page, string pickerName, string text)
        {
            var picker = Find<ListPicker>(page, pickerName);
            // Matches items by their Display text. Single throws when none or several match.
            picker.SelectedItem = picker.Items.Single(i => Display(i) == text);
        }

        /// <summary>
        /// A ContentControl gives its Content, an item with a Category property gives that string,
        /// and anything else gives its ToString.
        /// </summary>
        protected static string Display(object item)
        {
            if (item is ContentControl) return ((ContentControl)item).Content.ToString();
            var category = item.GetType().GetProperty("Category");
            return category == null ? item.ToString() : (string)category.GetValue(item);
        }

        /// <summary>On the recurring budget page: adds an item through NewBudgetItemPage.</summary>
        protected void AddRecurring(string desc, string amount, string frequency, string category, string showMonthly = "No", int dueDay = 0)
        {
            Tap(Current, "add");
            var page = Current;
            Pick(page, "categoriesListPicker", category);
            Type(page, "newBudgetItemDescTextBox", desc);
            Type(page, "newBudgetItemAmountTextBox", amount);
            Pick(page, "frequencyListPicker", frequency);
            Pick(page, "showMonthlyListPicker", showMonthly);
            Find<ListPicker>(page, "dueDayListPicker").SelectedIndex = dueDay;
            Tap(page, "save");
        }

        /// <summary>On the monthly budgets list: creates the budget for a month through AddNewMonthlyBudgetPage.</summary>
        protected void CreateMonth(DateTime month, string start)
        {
            Tap(Current, "add");
            var page = Current;
            Find<ListPicker>(page, "monthListPicker").SelectedIndex = month.Month - 1;
            // The year index is the year − the current year + 1, so index 1 is this year and index
            // 0 is last year.
            Find<ListPicker>(page, "yearListPicker").SelectedIndex = month.Year - DateTime.Now.Year + 1;
            Pick(page, "startBalanceListPicker", start);
            Tap(page, "save");
        }

        /// <summary>
        /// The text of the last message box shown. Last throws if none was shown.
        /// </summary>
        protected static string LastMessage { get { return Device.Messages.Last(); } }
    }
}
