// Stand-in for the phone's XAML reader behind Application.LoadComponent: builds the stand-in
// objects from a view embedded in the app's assembly, hooks the component's handlers by name,
// registers x:Name for FindName and resolves {Binding} when an item template is instantiated.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    internal class XamlLoader
    {
        private static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        private static readonly string[] DefaultNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Media", "System.Windows.Media.Imaging" };
        private static readonly object Skip = new object();
        private readonly object component;
        private readonly Assembly app;
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();

        private XamlLoader(object component, Assembly app)
        {
            this.component = component;
            this.app = app;
        }

        // Reads a view embedded under its file name, as /Assembly;component/File.xaml finds it.
        internal static XElement Read(Assembly app, string file)
        {
            using (Stream stream = app.GetManifestResourceStream(file) ?? throw new FileNotFoundException("No view " + file + " in " + app.GetName().Name))
            {
                return XElement.Load(stream);
            }
        }

        internal static void LoadComponent(object component, Uri uri)
        {
            string[] parts = uri.OriginalString.TrimStart('/').Split(";component/");
            Assembly app = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            var loader = new XamlLoader(component, app);
            if (component is FrameworkElement element)
            {
                element.NameScope = loader.names;
            }
            loader.Fill(component, Read(app, parts[1]), null);
        }

        // An item template's element, in a name scope of its own, with {Binding} read from the item.
        internal UIElement LoadTemplate(XElement root, object item)
        {
            var loader = new XamlLoader(component, app);
            var element = (FrameworkElement)loader.Create(root, item);
            element.NameScope = loader.names;
            element.DataContext = item;
            return element;
        }

        private Type Resolve(XName name)
        {
            string ns = name.NamespaceName;
            IEnumerable<string> candidates = DefaultNamespaces.Select(n => n + "." + name.LocalName);
            if (ns.StartsWith("clr-namespace:"))
            {
                candidates = new[] { ns.Substring(14).Split(';')[0] + "." + name.LocalName };
            }
            Assembly[] assemblies = { typeof(XamlLoader).Assembly, app };
            return candidates.SelectMany(c => assemblies.Select(a => a.GetType(c))).FirstOrDefault(t => t != null);
        }

        private object Create(XElement e, object item)
        {
            Type type = Resolve(e.Name) ?? throw new InvalidOperationException("Unknown element " + e.Name);
            if (type == typeof(DataTemplate))
            {
                return new DataTemplate { Loader = this, Root = e.Elements().First() };
            }
            object created = Activator.CreateInstance(type);
            Fill(created, e, item);
            return created;
        }

        private void Fill(object target, XElement e, object item)
        {
            Type type = target.GetType();
            foreach (XAttribute a in e.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = a.Name.LocalName;
                if (a.Name == X + "Name")
                {
                    names[a.Value] = target;
                    if (target is FrameworkElement element)
                    {
                        element.Name = a.Value;
                    }
                }
                else if (a.Name.Namespace == X || name.Contains('.'))
                {
                    // x: attributes other than x:Name, and dotted attributes such as attached
                    // properties, are dropped, where the phone's reader applies them.
                    continue;
                }
                else if (type.GetEvent(name) is EventInfo ev)
                {
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, component, a.Value));
                }
                else if (type.GetProperty(name) is PropertyInfo property && property.CanWrite)
                {
                    object value = Value(a.Value, property.PropertyType, item);
                    if (value != Skip)
                    {
                        property.SetValue(target, value);
                    }
                }
            }
            foreach (XElement child in e.Elements())
            {
                string local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot < 0)
                {
                    Add(target, type.GetCustomAttribute<ContentPropertyAttribute>()?.Name, child, item);
                    continue;
                }
                string propertyName = local.Substring(dot + 1);
                MethodInfo attach = Resolve(XName.Get(local.Substring(0, dot), child.Name.NamespaceName))?.GetMethod("Set" + propertyName, BindingFlags.Public | BindingFlags.Static);
                if (attach != null)
                {
                    attach.Invoke(null, new[] { target, Create(child.Elements().First(), item) });
                    continue;
                }
                // A property element for layout or look that the stand-ins do not have is left out.
                foreach (XElement value in child.Elements())
                {
                    Add(target, type.GetProperty(propertyName) != null ? propertyName : null, value, item);
                }
            }
        }

        private void Add(object target, string propertyName, XElement child, object item)
        {
            PropertyInfo property = propertyName == null ? null : target.GetType().GetProperty(propertyName);
            if (property == null)
            {
                // A child with no content property to take it is dropped silently, where the
                // phone's reader fails the load.
                return;
            }
            object value = Create(child, item);
            object current = property.GetValue(target);
            if (current is IDictionary dictionary)
            {
                dictionary[(string)child.Attribute(X + "Key")] = value;
            }
            else if (current is IList list)
            {
                list.Add(value);
            }
            else if (current is ICollection<UIElement> children)
            {
                children.Add((UIElement)value);
            }
            else
            {
                property.SetValue(target, value);
            }
        }

        // An attribute's text, or the item's bound value, as the property's type; Skip where it has no stand-in meaning.
        private static object Value(string text, Type type, object item)
        {
            object value = text;
            if (text.StartsWith("{Binding"))
            {
                string path = text.Substring(8).Trim(' ', '}');
                // A {Binding} is read once from the item by a plain property path, with no
                // converter, mode or later update; with no item or no such property the value is
                // null.
                value = item?.GetType().GetProperty(path)?.GetValue(item);
            }
            else if (text.StartsWith("{StaticResource"))
            {
                string key = text.Substring(15).Trim(' ', '}');
                // A key that is missing or of the wrong type leaves the property unset; the
                // phone's reader fails the load for a key it cannot find.
                return Application.Current != null && Application.Current.Resources.TryGetValue(key, out object resource) && type.IsInstanceOfType(resource) ? resource : Skip;
            }
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            string s = value.ToString();
            try
            {
                if (type == typeof(string))
                {
                    return s;
                }
                if (type.IsEnum)
                {
                    return Enum.Parse(type, s);
                }
                if (type == typeof(Uri))
                {
                    return new Uri(s, UriKind.RelativeOrAbsolute);
                }
                if (type == typeof(ImageSource))
                {
                    return new BitmapImage(new Uri(s, UriKind.RelativeOrAbsolute));
                }
                if (type.IsPrimitive)
                {
                    return Convert.ChangeType(s, type, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException)
            {
            }
            // Text for any other type, or text that does not parse, also leaves the property unset
            // instead of failing the load as the phone's reader does.
            return Skip;
        }
    }
}
