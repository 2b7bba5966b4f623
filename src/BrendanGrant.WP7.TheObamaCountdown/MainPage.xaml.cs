/*
 * Code-behind for the main page. It listens to property changes on the shared App.ObjectModel,
 * registers four flipping text boxes with FlipManager, and handles the application bar's refresh,
 * data-source and about actions. The first application bar menu item acts as the refresh control
 * and is disabled while the model reports IsUpdating.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.ComponentModel;
using Microsoft.Phone.Shell;

using BrendanGrant.WP7.Common;
using BrendanGrant.WP7.Common.AboutPage;

namespace BrendanGrant.WP7.TheObamaCountdown {
    public partial class MainPage : PhoneApplicationPage {
        public MainPage() {
            InitializeComponent();

            INotifyPropertyChanged iNotify = App.ObjectModel;
            iNotify.PropertyChanged += new PropertyChangedEventHandler(iNotify_PropertyChanged);

            // Register replaces FlipManager's static array, so the most recently built page's
            // boxes are the ones that flip.
            FlipManager.Register(approvalRatingFlippingTextBox, 
                                 unemploymentRateFlippingTextBox, 
                                 gasPricesFlippingTextBox, 
                                 nationalDebtFlippingTextBox);
        }

        void iNotify_PropertyChanged(object sender, PropertyChangedEventArgs e) {
            // Only IsUpdating changes are handled. Each one updates the menu item and calls
            // FlipManager.Start, which starts the flip loop only on the first such change.
            if (e.PropertyName == "IsUpdating") {
                // The cast requires the first menu entry to be an ApplicationBarMenuItem,
                // otherwise it throws.
                ApplicationBarMenuItem button = (ApplicationBarMenuItem)this.ApplicationBar.MenuItems[0];
                button.IsEnabled = !App.ObjectModel.IsUpdating;
                FlipManager.Start();
            }
        }

        void ObjectModel_Refreshing(object sender, EventArgs e) {
            ApplicationBarMenuItem button = (ApplicationBarMenuItem)this.ApplicationBar.MenuItems[0];
            button.IsEnabled = false;
        }

        void ObjectModel_RefreshComplete(object sender, EventArgs e) {
            ApplicationBarMenuItem button = (ApplicationBarMenuItem)this.ApplicationBar.MenuItems[0];
            button.IsEnabled = true;
        }

        private void RefreshButton_Click(object sender, EventArgs e) {
            // Refresh is delegated to the shared model.
            App.ObjectModel.Refresh();
        }

        private void DataSourcesButton_Click(object sender, EventArgs e) {
            // Navigates by relative URI to the data sources page.
            this.NavigationService.Navigate(new Uri("/AboutDataSources.xaml", UriKind.Relative));
        }

        private void AboutButton_Click(object sender, EventArgs e) {
            // The callback fills AboutResources only when it is null, so a wrapper set earlier,
            // for example by AboutPageLoader.LoadData, is kept. In that case the document
            // locations given here go unused.
            AboutPage.Show(NavigationService, () => {
                if (AboutPage.AboutResources == null) {
                    AboutPage.AboutResources = new AboutPageResourcesWrapper() {
                        AppAuthor = AboutResources.AppAuthor,
                        AppCopyright = AboutResources.AppCopyright,
                        AppDescription = AboutResources.AppDescription,
                        AppFeedbackEmail = AboutResources.AppFeedbackEmail,
                        AppName = AboutResources.AppName,
                        AppFeedbackUrl = AboutResources.AppFeedbackUrl,
                        AppLegalLocation = "BrendanGrant.WP7.TheObamaCountdown.AboutPageDocs.Legal.xaml",
                        AppWhatsNewLocation = "BrendanGrant.WP7.TheObamaCountdown.AboutPageDocs.WhatsNew.xaml"
                    };
                }
            });
        }
    }
}
