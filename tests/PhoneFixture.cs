using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using BrendanGrant.WP7.TheObamaCountdown;
using DataSites;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

namespace BrendanGrant.WP7.Tests
{
    /// <summary>
    /// Starts the app as the phone host does (App, Launching, /MainPage.xaml) against a copy of the
    /// site stand-in's pages, in an isolated store of its own, and keeps what the app prints.
    /// </summary>
    public sealed class PhoneFixture
    {
        public readonly string Pages = Directory.CreateTempSubdirectory("wp7-pages").FullName;
        public readonly string Proxy;
        public App App;
        readonly string originalPages;
        readonly StringWriter text = new StringWriter();
        readonly TextWriter output;

        public PhoneFixture()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateTempSubdirectory("wp7-store").FullName);
            string root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs", "DataSites", "pages")))
            {
                root = Path.GetDirectoryName(root.TrimEnd('/'));
            }
            originalPages = Path.Combine(root, "stubs", "DataSites", "pages");
            RestorePages();
            Proxy = "http://" + SiteServer.Start(Pages, 0).LocalEndpoint;
            WebRequest.DefaultWebProxy = new WebProxy(Proxy);
            output = TextWriter.Synchronized(text);
            Console.SetOut(output);

            Ui(() =>
            {
                App = new App();
                PhoneApplicationService.Current.RaiseLaunching();
                App.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
            });
        }

        public PhoneApplicationPage Page
        {
            get { return Ui(() => (PhoneApplicationPage)App.RootFrame.Content); }
        }

        /// <summary>
        /// All that the app has printed so far: message boxes, launched tasks, served requests.
        /// </summary>
        public string Output
        {
            get
            {
                lock (output)
                {
                    return text.ToString();
                }
            }
        }

        public void Ui(Action action)
        {
            Deployment.Current.Dispatcher.Invoke(action);
        }

        public T Ui<T>(Func<T> function)
        {
            T result = default(T);
            Ui(() => { result = function(); });
            return result;
        }

        public void WaitFor(Func<bool> condition)
        {
            for (int tries = 0; tries < 300 && !Ui(condition); tries++)
            {
                Thread.Sleep(50);
            }
            Assert.True(Ui(condition), "timed out");
        }

        public void Menu(string text)
        {
            Ui(() => Page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Single(i => i.Text == text).RaiseClick());
        }

        public void EditPage(string host, string oldText, string newText)
        {
            string page = Path.Combine(Pages, host + ".html");
            File.WriteAllText(page, File.ReadAllText(page).Replace(oldText, newText));
        }

        public void RestorePages()
        {
            foreach (string page in Directory.GetFiles(originalPages))
            {
                File.Copy(page, Path.Combine(Pages, Path.GetFileName(page)), true);
            }
        }

        /// <summary>
        /// Waits until the sites have answered count requests since mark, and the app has handled
        /// the answers.
        /// </summary>
        public void WaitForRequests(int mark, int count)
        {
            WaitFor(() => Output.Substring(mark).Split('\n').Count(l => l.StartsWith("200 OK") || l.StartsWith("404")) >= count);
            Thread.Sleep(500);
            Ui(() => { });
        }

        /// <summary>
        /// The figures that the canonical pages give, once they have all arrived.
        /// </summary>
        public void WaitForCanonicalFigures()
        {
            WaitFor(() => App.ObjectModel.ApprovalRating == "45%" && App.ObjectModel.UnemploymentRate == "4.6%"
                && App.ObjectModel.GasPrices == "$3.052" && App.ObjectModel.NationalDebtLastDate == new DateTime(2026, 12, 11)
                && !App.ObjectModel.IsUpdating);
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}
