/*
 * Holds an app's about-page text as a plain object that XmlSerializer can handle, turns it to and
 * from an XML string for settings storage, and loads loose XAML resources from the running app's
 * assembly. The two DependencyObject properties are left out of the XML and are filled from the
 * location strings instead.
 */
using System.Windows;
using System.Xml.Serialization;
using System;
using System.IO;
using System.Windows.Markup;
using System.IO.IsolatedStorage;

namespace BrendanGrant.WP7.Common.AboutPage
{
    public class AboutPageResourcesWrapper
    {   
        public string AppName { get; set; }
        public string AppAuthor { get; set; }
        public string AppCopyright { get; set; }
        public string AppFeedbackUrl { get; set; }
        public string AppFeedbackEmail { get; set; }
        public string AppDescription { get; set; }

        [XmlIgnore]
        public DependencyObject AppLegal { get; set; }
        [XmlIgnore]
        public DependencyObject AppWhatsNew { get; set; }
        
        public string AppLegalLocation { get; set; }
        public string AppWhatsNewLocation { get; set; }

        public static DependencyObject LoadXaml(string xamlName)
        {
            // Looks in the running app's assembly, so xamlName must be a manifest resource name
            // there; a name that matches nothing gives a null stream, which StreamReader rejects.
            var resourceStream = Application.Current.GetType().Assembly.GetManifestResourceStream(xamlName);

            using (var reader = new StreamReader(resourceStream))
            {
                // Returns null when the XAML root is not a DependencyObject.
                return XamlReader.Load(reader.ReadToEnd()) as DependencyObject;
            }
        }

        internal static AboutPageResourcesWrapper Deserialize(string fileContent)
        {
            var serializer = new XmlSerializer(typeof (AboutPageResourcesWrapper));
            var textReader = new StringReader(fileContent);

            return (AboutPageResourcesWrapper) serializer.Deserialize(textReader);
        }

        internal static string Serialize(AboutPageResourcesWrapper item)
        {
            try
            {
                var serializer = new XmlSerializer(typeof (AboutPageResourcesWrapper));
                var textWriter = new StringWriter();

                serializer.Serialize(textWriter, item);

                return textWriter.GetStringBuilder().ToString();
            }
            catch (Exception)
            {
            }

            // Any serialization failure ends here with an empty string.
            return string.Empty;

        }
    }
}
