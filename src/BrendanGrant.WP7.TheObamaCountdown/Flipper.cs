using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace BrendanGrant.WP7.TheObamaCountdown
{
    /// <summary>
    /// Axis and direction choices for a flip animation.
    /// </summary>
    public enum FlipAxis { Vertical, Horizontal }
    public enum FlipDirection { Forwards, Backwards }

    /// <summary>
    /// Shows one of two faces. Flip turns the control half a turn on its plane projection and
    /// shows the other face when the turn ends. The rear face must be pre-rotated half a turn about
    /// the same axis, so it reads upright once the control has turned over.
    /// </summary>
    public class Flipper : Grid
    {
        PlaneProjection projection = new PlaneProjection();
        UIElement frontContent;
        UIElement rearContent;
        bool showingRear;

        public Flipper()
        {
            // About the X axis unless told otherwise, to match the rear face's RotationX.
            FlipAxis = FlipAxis.Horizontal;
            Projection = projection;
        }

        /// <summary>
        /// Horizontal turns about the X axis, Vertical about the Y axis.
        /// </summary>
        public FlipAxis FlipAxis { get; set; }
        public FlipDirection FlipDirection { get; set; }

        public UIElement FrontContent
        {
            get { return frontContent; }
            set { frontContent = SetFace(frontContent, value, !showingRear); }
        }

        public UIElement RearContent
        {
            get { return rearContent; }
            set { rearContent = SetFace(rearContent, value, showingRear); }
        }

        UIElement SetFace(UIElement oldFace, UIElement newFace, bool visible)
        {
            Children.Remove(oldFace);
            newFace.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            Children.Add(newFace);
            return newFace;
        }

        public void Flip()
        {
            string property = FlipAxis == FlipAxis.Horizontal ? "RotationX" : "RotationY";
            double angle = FlipAxis == FlipAxis.Horizontal ? projection.RotationX : projection.RotationY;

            var animation = new DoubleAnimation();
            animation.To = angle + (FlipDirection == FlipDirection.Forwards ? 180 : -180);
            Storyboard.SetTarget(animation, projection);
            Storyboard.SetTargetProperty(animation, new PropertyPath(property));

            var storyboard = new Storyboard();
            storyboard.Children.Add(animation);
            storyboard.Completed += (sender, e) =>
            {
                showingRear = !showingRear;
                frontContent.Visibility = showingRear ? Visibility.Collapsed : Visibility.Visible;
                rearContent.Visibility = showingRear ? Visibility.Visible : Visibility.Collapsed;
            };
            storyboard.Begin();
        }
    }
}
