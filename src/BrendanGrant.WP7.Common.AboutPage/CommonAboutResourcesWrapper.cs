/*
 * Exposes two static sources of about text: one shared CommonAboutResources instance created when
 * the type is first used, and the about page's current app-specific resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using BrendanGrant.WP7.Common.AboutPage;

namespace BrendanGrant.WP7.Common.AboutPage
{
    public class CommonAboutResourcesWrapper
    {
        public static CommonAboutResources m_Resource = new CommonAboutResources();

        public CommonAboutResourcesWrapper()
        {
        }

        public static CommonAboutResources AboutResources
        {
            get
            {
                return m_Resource;
            }
        }

        public static AboutPageResourcesWrapper AppSpecificResources
        {
            get
            {
                // Reads the field afresh on each get, so it is null until Show or the page
                // constructor sets it.
                return AboutPage.AboutResources;
            }
        }
    }
}
