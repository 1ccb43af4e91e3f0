// Stand-in for the phone: the Windows Phone SDK, the toolkit, the ad control and the picker dialog.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;
using PhoneStandIn;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public IApplicationBar ApplicationBar { get; set; }
    }

    /// <summary>Builds the page whose XAML the URI names and keeps the pages it left for GoBack.</summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool CanGoBack { get { return backStack.Count > 0; } }

        /// <summary>
        /// Unlike the phone, which navigates asynchronously and reports a page it cannot find
        /// through NavigationFailed, this stub builds and shows the page before returning, drops
        /// the query string, throws when the XAML is missing, and always returns true; nothing here
        /// raises NavigationFailed.
        /// </summary>
        public bool Navigate(Uri source)
        {
            var page = (PhoneApplicationPage)Activator.CreateInstance(PageType(source.OriginalString.Split('?')[0].TrimStart('/')));
            page.NavigationService = new NavigationService(this);
            if (Content != null) backStack.Push((PhoneApplicationPage)Content);
            Show(page, source);
            return true;
        }

        public void GoBack()
        {
            Show(backStack.Pop(), null);
        }

        private void Show(PhoneApplicationPage page, Uri uri)
        {
            var args = new NavigationEventArgs(page, uri);
            var left = Content as PhoneApplicationPage;
            if (left != null) left.NavigatedFrom(args);
            Content = page;
            page.NavigatedTo(args);
            if (Navigated != null) Navigated(this, args);
        }

        /// <summary>The class that the XAML's x:Class names, as the phone reads it from the application's assembly.</summary>
        private static Type PageType(string xamlPath)
        {
            var assembly = Application.Current.GetType().Assembly;
            using (var stream = assembly.GetManifestResourceStream(xamlPath))
            {
                if (stream == null) throw new InvalidOperationException("No XAML at " + xamlPath);
                var root = System.Xml.Linq.XDocument.Load(stream).Root;
                return assembly.GetType((string)root.Attribute(System.Xml.Linq.XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml")));
            }
        }
    }

    public class PivotItem : ContentControl
    {
        public object Header { get; set; }
    }

    public class Pivot : Selector
    {
        public object Title { get; set; }
        internal override bool SelectsFirstItem { get { return true; } }
    }

    public class ListPickerItem : ContentControl { }

    public class ListPicker : Selector
    {
        public object Header { get; set; }
        internal override bool SelectsFirstItem { get { return true; } }
    }

    public class DatePicker : Control
    {
        public DatePicker() { Value = DateTime.Today; }
        public DateTime? Value { get; set; }
        public object Header { get; set; }
    }

    public class ToggleSwitch : ContentControl
    {
        public ToggleSwitch() { IsChecked = false; }
        public bool? IsChecked { get; set; }
        public object Header { get; set; }
    }
}

namespace Microsoft.Phone.Shell
{
    public interface IApplicationBar
    {
        IList Buttons { get; }
        IList MenuItems { get; }
        bool IsVisible { get; set; }
        bool IsMenuEnabled { get; set; }
    }

    public class ApplicationBar : IApplicationBar, IXamlContent
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
        /// <summary>
        /// IsVisible and IsMenuEnabled start false here, while on the phone a new ApplicationBar
        /// starts with both true.
        /// </summary>
        public bool IsVisible { get; set; }
        public bool IsMenuEnabled { get; set; }
        void IXamlContent.AddContent(object child) { Buttons.Add(child); }
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;
        /// <summary>Host side: the user taps the item.</summary>
        public void RaiseClick() { if (Click != null) Click(this, EventArgs.Empty); }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public static class SystemTray
    {
        /// <summary>
        /// This stub does nothing with the colour, whereas the phone paints the system tray with
        /// it.
        /// </summary>
        public static void SetBackgroundColor(DependencyObject element, System.Windows.Media.Color color) { }
    }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    /// <summary>Raises the lifetime events when the host says so.</summary>
    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public void RaiseLaunching() { if (Launching != null) Launching(this, new LaunchingEventArgs()); }
        public void RaiseActivated() { if (Activated != null) Activated(this, new ActivatedEventArgs()); }
        public void RaiseDeactivated() { if (Deactivated != null) Deactivated(this, new DeactivatedEventArgs()); }
        public void RaiseClosing() { if (Closing != null) Closing(this, new ClosingEventArgs()); }
    }

    public abstract class ShellTileData
    {
        public string Title { get; set; }
        public Uri BackgroundImage { get; set; }
        public string BackTitle { get; set; }
        public Uri BackBackgroundImage { get; set; }
        public string BackContent { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public int? Count { get; set; }
    }

    /// <summary>The app's tiles, its primary tile first; the host reads what was last shown on each.</summary>
    public class ShellTile
    {
        internal static readonly List<ShellTile> Tiles = new List<ShellTile> { new ShellTile() };
        public static IEnumerable<ShellTile> ActiveTiles { get { return Tiles; } }
        public ShellTileData Data { get; private set; }
        /// <summary>
        /// Update replaces the tile's data with the object passed, while the phone applies only the
        /// properties that object sets and keeps the tile's other values.
        /// </summary>
        public void Update(ShellTileData data) { Data = data; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Show only records the task for the host, and nothing opens; on the phone it opens the
        /// email composer.
        /// </summary>
        public void Show() { Device.LastTask = this; }
    }

    public class MarketplaceReviewTask
    {
        public void Show() { Device.LastTask = this; }
    }

    public class MarketplaceDetailTask
    {
        public void Show() { Device.LastTask = this; }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The store's licence: trial (unpaid) unless a test itself says otherwise.</summary>
    public sealed class LicenseInformation
    {
        public bool IsTrial() { return Device.StoreAnswersTrial; }
    }
}

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name) { Name = name; }
        public string Name { get; private set; }
        public string Description { get; set; }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name) : base(name) { }
        public DateTime LastScheduledTime { get; internal set; }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name) : base(name) { }
    }

    public class SchedulerServiceException : Exception { }

    /// <summary>The phone's list of scheduled actions, by name.</summary>
    public static class ScheduledActionService
    {
        internal static readonly List<ScheduledAction> Actions = new List<ScheduledAction>();

        public static ScheduledAction Find(string name) { return Actions.FirstOrDefault(a => a.Name == name); }

        public static void Add(ScheduledAction action)
        {
            if (Device.BackgroundAgentsDisabled) throw new InvalidOperationException("BNS Error: The action is disabled\r\n");
            if (Find(action.Name) != null) throw new InvalidOperationException("BNS Error: The action with the same name already exists");
            Actions.Add(action);
        }

        public static void Remove(string name)
        {
            var action = Find(name);
            if (action == null) throw new InvalidOperationException("BNS Error: The action does not exist");
            Actions.Remove(action);
        }
    }

    public abstract class BackgroundAgent
    {
        /// <summary>Tells the scheduler that the run finished.</summary>
        protected void NotifyComplete() { }
    }

    public abstract class ScheduledTaskAgent : BackgroundAgent
    {
        protected abstract void OnInvoke(ScheduledTask task);
        /// <summary>As the phone's scheduler does, the task's LastScheduledTime is this run when the agent is invoked.</summary>
        internal void Invoke(ScheduledTask task) { task.LastScheduledTime = DateTime.Now; OnInvoke(task); }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    /// <summary>Stand-in for the ad service's banner: it fetches nothing; a tap raises Tap.</summary>
    public class AdControl : Control
    {
        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
    }
}

namespace Phone.Controls
{
    /// <summary>Stand-in for the third-party picker dialog: the host picks an item, which closes it.</summary>
    public class PickerBoxDialog
    {
        public static PickerBoxDialog Open { get; internal set; }
        public IEnumerable ItemSource { get; set; }
        public int SelectedIndex { get; set; }
        public object SelectedItem { get; set; }
        public string Title { get; set; }
        public Style Style { get; set; }
        public event EventHandler Closed;

        public void Show() { Open = this; }

        /// <summary>Host side: the user picks the item at this index.</summary>
        public void Pick(int index)
        {
            SelectedIndex = index;
            SelectedItem = ItemSource.Cast<object>().ElementAt(index);
            Dismiss();
        }

        /// <summary>Host side: the picker closes; alone, the user leaves it with the back key, picking nothing.</summary>
        public void Dismiss()
        {
            Open = null;
            if (Closed != null) Closed(this, EventArgs.Empty);
        }
    }
}
