/*
 * Shows an about page for the running app. Show runs a caller's loader that fills the static
 * AboutResources, saves it as XML in application settings, then navigates to this page. The
 * constructor uses the static, or rebuilds it from that saved XML when it is null, then loads the
 * legal and what's-new XAML and fills the page. The tap and click handlers hand off to the review,
 * email and browser tasks.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using BrendanGrant.WP7.Common.AboutPage;
using Microsoft.Phone.Controls;

namespace BrendanGrant.WP7.Common.AboutPage
{
    public partial class AboutPage : PhoneApplicationPage
    {
        public static AboutPageResourcesWrapper AboutResources;

        public static void Show(NavigationService navigationService, Action loadResources)
        {
            // The loader must assign AboutResources before the save below, because the save
            // serializes whatever the field holds at that moment.
            loadResources.Invoke();

            IsolatedStorageSettings.ApplicationSettings["AboutPage_SettingsResources"]= AboutPageResourcesWrapper.Serialize(AboutResources);
            IsolatedStorageSettings.ApplicationSettings.Save();
            
            // Saving comes before navigating so that the constructor can rebuild AboutResources
            // from settings if the static is null by then.
            navigationService.Navigate(new Uri("/BrendanGrant.WP7.Common.AboutPage;component/AboutPage.xaml", UriKind.Relative));
        }

        public AboutPage()
        {
            if (AboutResources == null)
            {
                // The settings indexer throws if the key was never stored, so Show must have run
                // at least once before this path is reached.
                AboutResources = AboutPageResourcesWrapper.Deserialize(
                     IsolatedStorageSettings.ApplicationSettings["AboutPage_SettingsResources"].ToString());
            }

            // The XAML content is marked XmlIgnore and never survives the XML round trip, so it is
            // loaded again from its resource names on every construction.
            AboutResources.AppLegal = AboutPageResourcesWrapper.LoadXaml(AboutResources.AppLegalLocation);
            AboutResources.AppWhatsNew = AboutPageResourcesWrapper.LoadXaml(AboutResources.AppWhatsNewLocation);

            InitializeComponent();

            versionTextBlock.Text = string.Format(AboutResourcesTemplates.VersionTemplate, 
                                                  AboutCommon.GetVersion());
          
            feedbackTextBlock.Text = string.Format(AboutResourcesTemplates.FeedbackTemplate, 
                                                  AboutResources.AppFeedbackEmail);

            // The feedback tap handler reads the address back from this Tag rather than from
            // AboutResources.
            feedbackTextBlock.Tag = AboutResources.AppFeedbackEmail;
            legalPivot.Content = AboutResources.AppLegal;
            whatsNewPivot.Content = AboutResources.AppWhatsNew;
            
        }

        private void appUrl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var link = (TextBlock)sender;
            AboutCommon.LaunchSupportWebsite(link.Tag.ToString());
        }

        private void reviewAppTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AboutCommon.KickOffReview();
        }
        
        private void feedbackTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var emailAddress = (TextBlock)sender;
            AboutCommon.EmailFeedback(emailAddress.Tag.ToString(), AboutResources.AppName);
        }

        private void reviewLink_Click(object sender, RoutedEventArgs e)
        {
            AboutCommon.KickOffReview();
        }

        private void feedbackLink_Click(object sender, RoutedEventArgs e)
        {
            var emailAddress = (HyperlinkButton)sender;
            AboutCommon.EmailFeedback(emailAddress.Tag.ToString(), AboutResources.AppName);

        }

        private void legalWebBrowser_Navigating(object sender, NavigatingEventArgs e)
        {
            // Cancels navigation inside the embedded browser and opens the same address in the
            // phone's browser instead.
            e.Cancel = true;
            var url = new Microsoft.Phone.Tasks.WebBrowserTask();

            url.URL = e.Uri.ToString();
            url.Show();
        }
    }
}
