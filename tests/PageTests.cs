/*
 * Drives the app's pages through the shared PhoneFixture, which runs every assertion on the UI
 * dispatcher via phone.Ui against the live root frame. One test instead starts the PhoneHost
 * process and checks the text screen dump it prints. The constructor waits until the model holds
 * the figures that the fixture's served pages give, so tile checks see settled values. Tests that
 * open a page from the menu go back in a finally block, because every test in the "phone"
 * collection shares one app and the next one expects the main page.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using BrendanGrant.WP7.Common.AboutPage;
using BrendanGrant.WP7.TheObamaCountdown;
using Microsoft.Phone.Controls;
using Xunit;

namespace BrendanGrant.WP7.Tests
{
    /// <summary>
    /// The start, the main page's tiles, the About page and the data sources page, as the host
    /// and the app's menu open them.
    /// </summary>
    [Collection("phone")]
    public class PageTests
    {
        /// <summary>
        /// Component path of the About page in the shared library's assembly; it is compared with
        /// RootFrame.CurrentSource and used to navigate straight to the page.
        /// </summary>
        const string AboutPageUri = "/BrendanGrant.WP7.Common.AboutPage;component/AboutPage.xaml";
        readonly PhoneFixture phone;

        public PageTests(PhoneFixture phone)
        {
            this.phone = phone;
            // WaitForCanonicalFigures polls up to 300 times, 50 ms apart (about 15 s), and fails
            // with "timed out" if the figures never match or IsUpdating stays true.
            phone.WaitForCanonicalFigures();
        }

        [Fact]
        public void Host_StartsTheAppOnTheMainPageWithTheFetchedFigures()
        {
            // The host runs as its own dotnet process, so its start-up path is tested apart from
            // the fixture's app; commands go to its standard input and the screen comes back on
            // its output.
            var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "PhoneHost.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            // Passes the fixture's site server as the proxy, so the host is pointed at the same
            // pages the in-process app reads.
            start.Environment["http_proxy"] = phone.Proxy;
            // A fresh data directory gives the host an empty store of its own, separate from the
            // one the fixture set for this process.
            start.Environment["XDG_DATA_HOME"] = Directory.CreateTempSubdirectory("wp7-host").FullName;
            using (Process host = Process.Start(start))
            {
                // The whole script is written and input closed before reading, so the host reaches
                // "close" and exits and ReadToEnd can return.
                host.StandardInput.Write("wait 4\nscreen\nclose\n");
                host.StandardInput.Close();
                string screen = host.StandardOutput.ReadToEnd();
                host.WaitForExit();

                Assert.Contains("[/MainPage.xaml]\n\"THE OBAMA COUNTDOWN\"", screen);
                Assert.Contains("\"Out of office (?)\"", screen);
                // The optional "(hidden) " groups let the dump pass whichever face is currently
                // hidden, while still requiring the red rear background beside "-20%".
                Assert.Matches("\"approval rating\"\n(\\(hidden\\) )?\"45%\"\n(\\(hidden\\) )?background #FFFF0000\n  (\\(hidden\\) )?\"-20%\"", screen);
                Assert.Contains("menu: refresh, data sources, about", screen);
            }
        }

        /// <summary>
        /// Looks the tile up on the page, then finds "flipControl" in the tile's own name scope; a
        /// missing name or other type ends in a cast or null exception.
        /// </summary>
        static Flipper FlipperOf(PhoneApplicationPage page, string tile)
        {
            return (Flipper)((FlippingTextBox)page.FindName(tile)).FindName("flipControl");
        }

        static Color RearColor(Flipper flipper)
        {
            // Expects the rear content to be a Grid whose first child is a Border painted with a
            // SolidColorBrush; another layout throws on a cast.
            return ((SolidColorBrush)((Border)((Grid)flipper.RearContent).Children[0]).Background).Color;
        }

        [Fact]
        public void Tiles_ShowTheModelsFiguresWithRearColoursByTheirBadPrefix()
        {
            phone.Ui(() =>
            {
                var approval = (FlippingTextBox)phone.Page.FindName("approvalRatingFlippingTextBox");
                Assert.Equal("45%", approval.Text);
                Assert.Equal("-20%", approval.RearText);
                Assert.Equal("-20%", ((TextBlock)((Border)((Grid)FlipperOf(phone.Page, "approvalRatingFlippingTextBox").RearContent).Children[0]).Child).Text);
                // Rear colours follow the bad-prefix rule: "-20%" starts with "-" and gives red
                // (255, 0, 0), the unemployment tile gives green (0, 127, 0).
                Assert.Equal(Color.FromArgb(255, 255, 0, 0), RearColor(FlipperOf(phone.Page, "approvalRatingFlippingTextBox")));
                Assert.Equal(Color.FromArgb(255, 0, 127, 0), RearColor(FlipperOf(phone.Page, "unemploymentRateFlippingTextBox")));
                Assert.Equal(Color.FromArgb(255, 255, 0, 0), RearColor(FlipperOf(phone.Page, "gasPricesFlippingTextBox")));
                Assert.Equal("$3.052", ((FlippingTextBox)phone.Page.FindName("gasPricesFlippingTextBox")).Text);
            });
        }

        [Fact]
        public void Flip_TurnsTheTileOverToItsOtherFace()
        {
            phone.Ui(() =>
            {
                Flipper flipper = FlipperOf(phone.Page, "nationalDebtFlippingTextBox");
                // The starting face and angle are read first, so the test holds whichever face an
                // earlier test left showing.
                bool rearWasShown = flipper.RearContent.Visibility == Visibility.Visible;
                double angle = ((PlaneProjection)flipper.Projection).RotationX;
                flipper.Flip();
                Assert.Equal(rearWasShown ? Visibility.Collapsed : Visibility.Visible, flipper.RearContent.Visibility);
                Assert.Equal(rearWasShown ? Visibility.Visible : Visibility.Collapsed, flipper.FrontContent.Visibility);
                // One flip adds 180 to RotationX, e.g. 0 becomes 180 and 180 becomes 360.
                Assert.Equal(angle + 180, ((PlaneProjection)flipper.Projection).RotationX);
            });
        }

        [Fact]
        public void AboutMenu_OpensTheAboutPageWithTheAppsFieldsAndDocuments()
        {
            // Menu raises the click of the single menu item with this text; Single throws if there
            // is none or more than one.
            phone.Menu("about");
            try
            {
                phone.Ui(() =>
                {
                    Assert.Equal(AboutPageUri, phone.App.RootFrame.CurrentSource.OriginalString);
                    PhoneApplicationPage about = phone.Page;
                    Assert.Equal("version 1.2.0.0", ((TextBlock)about.FindName("versionTextBlock")).Text);
                    Assert.Equal("send feedback to feedback@example.com", ((TextBlock)about.FindName("feedbackTextBlock")).Text);
                    Assert.Equal("http://www.example.com/support", ((TextBlock)about.FindName("appUrl")).Tag);
                    Assert.Equal("The Obama Countdown", ((Pivot)((Grid)about.Content).Children[0]).Title);
                    var legal = (PivotItem)about.FindName("legalPivot");
                    Assert.Equal("legal", legal.Header);
                    Assert.StartsWith("The figures are read", ((TextBlock)((StackPanel)legal.Content).Children[0]).Text);
                    Assert.IsType<StackPanel>(((PivotItem)about.FindName("whatsNewPivot")).Content);
                });
            }
            finally
            {
                // Going back even after a failed assertion keeps the rest of the collection on the
                // main page.
                phone.Ui(() => phone.App.RootFrame.GoBack());
            }
        }

        [Fact]
        public void AboutPageTaps_LaunchTheEmailTheReviewAndTheBrowser()
        {
            phone.Menu("about");
            try
            {
                // Marks the end of the output so far, so only what these taps print is compared,
                // whatever earlier tests wrote.
                int mark = phone.Output.Length;
                phone.Ui(() =>
                {
                    // The tap order fixes the order of the expected lines: e-mail, then review,
                    // then browser.
                    foreach (string name in new[] { "feedbackTextBlock", "reviewAppTextBlock", "appUrl" })
                    {
                        ((UIElement)phone.Page.FindName(name)).RaiseMouseLeftButtonDown();
                    }
                });
                Assert.Equal(
                    "[e-mail] to: feedback@example.com; subject: Feedback on The Obama Countdown; body: My feedback on The Obama Countdown:\n"
                    + "[marketplace review] BrendanGrant.WP7.TheObamaCountdown\n"
                    + "[browser] http://www.example.com/support\n",
                    phone.Output.Substring(mark));
            }
            finally
            {
                phone.Ui(() => phone.App.RootFrame.GoBack());
            }
        }

        [Fact]
        public void AboutPage_IsRebuiltFromIsolatedStorageAfterTombstoning()
        {
            phone.Menu("about");
            // Opening and leaving the page once gives it the chance to write its resources before
            // the in-memory copies are dropped below.
            phone.Ui(() => phone.App.RootFrame.GoBack());
            AboutPage.AboutResources = null;
            // With the static resources nulled and a new settings object in place, only what was
            // written to isolated storage can refill the page.
            IsolatedStorageSettings.ApplicationSettings = new IsolatedStorageSettings();
            try
            {
                phone.Ui(() =>
                {
                    // Navigates by URI rather than the menu, as reactivation would, so the menu
                    // handler cannot supply the resources.
                    phone.App.RootFrame.Navigate(new Uri(AboutPageUri, UriKind.Relative));
                    Assert.Equal("send feedback to feedback@example.com", ((TextBlock)phone.Page.FindName("feedbackTextBlock")).Text);
                    Assert.Equal("The Obama Countdown", AboutPage.AboutResources.AppName);
                    Assert.IsType<StackPanel>(((PivotItem)phone.Page.FindName("legalPivot")).Content);
                });
            }
            finally
            {
                phone.Ui(() => phone.App.RootFrame.GoBack());
            }
        }

        [Fact]
        public void DataSourcesMenu_OpensTheDataSourcesPage()
        {
            phone.Menu("data sources");
            try
            {
                phone.Ui(() =>
                {
                    Assert.IsType<AboutDataSources>(phone.Page);
                    // Cast<TextBlock> needs every child of the page's StackPanel to be a
                    // TextBlock, otherwise it throws.
                    Assert.Contains(((StackPanel)phone.Page.Content).Children.Cast<TextBlock>(), t => t.Text.StartsWith("Gas price:"));
                });
            }
            finally
            {
                phone.Ui(() => phone.App.RootFrame.GoBack());
            }
        }
    }
}
