/*
 * XML-serializable descriptions of data sources: each source holds a URL, a MaxLength string and a
 * list of items, and each item holds a description, a name and an XPath. Static helpers turn
 * arrays of sources into XML text and back.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using System.IO;

namespace BrendanGrant.WP7.TheObamaCountdown {
    public class DataSource {
        public DataSource() { }

        /// <summary>
        /// The params items are copied into a new list, so calling with no items gives an empty
        /// list.
        /// </summary>
        public DataSource(Uri uri, params DataItem[] items) {
            this.Url = uri;
            this.Items = new List<DataItem>(items);
        }

        /// <summary>
        /// Url is left out of the XML, and UrlString carries it as text instead.
        /// </summary>
        [XmlIgnore]
        public Uri Url { get; set; }

        /// <summary>
        /// Url must be set before serializing, since the getter dereferences it. The setter needs
        /// an absolute URI string, because new Uri(string) rejects relative ones.
        /// </summary>
        public string UrlString {
            get { return this.Url.ToString(); }
            set { this.Url = new Uri(value); }
        }

        public string MaxLength { get; set; }

        public List<DataItem> Items { get; set; }


        #region Init
        /// <summary>
        /// The root element is an array of DataSource, and parse errors propagate to the caller.
        /// </summary>
        internal static DataSource[] DeserializeList(string fileContent) {
            XmlSerializer serializer = new XmlSerializer(typeof(DataSource[]));
            StringReader stringReader = new StringReader(fileContent);
            return (DataSource[])serializer.Deserialize(stringReader);
        }

        /// <summary>
        /// Failures are passed to Logger.LogException and an empty string is returned, so an empty
        /// result means the serialization failed.
        /// </summary>
        internal static string SerializeList(DataSource[] items) {
            try {
                XmlSerializer serializer = new XmlSerializer(typeof(DataSource[]));
                StringWriter stringWriter = new StringWriter();
                serializer.Serialize(stringWriter, items);
                return stringWriter.GetStringBuilder().ToString();
            } catch (Exception ex) {
                Logger.LogException(ex);
            }
            return string.Empty;
        }
        #endregion

    }

    public class DataItem {
        public DataItem() { }

        public DataItem(string description, string name, string xPath) {
            this.Description = description;
            this.Name = name;
            this.XPath = xPath;
        }

        public string Description { get; set; }
        public string Name { get; set; }
        public string XPath { get; set; }

    }

}
