// Stand-in for the phone: the runtime's XAML reader and {Binding}, enough to build the app's pages.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Data;
using System.Windows.Media;
using System.Xml.Linq;

namespace System.Windows
{
    /// <summary>
    /// Creates each element, names it, sets the attributes that the element's type has, wires events
    /// to the root's handlers and fills property elements and content. Templates and whatever the
    /// stand-in's types lack are skipped.
    /// </summary>
    internal static class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces = { "System.Windows.Controls", "System.Windows.Media", "System.Windows" };

        public static void Load(object root, XElement element)
        {
            var rootElement = root as FrameworkElement;
            if (rootElement != null) rootElement.NameScope = new Dictionary<string, object>();
            Fill(root, element, root, rootElement);
        }

        private static void Fill(object target, XElement element, object root, FrameworkElement parent)
        {
            var scopeParent = target as FrameworkElement ?? parent;
            foreach (var attribute in element.Attributes()) SetAttribute(target, attribute, root);
            foreach (var child in element.Elements())
            {
                string name = child.Name.LocalName;
                if (name.Contains('.'))
                {
                    // A property element naming a property the type lacks is dropped without error
                    // in this stub, while the runtime's XAML reader raises a parse error.
                    var property = target.GetType().GetProperty(name.Substring(name.IndexOf('.') + 1));
                    if (property == null) continue;
                    foreach (var item in child.Elements())
                    {
                        object value = Create(item, root, scopeParent);
                        if (value == null) continue;
                        object current = property.GetValue(target);
                        if (current is ResourceDictionary) ((ResourceDictionary)current)[(string)item.Attribute(X + "Key")] = value;
                        else if (current is IList) ((IList)current).Add(value);
                        else if (property.SetMethod != null && property.PropertyType.IsInstanceOfType(value)) property.SetValue(target, value);
                    }
                }
                else
                {
                    object value = Create(child, root, scopeParent);
                    if (value != null && target is IXamlContent) ((IXamlContent)target).AddContent(value);
                }
            }
        }

        private static object Create(XElement element, object root, FrameworkElement parent)
        {
            var type = ResolveType(element.Name);
            if (type == null || element.Name.LocalName.EndsWith("Template")) return null;
            object value = Activator.CreateInstance(type);
            if (value is FrameworkElement && parent != null) parent.AddLogicalChild((FrameworkElement)value);
            Fill(value, element, root, parent);
            return value;
        }

        private static Type ResolveType(XName name)
        {
            string ns = name.NamespaceName;
            if (ns.StartsWith("clr-namespace:"))
            {
                string fullName = ns.Substring(14).Split(';')[0] + "." + name.LocalName;
                return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(fullName)).FirstOrDefault(t => t != null);
            }
            return DefaultNamespaces.Select(n => typeof(XamlLoader).Assembly.GetType(n + "." + name.LocalName)).FirstOrDefault(t => t != null);
        }

        private static void SetAttribute(object target, XAttribute attribute, object root)
        {
            if (attribute.IsNamespaceDeclaration) return;
            string name = attribute.Name.LocalName, text = attribute.Value;
            if (name == "Name" && (attribute.Name.Namespace == X || attribute.Name.Namespace == XNamespace.None))
            {
                var scope = ((FrameworkElement)root).NameScope;
                scope[text] = target;
                if (target is FrameworkElement) ((FrameworkElement)target).Name = text;
                return;
            }
            // This stub drops attached properties such as Grid.Row and attributes in other
            // namespaces, while the runtime applies attached properties to the element.
            if (attribute.Name.Namespace != XNamespace.None || name.Contains('.')) return;

            var eventInfo = target.GetType().GetEvent(name);
            if (eventInfo != null)
            {
                var handler = root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                eventInfo.AddEventHandler(target, Delegate.CreateDelegate(eventInfo.EventHandlerType, root, handler));
                return;
            }
            var property = target.GetType().GetProperty(name);
            // This stub ignores an attribute that names no settable property, while the runtime
            // reports a parse error.
            if (property == null || property.SetMethod == null) return;
            if (text.StartsWith("{Binding"))
            {
                if (target is FrameworkElement) ((FrameworkElement)target).AddBinding(new BindingExpression((FrameworkElement)target, property, text, root));
                return;
            }
            object value = text.StartsWith("{StaticResource ") ? FindResource(root, text.Substring(16).TrimEnd('}').Trim()) : Convert(text, property.PropertyType);
            if (value != null && property.PropertyType.IsInstanceOfType(value)) property.SetValue(target, value);
        }

        /// <summary>
        /// Searches only the root's own Resources, then the application's. The runtime also looks
        /// in the resources of each element between the using element and the root.
        /// </summary>
        internal static object FindResource(object root, string key)
        {
            var element = root as FrameworkElement;
            object value = element == null ? null : element.Resources[key];
            return value ?? (Application.Current == null ? null : Application.Current.Resources[key]);
        }

        private static object Convert(string text, Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            double number;
            if (type == typeof(string) || type == typeof(object)) return text;
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(double)) return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number) ? (object)number : null;
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(Uri)) return new Uri(text, UriKind.RelativeOrAbsolute);
            if (type == typeof(Color)) return ParseColor(text);
            if (type == typeof(Brush)) return new SolidColorBrush(ParseColor(text));
            if (type == typeof(Thickness))
            {
                var parts = text.Split(',').Select(p => double.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                // Two values give a uniform thickness from the first one here, while the runtime
                // reads "a,b" as a for left and right and b for top and bottom.
                return parts.Length == 4 ? new Thickness(parts[0], parts[1], parts[2], parts[3]) : new Thickness(parts[0], parts[0], parts[0], parts[0]);
            }
            // Types with no case here, which the runtime would fill through a type converter, give
            // null, so the attribute is left unset.
            return null;
        }

        private static Color ParseColor(string text)
        {
            if (!text.StartsWith("#")) return (Color)typeof(Colors).GetProperty(text).GetValue(null);
            string hex = text.Length == 7 ? "FF" + text.Substring(1) : text.Substring(1);
            uint argb = uint.Parse(hex, NumberStyles.HexNumber);
            return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
        }
    }

    /// <summary>
    /// One {Binding Path, Converter=..., StringFormat=...} on one element's property: evaluated against
    /// the element's DataContext, and again when a source on the path raises PropertyChanged for it.
    /// </summary>
    internal sealed class BindingExpression
    {
        private readonly FrameworkElement target;
        private readonly PropertyInfo property;
        private readonly object root;
        private readonly string[] path = new string[0];
        private readonly string converterKey, stringFormat;
        private readonly List<INotifyPropertyChanged> watched = new List<INotifyPropertyChanged>();

        public BindingExpression(FrameworkElement target, PropertyInfo property, string markup, object root)
        {
            this.target = target;
            this.property = property;
            this.root = root;
            foreach (string part in SplitTopLevel(markup.Substring(8, markup.Length - 9)))
            {
                int equals = part.IndexOf('=');
                string key = equals < 0 ? "Path" : part.Substring(0, equals).Trim();
                string value = equals < 0 ? part : part.Substring(equals + 1).Trim();
                if (key == "Path") path = value.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries);
                else if (key == "Converter") converterKey = value.Substring(16).TrimEnd('}').Trim();
                else if (key == "StringFormat") stringFormat = Unescape(value);
            }
        }

        public void Update()
        {
            foreach (var source in watched) source.PropertyChanged -= SourceChanged;
            watched.Clear();
            object value = target.DataContext;
            if (value == null) return;
            foreach (string step in path)
            {
                if (value is INotifyPropertyChanged) { ((INotifyPropertyChanged)value).PropertyChanged += SourceChanged; watched.Add((INotifyPropertyChanged)value); }
                var stepProperty = value == null ? null : value.GetType().GetProperty(step);
                value = stepProperty == null ? null : stepProperty.GetValue(value);
            }
            if (converterKey != null)
                value = ((IValueConverter)XamlLoader.FindResource(root, converterKey)).Convert(value, property.PropertyType, null, CultureInfo.CurrentCulture);
            if (stringFormat != null)
                value = string.Format(CultureInfo.CurrentCulture, stringFormat.Contains("{") ? stringFormat : "{0:" + stringFormat + "}", value);
            if (property.PropertyType == typeof(string) && value != null) value = value.ToString();
            if (value == null || property.PropertyType.IsInstanceOfType(value)) property.SetValue(target, value);
        }

        private void SourceChanged(object sender, PropertyChangedEventArgs e)
        {
            if (path.Contains(e.PropertyName)) Update();
        }

        private static IEnumerable<string> SplitTopLevel(string text)
        {
            int depth = 0;
            var part = new StringBuilder();
            foreach (char c in text)
            {
                if (c == '{') depth++;
                if (c == '}') depth--;
                if (c == ',' && depth == 0) { yield return part.ToString().Trim(); part.Clear(); }
                else part.Append(c);
            }
            if (part.ToString().Trim().Length > 0) yield return part.ToString().Trim();
        }

        private static string Unescape(string format)
        {
            format = format.Trim('\'').Replace("\\{", "{").Replace("\\}", "}");
            return format.StartsWith("{}") ? format.Substring(2) : format;
        }
    }
}
