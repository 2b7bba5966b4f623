/*
 * Holds device, OS, app and report details as public properties and round-trips them as XML text.
 * Serialize writes the instance with XmlSerializer into memory and reads it back as a string, and
 * Deserialize turns such a string into a new instance.
 */
using System.IO;
using System.Xml.Serialization;

namespace BrendanGrant.WP7.Common.MobileServices.Common {
	public class DeviceInfo {

		public string CurrentCulture { get; set; }
		public string CurrentUICulture { get; set; }
		public string OSBuild { get; set; }
		public string OSVersionString { get; set; }

		public string DeviceName { get; set; }
		public string DeviceManufacturer { get; set; }
		public string DeviceHardwareVersion { get; set; }

		public long DeviceTotalMemory { get; set; }
		public string NetworkInterfaceType { get; set; }

		public bool IsMarketplaceDeployed { get; set; }

		public string AppAssemblyName { get; set; }
		public string AppAssemblyVersion { get; set; }

		public string ReportId { get; set; }
		public bool IsTrial { get; set; }
		public bool IsBeta { get; set; }

		/// <summary>
		/// XmlSerializer needs a public parameterless constructor to create instances.
		/// </summary>
		public DeviceInfo() { }

		public string Serialize() {
			XmlSerializer x = new XmlSerializer(typeof(DeviceInfo));
			MemoryStream ms = new MemoryStream();
			x.Serialize(ms, this);
			StreamReader sr = new StreamReader(ms);
			// Writing leaves the position at the end of the stream, so without this rewind
			// ReadToEnd would return an empty string.
			ms.Position = 0;
			return sr.ReadToEnd();
		}

		public static DeviceInfo Deserialize(string str) {
			XmlSerializer x = new XmlSerializer(typeof(DeviceInfo));
			StringReader sr = new StringReader(str);
			var newobj = x.Deserialize(sr);
			if (null != newobj) {
				return (DeviceInfo)newobj;
			}
			return null;
		}
	}
}
