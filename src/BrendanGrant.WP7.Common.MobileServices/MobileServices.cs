using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using BrendanGrant.WP7.Common.MobileServices.Common;
using Microsoft.Phone.Info;

namespace BrendanGrant.WP7.Common.MobileServices {
	/// <summary>
	/// Holds the session's snapshot of the app and the device, which each exception report
	/// carries. Fields that the phone cannot tell here keep their defaults.
	/// </summary>
	public static class MobileServices {
		internal static DeviceInfo Session { get; private set; }

		public static void Start() {
			Session = TakeSnapshot();
		}

		internal static DeviceInfo TakeSnapshot() {
			AssemblyName app = Application.Current.GetType().Assembly.GetName();
			return new DeviceInfo {
				ReportId = Guid.NewGuid().ToString(),
				AppAssemblyName = app.Name,
				AppAssemblyVersion = app.Version.ToString(),
				CurrentCulture = CultureInfo.CurrentCulture.Name,
				CurrentUICulture = CultureInfo.CurrentUICulture.Name,
				OSVersionString = Environment.OSVersion.VersionString,
				OSBuild = Environment.OSVersion.Version.Build.ToString(),
				DeviceName = (string)DeviceExtendedProperties.GetValue("DeviceName"),
				DeviceManufacturer = (string)DeviceExtendedProperties.GetValue("DeviceManufacturer"),
				DeviceHardwareVersion = (string)DeviceExtendedProperties.GetValue("DeviceHardwareVersion"),
				DeviceTotalMemory = (long)DeviceExtendedProperties.GetValue("DeviceTotalMemory")
			};
		}
	}
}
