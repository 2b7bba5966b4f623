using System;
using System.Reflection;
using System.Windows;
using Microsoft.Phone.Tasks;

namespace BrendanGrant.WP7.Common.AboutPage
{
    public class AboutCommon
    {
        /// <summary>
        /// Get the app's version number
        /// </summary>
        /// <returns>The version number of the app's assembly</returns>
        internal static string GetVersion()
        {
            // Reads the assembly of the running app, as LoadXaml does, not this library's.
            Assembly parentApp = Application.Current.GetType().Assembly;
            var appPackage = new AssemblyName(parentApp.FullName);
            Version appVersion = appPackage.Version;
            return appVersion.ToString();
        }

        /// <summary>
        /// Kick off a user review
        /// </summary>
        public static void KickOffReview()
        {
            var reviewTask = new MarketplaceReviewTask();
            reviewTask.Show();
        }

        /// <summary>
        /// Kick off a feedback email form with pre-populated fields.
        /// </summary>
        /// <param name="supportEmailAddress"></param>
        /// <param name="appName"></param>
        internal static void EmailFeedback(string supportEmailAddress, string appName)
        {
            var email = new EmailComposeTask();

            email.To = supportEmailAddress;
            // Both templates must contain a {0} placeholder, which receives the app name; if a
            // template lacks one, the name is left out.
            email.Subject = string.Format(AboutResourcesTemplates.EmailSubjectTemplate, appName);
            email.Body = string.Format(AboutResourcesTemplates.EmailBodyTemplate, appName);

            email.Show();
        }

        /// <summary>
        /// Launch Support Website
        /// </summary>
        /// <param name="supportUrl"></param>
        internal static void LaunchSupportWebsite(string supportUrl)
        {
            var url = new WebBrowserTask();
            
            // WebBrowserTask.Show needs a valid absolute address here.
            url.URL = supportUrl;
            url.Show();
        }
    }
}
