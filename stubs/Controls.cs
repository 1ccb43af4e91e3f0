// Stand-in for the phone: the Silverlight and toolkit controls that the pages use, as property holders.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;

namespace System.Windows
{
    /// <summary>What a XAML element does with the elements written inside it.</summary>
    internal interface IXamlContent
    {
        void AddContent(object child);
    }
}

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        private static Control focused;

        public Brush Background { get; set; }

        /// <summary>Moves focus here: the focused element loses it first, then this one gets it.</summary>
        public bool Focus()
        {
            if (focused == this) return true;
            var old = focused;
            focused = this;
            if (old != null) old.RaiseFocus(false);
            RaiseFocus(true);
            // This stub always returns true, whereas Silverlight's Focus returns false when the
            // control cannot take focus, such as when it is disabled or not visible.
            return true;
        }

        internal static void ClearFocus() { focused = null; }
    }

    public class ContentControl : Control, IXamlContent
    {
        public object Content { get; set; }
        void IXamlContent.AddContent(object child) { Content = child; }
    }

    public class UserControl : Control, IXamlContent
    {
        public UIElement Content { get; set; }
        void IXamlContent.AddContent(object child) { Content = (UIElement)child; }
    }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        internal void NavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void NavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;
        /// <summary>Host side: the user taps the button.</summary>
        public void RaiseClick() { if (Click != null) Click(this, new RoutedEventArgs()); }
    }

    public class CheckBox : ToggleButton { }

    public class TextBlock : FrameworkElement
    {
        public TextBlock() { Text = ""; FontSize = 20; }
        public string Text { get; set; }
        public double FontSize { get; set; }
        public FontFamily FontFamily { get; set; }
        /// <summary>A fixed-width measure: every character is half the font size wide.</summary>
        public override double ActualWidth { get { return Text.Length * FontSize / 2; } }
    }

    public class TextBox : Control
    {
        public TextBox() { Text = ""; }
        public string Text { get; set; }
        public InputScope InputScope { get; set; }
    }

    public class Panel : FrameworkElement, IXamlContent
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
        public Brush Background { get; set; }
        void IXamlContent.AddContent(object child) { Children.Add((UIElement)child); }
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }

    public class ItemCollection : Collection<object>
    {
        private readonly ItemsControl owner;
        internal bool Quiet;
        internal ItemCollection(ItemsControl owner) { this.owner = owner; }
        /// <summary>
        /// Items stays writable while ItemsSource is set, so direct adds and removes succeed in
        /// this stub; Silverlight throws InvalidOperationException for them.
        /// </summary>
        protected override void InsertItem(int index, object item) { base.InsertItem(index, item); Changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Changed(); }
        protected override void SetItem(int index, object item) { base.SetItem(index, item); Changed(); }
        protected override void ClearItems() { base.ClearItems(); Changed(); }
        private void Changed() { if (!Quiet) owner.OnItemsChanged(); }
    }

    /// <summary>Items come from the XAML or from ItemsSource, which is followed while it raises CollectionChanged.</summary>
    public class ItemsControl : Control, IXamlContent
    {
        private IEnumerable itemsSource;

        public ItemsControl() { Items = new ItemCollection(this); }

        public ItemCollection Items { get; private set; }
        public string DisplayMemberPath { get; set; }

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged oldSource) oldSource.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (itemsSource is INotifyCollectionChanged newSource) newSource.CollectionChanged += SourceChanged;
                SourceChanged(null, null);
            }
        }

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Items.Quiet = true;
            // Items added directly are dropped without error when ItemsSource is set, whereas
            // Silverlight throws InvalidOperationException if Items is not empty at that point.
            Items.Clear();
            if (itemsSource != null) foreach (var item in itemsSource) Items.Add(item);
            Items.Quiet = false;
            OnItemsChanged();
        }

        internal virtual void OnItemsChanged() { }
        void IXamlContent.AddContent(object child) { Items.Add(child); }
    }

    public class ListBox : Selector { }
    public class ListBoxItem : ContentControl { }
}

namespace System.Windows.Controls.Primitives
{
    public class ToggleButton : ContentControl
    {
        public ToggleButton() { IsChecked = false; }
        public bool? IsChecked { get; set; }
    }

    /// <summary>SelectedIndex and SelectedItem follow each other; a change raises SelectionChanged.</summary>
    public class Selector : ItemsControl
    {
        private int selectedIndex = -1;
        private object selectedItem;

        /// <summary>Whether a selector with items and no selection selects its first item.</summary>
        internal virtual bool SelectsFirstItem { get { return false; } }

        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value < -1 || value >= Items.Count) throw new ArgumentOutOfRangeException("value");
                Select(value);
            }
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set { int index = Items.IndexOf(value); if (index >= 0 || value == null) Select(index); }
        }

        internal override void OnItemsChanged()
        {
            int index = selectedItem == null ? -1 : Items.IndexOf(selectedItem);
            if (index < 0 && SelectsFirstItem && Items.Count > 0) Select(0);
            else if (index < 0) Select(-1);
            else selectedIndex = index;
        }

        private void Select(int index)
        {
            object item = index < 0 ? null : Items[index];
            if (index == selectedIndex && Equals(item, selectedItem)) return;
            var removed = selectedItem == null ? new List<object>() : new List<object> { selectedItem };
            var added = item == null ? new List<object>() : new List<object> { item };
            selectedIndex = index;
            selectedItem = item;
            if (SelectionChanged != null) SelectionChanged(this, new SelectionChangedEventArgs(removed, added));
        }
    }
}

namespace System.Windows.Controls
{
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems) { RemovedItems = removedItems; AddedItems = addedItems; }
        public IList RemovedItems { get; private set; }
        public IList AddedItems { get; private set; }
    }
}

namespace System.Windows.Media
{
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
        public bool Equals(Color other) { return A == other.A && R == other.R && G == other.G && B == other.B; }
        public override bool Equals(object obj) { return obj is Color && Equals((Color)obj); }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }
        public static bool operator ==(Color a, Color b) { return a.Equals(b); }
        public static bool operator !=(Color a, Color b) { return !a.Equals(b); }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Orange { get { return Color.FromArgb(255, 255, 165, 0); } }
        public static Color Yellow { get { return Color.FromArgb(255, 255, 255, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Magenta { get { return Color.FromArgb(255, 255, 0, 255); } }
        public static Color Purple { get { return Color.FromArgb(255, 128, 0, 128); } }
        public static Color Cyan { get { return Color.FromArgb(255, 0, 255, 255); } }
        public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }
        public static Color Gray { get { return Color.FromArgb(255, 128, 128, 128); } }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
    }

    public abstract class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class GradientStop : DependencyObject
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }

    public class LinearGradientBrush : Brush, IXamlContent
    {
        public List<GradientStop> GradientStops { get; } = new List<GradientStop>();
        void IXamlContent.AddContent(object child) { GradientStops.Add((GradientStop)child); }
    }
}
