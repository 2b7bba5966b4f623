// Stand-in for the Windows Phone 7 (Silverlight) runtime: dependency properties and data binding,
// with only the members that the project's files call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace System.Windows
{
    public class PropertyMetadata
    {
        public PropertyMetadata(object defaultValue)
        {
            DefaultValue = defaultValue;
        }

        public object DefaultValue { get; private set; }
    }

    public sealed class DependencyProperty
    {
        internal string Name { get; private set; }
        internal Type PropertyType { get; private set; }
        internal object DefaultValue { get; private set; }

        /// <summary>
        /// Without metadata the default is the type's own: null, or zero for a value type.
        /// </summary>
        public static DependencyProperty Register(string name, Type propertyType, Type ownerType, PropertyMetadata typeMetadata)
        {
            object defaultValue = typeMetadata != null ? typeMetadata.DefaultValue
                : propertyType.IsValueType ? Activator.CreateInstance(propertyType) : null;
            return new DependencyProperty { Name = name, PropertyType = propertyType, DefaultValue = defaultValue };
        }
    }

    public class DependencyObject
    {
        readonly Dictionary<DependencyProperty, object> values = new Dictionary<DependencyProperty, object>();

        /// <summary>
        /// Raised after a value changes; bindings whose path runs through this object follow it.
        /// </summary>
        internal event Action<DependencyProperty> ValueChanged;

        public object GetValue(DependencyProperty dp)
        {
            object value;
            return values.TryGetValue(dp, out value) ? value : dp.DefaultValue;
        }

        public void SetValue(DependencyProperty dp, object value)
        {
            // No check is made that value fits the property's type; Silverlight throws
            // ArgumentException for a value the property cannot hold.
            if (Equals(GetValue(dp), value))
            {
                return;
            }
            // Any binding on dp stays in place, and its next refresh overwrites this value. In
            // Silverlight, setting a local value removes a one-way binding instead.
            values[dp] = value;
            if (ValueChanged != null)
            {
                ValueChanged(dp);
            }
        }
    }

    public sealed class PropertyPath
    {
        public PropertyPath(string path)
        {
            Path = path;
        }

        public string Path { get; private set; }
    }
}

namespace System.Windows.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }

    public class Binding
    {
        public PropertyPath Path { get; set; }
        public object Source { get; set; }
        public IValueConverter Converter { get; set; }
    }

    /// <summary>
    /// Keeps one target property in step with the end of a binding's dotted path. Every object on
    /// the path is watched (INotifyPropertyChanged or dependency property changes); a change
    /// anywhere walks the path again. Static properties resolve like instance ones.
    /// </summary>
    internal sealed class BindingExpression
    {
        readonly FrameworkElement target;
        readonly DependencyProperty property;
        readonly Binding binding;
        readonly List<Action> detachers = new List<Action>();

        internal BindingExpression(FrameworkElement target, DependencyProperty property, Binding binding)
        {
            this.target = target;
            this.property = property;
            this.binding = binding;
        }

        internal void Detach()
        {
            foreach (Action detach in detachers)
            {
                detach();
            }
            detachers.Clear();
        }

        internal void Refresh()
        {
            Detach();
            object current = binding.Source ?? target.DataContext;
            bool resolved = current != null;
            string path = binding.Path == null ? string.Empty : binding.Path.Path;
            foreach (string step in path.Split(new[] { '.' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (current == null)
                {
                    resolved = false;
                    break;
                }
                Watch(current, step);
                PropertyInfo info = current.GetType().GetProperty(step,
                    BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (info == null)
                {
                    resolved = false;
                    break;
                }
                current = info.GetValue(current, null);
            }

            object value = property.DefaultValue;
            if (resolved)
            {
                // The converter gets CurrentCulture here, while Silverlight passes the binding's
                // ConverterCulture or, by default, the culture of the target's Language, which is
                // en-US unless set.
                value = binding.Converter == null ? current
                    : binding.Converter.Convert(current, property.PropertyType, null, CultureInfo.CurrentCulture);
                if (value != null && property.PropertyType == typeof(string))
                {
                    value = value.ToString();
                }
            }
            target.SetValue(property, value);
        }

        void Watch(object source, string step)
        {
            var notifier = source as INotifyPropertyChanged;
            if (notifier != null)
            {
                PropertyChangedEventHandler handler = (sender, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == step)
                    {
                        Refresh();
                    }
                };
                notifier.PropertyChanged += handler;
                detachers.Add(() => notifier.PropertyChanged -= handler);
            }
            var dependencyObject = source as DependencyObject;
            if (dependencyObject != null)
            {
                Action<DependencyProperty> handler = dp =>
                {
                    if (dp.Name == step)
                    {
                        Refresh();
                    }
                };
                dependencyObject.ValueChanged += handler;
                detachers.Add(() => dependencyObject.ValueChanged -= handler);
            }
        }
    }
}
