using System.Windows;
using System.Windows.Controls;

namespace BrendanGrant.WP7.TheObamaCountdown
{
    /// <summary>
    /// Axis and direction choices for a flip animation.
    /// </summary>
    public enum FlipAxis { Vertical, Horizontal }
    public enum FlipDirection { Forwards, Backwards }
}
