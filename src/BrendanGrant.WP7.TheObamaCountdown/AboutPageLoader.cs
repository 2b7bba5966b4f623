/*
 * Builds the about-page resource set from the app's string resources and two XAML documents, then
 * stores it in the shared static AboutPage.AboutResources.
 */
using BrendanGrant.WP7.Common.AboutPage;

namespace BrendanGrant.WP7.TheObamaCountdown {
    public static class AboutPageLoader {
        public static void LoadData() {
            // Legal and WhatsNew documents go through LoadXaml now, by embedded resource name,
            // where MainPage passes only the names as locations.
            var aboutResources = new AboutPageResourcesWrapper() {
                AppAuthor = AboutResources.AppAuthor,
                AppCopyright = AboutResources.AppCopyright,
                AppDescription = AboutResources.AppDescription,
                AppFeedbackEmail = AboutResources.AppFeedbackEmail,
                AppName = AboutResources.AppName,
                AppFeedbackUrl = AboutResources.AppFeedbackUrl,

                AppLegal = AboutPageResourcesWrapper.LoadXaml("BrendanGrant.WP7.TheObamaCountdown.AboutPageDocs.Legal.xaml"),
                AppWhatsNew = AboutPageResourcesWrapper.LoadXaml("BrendanGrant.WP7.TheObamaCountdown.AboutPageDocs.WhatsNew.xaml")
            };
            // Once this is set, MainPage's About handler keeps it, because that handler builds its
            // own wrapper only when AboutResources is null.
            AboutPage.AboutResources = aboutResources;
        }
    }
}
