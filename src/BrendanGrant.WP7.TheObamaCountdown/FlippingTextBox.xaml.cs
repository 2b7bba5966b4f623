/*
 * A user control with two sides. The front shows Text and the back shows RearText, and the back's
 * background comes from a converter built with BadValuePrefix. Both sides are built in code in the
 * constructor: a styled TextBlock inside a styled Border, whose bindings point at this control's
 * own dependency properties, placed in the front and rear content of the inner flip control. Flip
 * queues the flip on the dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Data;

namespace BrendanGrant.WP7.TheObamaCountdown
{
    public partial class FlippingTextBox : UserControl
    {
        /// <summary>
        /// Defaults to "+". The rear background converter receives this value when it is
        /// constructed, so changing it means building a new binding.
        /// </summary>
        public static readonly DependencyProperty BadValuePrefixProperty = DependencyProperty.Register("BadValuePrefix", typeof(string), typeof(FlippingTextBox), new PropertyMetadata("+"));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register("Text", typeof(string), typeof(FlippingTextBox), new PropertyMetadata("text"));

        public static readonly DependencyProperty RearTextProperty = DependencyProperty.Register("RearText", typeof(string), typeof(FlippingTextBox), null);
        /// <summary>
        /// Registered without metadata, so the default is 0 until the constructor sets it to 5000.
        /// </summary>
        public static readonly DependencyProperty DelayBeforeRearProperty = DependencyProperty.Register("DelayBeforeRear", typeof(int), typeof(FlippingTextBox), null);
        public static readonly DependencyProperty DelayBeforeFrontProperty = DependencyProperty.Register("DelayBeforeFront", typeof(int), typeof(FlippingTextBox), null);
        public static readonly DependencyProperty TextHorizontalAlignmentProperty = DependencyProperty.Register("TextHorizontalAlignment", typeof(HorizontalAlignment), typeof(FlippingTextBox), new PropertyMetadata(HorizontalAlignment.Center));
        
        int delayBeforeRear;
        int delayBeforeFront;
        /// <summary>
        /// Kept so the BadValuePrefix setter can rebind the rear background after construction.
        /// </summary>
        Border rearBorderForLaterBorderBinding;

        public FlippingTextBox()
        {
            // Required to initialize variables
            InitializeComponent();

            DelayBeforeRear = 5000;
            DelayBeforeFront = 5000;

            TextBlock frontControl = CreateTextBlock("Text", "BorderedTextBlock");
            Border frontBorder = CreateBorder("TheBorder");
            frontBorder.Child = frontControl;

            Grid front = new Grid();
            front.Children.Add(frontBorder);
            flipControl.FrontContent = front;


            TextBlock rearControl = CreateTextBlock("RearText", "BackBorderedTextBlock");
            Border rearBorder = CreateBorder("TheBackBorder");
            rearBorder.Child = rearControl;
            // Points the rear background binding at this control's RearText rather than at any
            // data context it would inherit.
            rearBorder.DataContext = this;
            ResetRearBorderBackgroundBinding(rearBorder);
            rearBorderForLaterBorderBinding = rearBorder;

            Grid back = new Grid();
            back.Children.Add(rearBorder);
            PlaneProjection planeProjection = new PlaneProjection();
            // The back grid is turned 180 degrees about the horizontal axis, so it starts upside
            // down relative to the front.
            planeProjection.RotationX = 180;
            back.Projection = planeProjection;
            flipControl.RearContent = back;
        }

        /// <summary>
        /// Replaces any existing background binding. The converter holds the prefix it was given,
        /// so each prefix change needs a new converter.
        /// </summary>
        private void ResetRearBorderBackgroundBinding(Border rearBorder)
        {
            Binding binding = new Binding();
            binding.Path = new PropertyPath("RearText");
            binding.Converter = new PositiveValueToBadColorBrushConverter(BadValuePrefix);
            rearBorder.SetBinding(Border.BackgroundProperty, binding); 
        }
        
        /// <summary>
        /// Looks up the style by key in this control's Resources. If the key is missing, the cast
        /// gives null and the border has no style.
        /// </summary>
        private Border CreateBorder(string styleName)
        {
            return new Border()
            {
                Style = Resources[styleName] as Style
            };
        }

        private TextBlock CreateTextBlock(string textPropertyName, string styleName)
        {

            TextBlock tb = new TextBlock();

            Binding bindingForFormat = new Binding();
            bindingForFormat.Path = new PropertyPath(textPropertyName);

            tb.SetBinding(TextBlock.TextProperty, bindingForFormat);
            // Makes the Text and alignment paths resolve against this control's properties, not
            // the page's data context.
            tb.DataContext = this;
            tb.Style = Resources[styleName] as Style;

            Binding bindingForAlignment = new Binding();
            bindingForAlignment.Path = new PropertyPath("TextHorizontalAlignment");
            tb.SetBinding(TextBlock.HorizontalAlignmentProperty, bindingForAlignment); 
            return tb;
        }

        public string BadValuePrefix
        {
            get { return (string)GetValue(BadValuePrefixProperty); }
            // After storing the value, rebuilds the rear background binding so the new prefix
            // takes effect.
            set { SetValue(BadValuePrefixProperty, value);

            ResetRearBorderBackgroundBinding(rearBorderForLaterBorderBinding);
            }
        }


        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public string RearText
        {
            get { return (string)GetValue(RearTextProperty); }
            set { SetValue(RearTextProperty, value); }
        }

        public int DelayBeforeRear
        {
            get { return (int)GetValue(DelayBeforeRearProperty); }
            // Also copies the value into a private field alongside the dependency property.
            set { SetValue(DelayBeforeRearProperty, value); delayBeforeRear = value; }
        }
        
        public int DelayBeforeFront
        {
            get { return (int)GetValue(DelayBeforeFrontProperty); }
            set { SetValue(DelayBeforeFrontProperty, value); delayBeforeFront= value; }
        }

        public HorizontalAlignment TextHorizontalAlignment
        {
            get { return (HorizontalAlignment)GetValue(TextHorizontalAlignmentProperty); }
            set { SetValue(TextHorizontalAlignmentProperty, value); }
        }

        public void Flip()
        {
            // Queued on the dispatcher, so callers on any thread can ask for a flip. The flip
            // happens later, not before this method returns.
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                flipControl.Flip();
            });
            
        }
    }
}
