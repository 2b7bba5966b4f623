// Stand-in for the Windows Phone 7 (Silverlight) runtime: the XAML reader behind
// Application.LoadComponent and XamlReader.Load. Elements come from the presentation namespace or
// a clr-namespace; attributes go through CLR setters; it knows {Binding}, {StaticResource},
// x:Name, x:Key, content and property elements, and events wired to the root object's methods.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Data;
using System.Xml.Linq;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static class XamlReader
    {
        public static object Load(string xaml)
        {
            return XamlLoader.Load(xaml, null);
        }
    }

    internal sealed class XamlLoader
    {
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        /// <summary>
        /// Only these two namespaces stand for the presentation XML namespace, so elements that
        /// Silverlight maps from others, such as System.Windows.Shapes or System.Windows.Media, end
        /// in "Unknown XAML element" here.
        /// </summary>
        static readonly string[] PresentationNamespaces = { "System.Windows", "System.Windows.Controls" };

        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        readonly List<object> ancestors = new List<object>();
        object root;

        /// <summary>
        /// Builds the markup into component (or into a new object when component is null) and
        /// returns it.
        /// </summary>
        internal static object Load(string xaml, object component)
        {
            var loader = new XamlLoader { root = component };
            object result = loader.Build(XElement.Parse(xaml), component);
            var element = result as FrameworkElement;
            if (element != null)
            {
                element.NameScope = loader.names;
            }
            return result;
        }

        internal static string ReadResource(Uri uri)
        {
            Assembly assembly;
            return ReadResource(uri, out assembly);
        }

        /// <summary>
        /// Creates the x:Class of the XAML at uri; its constructor loads the markup.
        /// </summary>
        internal static object CreateClass(Uri uri)
        {
            Assembly assembly;
            string className = XElement.Parse(ReadResource(uri, out assembly)).Attribute(X + "Class").Value;
            return Activator.CreateInstance(assembly.GetType(className, true));
        }

        static string ReadResource(Uri uri, out Assembly assembly)
        {
            string path = uri.OriginalString.TrimStart('/');
            assembly = Application.Current.GetType().Assembly;
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            if (component >= 0)
            {
                assembly = Assembly.Load(path.Substring(0, component));
                path = path.Substring(component + ";component/".Length);
            }
            Stream stream = assembly.GetManifestResourceStream(assembly.GetName().Name + "." + path.Replace('/', '.'));
            if (stream == null)
            {
                throw new InvalidOperationException("No XAML at " + uri);
            }
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        object Build(XElement element, object instance)
        {
            if (instance == null)
            {
                instance = Activator.CreateInstance(ResolveType(element.Name));
            }
            if (root == null)
            {
                root = instance;
            }
            ancestors.Add(instance);
            foreach (XAttribute attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (attribute.Name == X + "Name" || attribute.Name == "Name")
                {
                    names[attribute.Value] = instance;
                    var named = instance as FrameworkElement;
                    if (named != null)
                    {
                        named.Name = attribute.Value;
                    }
                }
                else if (attribute.Name.Namespace != X)
                {
                    SetAttribute(instance, attribute.Name.LocalName, attribute.Value);
                }
            }
            foreach (XNode node in element.Nodes())
            {
                var child = node as XElement;
                var text = node as XText;
                if (child != null && child.Name.LocalName.Contains("."))
                {
                    PropertyInfo property = instance.GetType().GetProperty(child.Name.LocalName.Split('.')[1]);
                    foreach (XElement item in child.Elements())
                    {
                        Assign(instance, property, Build(item, null), item);
                    }
                }
                else if (child != null)
                {
                    Assign(instance, ContentProperty(instance), Build(child, null), child);
                }
                else if (text != null)
                {
                    string words = string.Join(" ", text.Value.Split((char[])null, StringSplitOptions.RemoveEmptyEntries));
                    Assign(instance, ContentProperty(instance), words, null);
                }
            }
            ancestors.RemoveAt(ancestors.Count - 1);
            return instance;
        }

        static PropertyInfo ContentProperty(object instance)
        {
            var content = (ContentPropertyAttribute)Attribute.GetCustomAttribute(instance.GetType(), typeof(ContentPropertyAttribute), true);
            return instance.GetType().GetProperty(content.Name);
        }

        /// <summary>
        /// A dictionary takes the value under its x:Key, a read-only list gets it added, and any
        /// other property is set to it.
        /// </summary>
        static void Assign(object instance, PropertyInfo property, object value, XElement element)
        {
            object current = property.GetValue(instance, null);
            if (current is IDictionary)
            {
                ((IDictionary)current).Add(element.Attribute(X + "Key").Value, value);
            }
            else if (current is IList && property.GetSetMethod() == null)
            {
                ((IList)current).Add(value);
            }
            else
            {
                property.SetValue(instance, value, null);
            }
        }

        void SetAttribute(object instance, string name, string value)
        {
            Type type = instance.GetType();
            EventInfo eventInfo = type.GetEvent(name);
            if (eventInfo != null)
            {
                // The handler is looked up on the root even when XamlReader.Load built it, whereas
                // Silverlight's XamlReader.Load does not accept event attributes.
                MethodInfo handler = root.GetType().GetMethod(value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                eventInfo.AddEventHandler(instance, Delegate.CreateDelegate(eventInfo.EventHandlerType, root, handler));
            }
            else if (value.StartsWith("{Binding"))
            {
                FieldInfo field = type.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                ((FrameworkElement)instance).SetBinding((DependencyProperty)field.GetValue(null), ParseBinding(value));
            }
            else
            {
                PropertyInfo property = type.GetProperty(name);
                if (property == null)
                {
                    // Silverlight reports such markup errors as XamlParseException; here the error
                    // is an InvalidOperationException.
                    throw new InvalidOperationException(type.Name + " has no property " + name);
                }
                property.SetValue(instance, Convert(value, property.PropertyType), null);
            }
        }

        /// <summary>
        /// "{Binding Path, Source={StaticResource Key}, Converter={StaticResource Key}}"; each part
        /// but the path is optional.
        /// </summary>
        Binding ParseBinding(string markup)
        {
            var binding = new Binding();
            foreach (string part in markup.Substring(8, markup.Length - 9).Split(',').Select(p => p.Trim()).Where(p => p.Length > 0))
            {
                int equals = part.IndexOf('=');
                string key = equals < 0 ? "Path" : part.Substring(0, equals).Trim();
                string value = part.Substring(equals + 1).Trim();
                // Keys other than Path, Source and Converter, such as Mode or ElementName, are
                // dropped silently here, while Silverlight applies them.
                if (key == "Path")
                {
                    binding.Path = new PropertyPath(value);
                }
                else if (key == "Source")
                {
                    binding.Source = Convert(value, typeof(object));
                }
                else if (key == "Converter")
                {
                    binding.Converter = (IValueConverter)Convert(value, typeof(object));
                }
            }
            return binding;
        }

        object Convert(string value, Type type)
        {
            if (value.StartsWith("{StaticResource "))
            {
                return FindResource(value.Substring(16, value.Length - 17).Trim());
            }
            // A markup extension other than {StaticResource}, such as {x:Null}, is not evaluated
            // here: it stays literal text or fails the conversion below, where Silverlight would
            // evaluate it.
            if (type == typeof(string) || type == typeof(object))
            {
                return value;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, value);
            }
            if (type == typeof(Type))
            {
                return ResolveType(XName.Get(value, Presentation));
            }
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Looks through the resources of the elements being built, innermost first, then the
        /// application's.
        /// </summary>
        object FindResource(string key)
        {
            foreach (FrameworkElement element in ancestors.OfType<FrameworkElement>().Reverse())
            {
                if (element.Resources.ContainsKey(key))
                {
                    return element.Resources[key];
                }
            }
            return Application.Current.Resources[key];
        }

        static Type ResolveType(XName name)
        {
            string[] namespaces = name.NamespaceName == Presentation ? PresentationNamespaces
                : new[] { name.NamespaceName.Substring("clr-namespace:".Length).Split(';')[0] };
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                foreach (string ns in namespaces)
                {
                    Type type = assembly.GetType(ns + "." + name.LocalName);
                    if (type != null)
                    {
                        return type;
                    }
                }
            }
            throw new InvalidOperationException("Unknown XAML element " + name);
        }
    }
}
