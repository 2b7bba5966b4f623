using System;
using System.IO;
using System.IO.IsolatedStorage;
using BrendanGrant.WP7.Common.MobileServices.Common;

namespace BrendanGrant.WP7.Common.MobileServices {
	/// <summary>
	/// Keeps one report a logged exception in the app's isolated store: the session's DeviceInfo
	/// XML, then the exception. Nothing is sent anywhere.
	/// </summary>
	public static class ExceptionLogger {
		const string ReportFolder = "ExceptionReports";

		public static void Log(Exception ex) {
			// The model can log before Launching has started the services.
			DeviceInfo info = MobileServices.Session ?? MobileServices.TakeSnapshot();
			using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication()) {
				store.CreateDirectory(ReportFolder);
				string name = string.Format("{0}/{1:yyyyMMddHHmmssfff}-{2}.txt", ReportFolder, DateTime.UtcNow, Guid.NewGuid());
				using (var writer = new StreamWriter(store.CreateFile(name))) {
					writer.WriteLine(info.Serialize());
					writer.WriteLine(ex);
				}
			}
		}
	}
}
