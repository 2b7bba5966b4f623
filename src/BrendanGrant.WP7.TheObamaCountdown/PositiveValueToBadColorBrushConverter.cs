/*
 * A one-way binding converter that colors a value by its text. Null gives white, text starting
 * with the configured prefix gives red, and anything else gives green.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;


namespace BrendanGrant.WP7.TheObamaCountdown {
    public class PositiveValueToBadColorBrushConverter : IValueConverter {

        Brush defaultBrush = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255));
        Brush badBrush = new SolidColorBrush(Color.FromArgb(255, 255, 0, 0));
        Brush goodBrush = new SolidColorBrush(Color.FromArgb(255, 0, 127, 0));
        /// <summary>
        /// The only constructor assigns IsBad, so this "+" default is always replaced.
        /// </summary>
        protected string IsBad = "+";

        public PositiveValueToBadColorBrushConverter(string isBad) {
            IsBad = isBad;
        }

        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            if (value == null) {
                return defaultBrush;
            }
            // With IsBad set to "+", the value "+0.3" gives red and "-0.3" gives green. An empty
            // prefix matches every string, so everything non-null would turn red.
            if (value.ToString().StartsWith(IsBad)) {
                return this.badBrush;
            }
            return this.goodBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture) {
            // Only one-way bindings are possible, because converting back always throws.
            throw new NotSupportedException();
        }

        #endregion
    }
}
