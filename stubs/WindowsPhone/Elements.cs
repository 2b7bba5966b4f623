// Stand-in for the Windows Phone 7 (Silverlight) runtime: the element tree, the controls that the
// project's code and views use, brushes, projections and storyboards. Nothing is drawn: styles are
// kept without effect, and a storyboard jumps to its end values.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows
{
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class UIElement : DependencyObject
    {
        /// <summary>
        /// Visibility and Projection are plain properties here, so a binding cannot target them and
        /// changing them raises no ValueChanged; in Silverlight, both are dependency properties.
        /// </summary>
        public Visibility Visibility { get; set; }
        public Projection Projection { get; set; }

        public event MouseButtonEventHandler MouseLeftButtonDown;

        internal void RaiseMouseLeftButtonDown()
        {
            if (MouseLeftButtonDown != null)
            {
                // Only this element's handlers run here; in Silverlight, MouseLeftButtonDown then
                // bubbles up to each parent until a handler marks it handled.
                MouseLeftButtonDown(this, new MouseButtonEventArgs());
            }
        }
    }

    public class FrameworkElement : UIElement
    {
        public static readonly DependencyProperty TagProperty = DependencyProperty.Register("Tag", typeof(object), typeof(FrameworkElement), null);
        public static readonly DependencyProperty HorizontalAlignmentProperty = DependencyProperty.Register("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FrameworkElement), new PropertyMetadata(HorizontalAlignment.Stretch));

        readonly Dictionary<DependencyProperty, BindingExpression> bindings = new Dictionary<DependencyProperty, BindingExpression>();
        ResourceDictionary resources;
        object dataContext;
        bool hasDataContext;

        /// <summary>
        /// The names that the XAML loaded into this element gave; FindName looks here.
        /// </summary>
        internal Dictionary<string, object> NameScope { get; set; }

        public string Name { get; set; }
        public FrameworkElement Parent { get; private set; }
        public Style Style { get; set; }

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }

        public HorizontalAlignment HorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalAlignmentProperty); }
            set { SetValue(HorizontalAlignmentProperty, value); }
        }

        public ResourceDictionary Resources
        {
            get { return resources ?? (resources = new ResourceDictionary()); }
        }

        /// <summary>
        /// Inherited from the parent unless set here; bindings follow every change.
        /// </summary>
        public object DataContext
        {
            get { return hasDataContext ? dataContext : Parent != null ? Parent.DataContext : null; }
            set
            {
                dataContext = value;
                hasDataContext = true;
                OnInheritedDataContextChanged();
            }
        }

        internal virtual IEnumerable<FrameworkElement> LogicalChildren
        {
            get { yield break; }
        }

        internal void SetParent(FrameworkElement parent)
        {
            Parent = parent;
            if (!hasDataContext)
            {
                OnInheritedDataContextChanged();
            }
        }

        void OnInheritedDataContextChanged()
        {
            foreach (BindingExpression expression in bindings.Values.ToList())
            {
                expression.Refresh();
            }
            foreach (FrameworkElement child in LogicalChildren.Where(c => !c.hasDataContext))
            {
                child.OnInheritedDataContextChanged();
            }
        }

        public void SetBinding(DependencyProperty dp, Binding binding)
        {
            BindingExpression old;
            if (bindings.TryGetValue(dp, out old))
            {
                old.Detach();
            }
            var expression = new BindingExpression(this, dp, binding);
            bindings[dp] = expression;
            expression.Refresh();
        }

        public object FindName(string name)
        {
            for (FrameworkElement element = this; element != null; element = element.Parent)
            {
                if (element.NameScope != null)
                {
                    object found;
                    element.NameScope.TryGetValue(name, out found);
                    return found;
                }
            }
            return null;
        }
    }

    public class ResourceDictionary : Dictionary<object, object>
    {
    }

    [ContentProperty("Setters")]
    public sealed class Style
    {
        public Style()
        {
            Setters = new List<Setter>();
        }

        public Type TargetType { get; set; }
        public List<Setter> Setters { get; private set; }
    }

    public sealed class Setter
    {
        public string Property { get; set; }
        public object Value { get; set; }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs
    {
    }
}

namespace System.Windows.Controls
{
    /// <summary>
    /// A collection that makes its owner the parent of each element added.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        readonly FrameworkElement owner;

        internal UIElementCollection(FrameworkElement owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, UIElement item)
        {
            // An element that already has a parent is taken over here without complaint, and
            // removing an element leaves its Parent set. Silverlight throws
            // InvalidOperationException in the first case and clears Parent on removal.
            base.InsertItem(index, item);
            ((FrameworkElement)item).SetParent(owner);
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Panel()
        {
            Children = new UIElementCollection(this);
        }

        public UIElementCollection Children { get; private set; }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return Children.Cast<FrameworkElement>(); }
        }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    [ContentProperty("Text")]
    public class TextBlock : FrameworkElement
    {
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(TextBlock), new PropertyMetadata(string.Empty));

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }
    }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register("Background", typeof(Brush), typeof(Border), null);
        UIElement child;

        public Brush Background
        {
            get { return (Brush)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public UIElement Child
        {
            get { return child; }
            set
            {
                child = value;
                ((FrameworkElement)value).SetParent(this);
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return new[] { child as FrameworkElement }.Where(c => c != null); }
        }
    }

    [ContentProperty("Content")]
    public class ContentControl : FrameworkElement
    {
        object content;

        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                var element = value as FrameworkElement;
                if (element != null)
                {
                    element.SetParent(this);
                }
            }
        }

        internal override IEnumerable<FrameworkElement> LogicalChildren
        {
            get { return new[] { content as FrameworkElement }.Where(c => c != null); }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class HyperlinkButton : ContentControl
    {
    }

    public class Page : UserControl
    {
        public System.Windows.Navigation.NavigationService NavigationService { get; internal set; }
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public abstract class Brush : DependencyObject
    {
    }

    public sealed class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public abstract class Projection : DependencyObject
    {
    }

    public sealed class PlaneProjection : Projection
    {
        public double RotationX { get; set; }
        public double RotationY { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public abstract class Timeline : DependencyObject
    {
        internal DependencyObject Target;
        internal PropertyPath TargetProperty;

        public event EventHandler Completed;

        internal void OnCompleted()
        {
            if (Completed != null)
            {
                Completed(this, EventArgs.Empty);
            }
        }
    }

    public sealed class DoubleAnimation : Timeline
    {
        public double? To { get; set; }
    }

    public sealed class Storyboard : Timeline
    {
        public Storyboard()
        {
            Children = new List<Timeline>();
        }

        public List<Timeline> Children { get; private set; }

        public static void SetTarget(Timeline timeline, DependencyObject value)
        {
            timeline.Target = value;
        }

        public static void SetTargetProperty(Timeline timeline, PropertyPath path)
        {
            timeline.TargetProperty = path;
        }

        /// <summary>
        /// With no renderer there is nothing to show between the ends: each animation's target
        /// property takes its end value at once, then Completed is raised.
        /// </summary>
        public void Begin()
        {
            foreach (DoubleAnimation animation in Children.OfType<DoubleAnimation>().Where(a => a.To.HasValue))
            {
                // Only a plain property name of the target resolves here, and its CLR setter is
                // called; Silverlight also accepts dotted and parenthesized paths such as a
                // projection's rotation through the element.
                animation.Target.GetType().GetProperty(animation.TargetProperty.Path).SetValue(animation.Target, animation.To.Value, null);
                // Each Completed handler runs inside Begin, before Begin returns. In Silverlight,
                // Completed is raised later on the UI thread, once the duration has elapsed.
                animation.OnCompleted();
            }
            OnCompleted();
        }
    }
}
