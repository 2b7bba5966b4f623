/*
 * Checks library calls that need no page: the XPath string helpers, DeviceInfo serialization and
 * the bad-prefix brush converter. A second class joins the "phone" collection so the app exists
 * when the exception logger writes a report, which is then read back from isolated storage.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Media;
using BrendanGrant.WP7.Common.MobileServices;
using BrendanGrant.WP7.Common.MobileServices.Common;
using BrendanGrant.WP7.TheObamaCountdown;
using Xunit;

namespace BrendanGrant.WP7.Tests
{
    public class PublicCallTests
    {
        [Fact]
        public void XPathTools_CountAndTruncateSegmentsPastTheLeadingSlashes()
        {
            // Leading slashes are skipped before counting, while a trailing slash still adds a
            // segment: "a/b/" gives 3.
            Assert.Equal(3, "//html/body/div".GetXPathLengh());
            Assert.Equal(3, "a/b/".GetXPathLengh());
            // Truncation keeps the first n segments without the leading slash; asking for 5 of 3
            // returns all three.
            Assert.Equal("html/body", "/html/body/div".TruncateXPath(2));
            Assert.Equal("html/body/div", "/html/body/div".TruncateXPath(5));
        }

        [Fact]
        public void DeviceInfo_SurvivesASerializeRoundTrip()
        {
            // 512L << 20 is 536,870,912, a long value checking that the memory field survives the
            // round trip.
            var info = new DeviceInfo { DeviceName = "phone", DeviceTotalMemory = 512L << 20, IsTrial = true, ReportId = "r1" };
            DeviceInfo back = DeviceInfo.Deserialize(info.Serialize());
            Assert.Equal(new object[] { "phone", 512L << 20, true, "r1" }, new object[] { back.DeviceName, back.DeviceTotalMemory, back.IsTrial, back.ReportId });
        }

        [Fact]
        public void Converter_GivesWhiteForNothingRedForTheBadPrefixAndGreenOtherwise()
        {
            // "-" is the bad prefix: null gives white, "-20%" red, and "+ 5%", lacking the prefix,
            // green (0, 127, 0).
            var converter = new PositiveValueToBadColorBrushConverter("-");
            Func<object, Color> convert = value => ((SolidColorBrush)converter.Convert(value, typeof(Brush), null, null)).Color;
            Assert.Equal(Color.FromArgb(255, 255, 255, 255), convert(null));
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), convert("-20%"));
            Assert.Equal(Color.FromArgb(255, 0, 127, 0), convert("+ 5%"));
        }
    }

    [Collection("phone")]
    public class MobileServicesTests
    {
        /// <summary>
        /// Taking the fixture makes xUnit start the shared app before any test here logs.
        /// </summary>
        public MobileServicesTests(PhoneFixture phone)
        {
        }

        [Fact]
        public void ExceptionLogger_KeepsAReportWithTheDeviceInfoAndTheException()
        {
            ExceptionLogger.Log(new InvalidOperationException("tile flip failed"));

            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Single fails if no report, or more than one, holds this message.
                string report = store.GetFileNames("ExceptionReports/*")
                    .Select(name => new StreamReader(store.OpenFile("ExceptionReports/" + name, FileMode.Open)).ReadToEnd())
                    .Single(text => text.Contains("tile flip failed"));
                Assert.Contains("System.InvalidOperationException: tile flip failed", report);
                // The report opens with serialized DeviceInfo XML; cutting just past its closing
                // tag leaves only that part to deserialize.
                DeviceInfo info = DeviceInfo.Deserialize(report.Substring(0, report.IndexOf("</DeviceInfo>") + "</DeviceInfo>".Length));
                Assert.Equal("BrendanGrant.WP7.TheObamaCountdown", info.AppAssemblyName);
                Assert.Equal("1.2.0.0", info.AppAssemblyVersion);
                Assert.Equal(Environment.MachineName, info.DeviceName);
                Assert.NotEmpty(info.ReportId);
            }
        }
    }
}
