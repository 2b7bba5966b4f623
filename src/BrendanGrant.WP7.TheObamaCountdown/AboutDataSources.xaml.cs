/*
 * Code-behind for a phone page whose constructor only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace BrendanGrant.WP7.TheObamaCountdown {
    public partial class AboutDataSources : PhoneApplicationPage {
        public AboutDataSources() {
            InitializeComponent();
        }
    }
}
