// Stand-in for the phone: the Silverlight core (System.Windows) that the app's pages and code use.
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Markup;
using PhoneStandIn;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None = 0, OK = 1, Cancel = 2, Yes = 6, No = 7 }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs { }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left { get; set; }
        public double Top { get; set; }
        public double Right { get; set; }
        public double Bottom { get; set; }
    }

    public class DependencyObject { }

    public class Style : DependencyObject { }

    /// <summary>Keyed resources; a missing key reads as null.</summary>
    public class ResourceDictionary : DependencyObject
    {
        private readonly Dictionary<object, object> entries = new Dictionary<object, object>();
        public object this[object key]
        {
            get { object value; return entries.TryGetValue(key, out value) ? value : null; }
            set { entries[key] = value; }
        }
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public event EventHandler<GestureEventArgs> Tap;
        public event RoutedEventHandler GotFocus;
        public event RoutedEventHandler LostFocus;

        /// <summary>Host side: the user taps this element.</summary>
        public void RaiseTap() { if (Tap != null) Tap(this, new GestureEventArgs()); }
        internal void RaiseFocus(bool got)
        {
            var handler = got ? GotFocus : LostFocus;
            if (handler != null) handler(this, new RoutedEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        private bool hasDataContext;
        private ResourceDictionary resources;
        private readonly List<FrameworkElement> children = new List<FrameworkElement>();
        private readonly List<BindingExpression> bindings = new List<BindingExpression>();
        internal Dictionary<string, object> NameScope;

        public FrameworkElement() { Width = double.NaN; Height = double.NaN; }

        public string Name { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
        public Thickness Margin { get; set; }
        public XmlLanguage Language { get; set; }
        public FrameworkElement Parent { get; private set; }
        /// <summary>
        /// ActualWidth is the set Width, or 0 when none is set, because this stub runs no layout;
        /// on the phone it is the width the element gets after layout.
        /// </summary>
        public virtual double ActualWidth { get { return double.IsNaN(Width) ? 0 : Width; } }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
            set { resources = value; }
        }

        /// <summary>Inherited from the parent unless set here; setting it re-evaluates the bindings below.</summary>
        public object DataContext
        {
            get { return hasDataContext ? dataContext : (Parent == null ? null : Parent.DataContext); }
            set { dataContext = value; hasDataContext = true; RefreshBindings(); }
        }

        public object FindName(string name)
        {
            for (var element = this; element != null; element = element.Parent)
            {
                object found;
                if (element.NameScope != null && element.NameScope.TryGetValue(name, out found)) return found;
            }
            return null;
        }

        internal void AddLogicalChild(FrameworkElement child)
        {
            child.Parent = this;
            children.Add(child);
        }

        internal void AddBinding(BindingExpression binding)
        {
            bindings.Add(binding);
            if (DataContext != null) binding.Update();
        }

        private void RefreshBindings()
        {
            foreach (var binding in bindings) binding.Update();
            foreach (var child in children)
                if (!child.hasDataContext) child.RefreshBindings();
        }
    }

    /// <summary>The running application; its Resources answer the phone theme's PhoneDarkThemeVisibility.</summary>
    public class Application
    {
        public Application()
        {
            Current = this;
            Resources = new ResourceDictionary();
            Resources["PhoneDarkThemeVisibility"] = Device.DarkTheme ? Visibility.Visible : Visibility.Collapsed;
            ApplicationLifetimeObjects = new List<object>();
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; }
        public IList ApplicationLifetimeObjects { get; private set; }
        public UIElement RootVisual { get; set; }
        /// <summary>
        /// Nothing in this class raises UnhandledException, so an exception from app code goes up
        /// to whatever host code made the call, whereas on the phone it would raise this event.
        /// </summary>
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        /// <summary>Builds the component from its XAML, embedded in the assembly that the URI names.</summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            string path = resourceLocator.OriginalString.Substring(resourceLocator.OriginalString.IndexOf(";component/") + 11);
            using (var stream = component.GetType().Assembly.GetManifestResourceStream(path))
                XamlLoader.Load(component, System.Xml.Linq.XDocument.Load(stream).Root);
        }
    }

    public class Deployment
    {
        private static readonly Deployment current = new Deployment();
        public static Deployment Current { get { return current; } }
        public Threading.Dispatcher Dispatcher { get; } = new Threading.Dispatcher();
    }

    /// <summary>Records each message for the host and answers with the host's queued answer, OK by default.</summary>
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText)
        {
            Device.Messages.Add(messageBoxText);
            return MessageBoxResult.OK;
        }

        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Device.Messages.Add(messageBoxText);
            return button == MessageBoxButton.OKCancel && Device.Answers.Count > 0 ? Device.Answers.Dequeue() : MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        /// <summary>
        /// The action runs at once, on the caller's thread, before BeginInvoke returns, while the
        /// real Dispatcher queues it to run later on the UI thread.
        /// </summary>
        public void BeginInvoke(Action a) { a(); }
    }
}

namespace System.Windows.Markup
{
    public class XmlLanguage
    {
        private XmlLanguage(string tag) { IetfLanguageTag = tag; }
        public string IetfLanguageTag { get; private set; }
        public static XmlLanguage GetLanguage(string ietfLanguageTag) { return new XmlLanguage(ietfLanguageTag.ToLowerInvariant()); }
    }
}

namespace System.Windows.Input
{
    public class GestureEventArgs : RoutedEventArgs { }
    public enum InputScopeNameValue { Default, Number, CurrencyAmountAndSymbol }
    public class InputScopeName { public InputScopeNameValue NameValue { get; set; } }
    public class InputScope { public IList Names { get; } = new List<object>(); }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, Globalization.CultureInfo culture);
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; private set; }
        public Uri Uri { get; private set; }
    }

    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);

    public class NavigationFailedEventArgs : EventArgs { }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    /// <summary>A page's view of the frame that shows it.</summary>
    public sealed class NavigationService
    {
        private readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool CanGoBack { get { return frame.CanGoBack; } }
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
    }
}
