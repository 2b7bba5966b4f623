/*
 * Drives the countdown model through the shared PhoneFixture: figures and deltas after start,
 * refresh from the menu, update-error message boxes, the debt ticker, and the values saved on
 * deactivation. xUnit builds a new instance for each test, so the constructor waits for the
 * canonical figures before every test. Tests that alter the served pages restore them in finally,
 * and some also refresh and wait again. Console checks read only the output after a mark taken
 * before the action, because Output keeps growing across tests.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using BrendanGrant.WP7.TheObamaCountdown;
using Microsoft.Phone.Shell;
using Xunit;

namespace BrendanGrant.WP7.Tests
{
    /// <summary>
    /// The figures, refresh, update errors, the debt ticker and the last values, through the app's
    /// model as App and the main page's menu drive it.
    /// </summary>
    [Collection("phone")]
    public class CountdownModelTests
    {
        readonly PhoneFixture phone;

        public CountdownModelTests(PhoneFixture phone)
        {
            this.phone = phone;
            phone.WaitForCanonicalFigures();
        }

        [Fact]
        public void Start_FetchesTheFourFiguresWithTheirDeltas()
        {
            CountdownObjectModel model = App.ObjectModel;
            // The rating delta is the shown figure minus a fixed earlier one: -20% at 45% here and
            // -13% at 52% in the refresh test both put that figure at 65%.
            Assert.Equal("-20%", model.ApprovalRatingDelta);
            Assert.Equal("-3.2%", model.UnemploymentRateDelta);
            Assert.Equal("+ $1.21", model.GasPricesDelta);
            // The debt keeps ticking, so only its leading digits are checked, once the ticker has
            // produced them.
            phone.WaitFor(() => model.NationalDebt.StartsWith("$38,4") && model.NationalDebtDelta.StartsWith("+ $27,"));
        }

        [Fact]
        public void Refresh_DisablesItsMenuItemWhileUpdatingAndReadsThePagesAgain()
        {
            var states = new List<string>();
            PropertyChangedEventHandler record = (sender, e) =>
            {
                if (e.PropertyName == "IsUpdating")
                {
                    // Read inside the handler, so each entry pairs the model's flag with the first
                    // menu item's state at the moment of the change.
                    var item = (ApplicationBarMenuItem)phone.Page.ApplicationBar.MenuItems[0];
                    states.Add(App.ObjectModel.IsUpdating + "/" + item.IsEnabled);
                }
            };
            phone.Ui(() => App.ObjectModel.PropertyChanged += record);
            phone.EditPage("www.rasmussenreports.com", "<td>45%</td>", "<td>52%</td>");
            try
            {
                phone.Menu("refresh");
                phone.WaitFor(() => App.ObjectModel.ApprovalRating == "52%" && !App.ObjectModel.IsUpdating);
                Assert.Equal("-13%", App.ObjectModel.ApprovalRatingDelta);
                // Disabled while updating and enabled again afterwards: True/False, then
                // False/True.
                Assert.Equal(new[] { "True/False", "False/True" }, phone.Ui(() => states.ToArray()));
            }
            finally
            {
                phone.Ui(() => App.ObjectModel.PropertyChanged -= record);
                phone.RestorePages();
                // Refreshing with the restored pages brings back the figures that later tests
                // expect.
                phone.Menu("refresh");
                phone.WaitForCanonicalFigures();
            }
        }

        [Fact]
        public void Refresh_ReadsTheDotDecimalFiguresAndAShortDateInACommaDecimalRegion()
        {
            var errors = new List<Exception>();
            EventHandler<ApplicationUnhandledExceptionEventArgs> record = (sender, e) => { errors.Add(e.ExceptionObject); e.Handled = true; };
            CultureInfo region = phone.Ui(() => CultureInfo.CurrentCulture), german = new CultureInfo("de-DE");
            // German makes the comma the decimal separator; the asserts check that the dot-decimal
            // figures and the edited short date are still read right, and that the shown text
            // follows the region, as "+ $1,21" does.
            phone.Ui(() => { App.Current.UnhandledException += record; CultureInfo.CurrentCulture = german; });
            phone.EditPage("www.treasurydirect.gov", "<td>12/11/2026</td>", "<td>1/5/2026</td>");
            try
            {
                int mark = phone.Output.Length;
                phone.Menu("refresh");
                phone.WaitForRequests(mark, 4);
                // The handler marks unhandled exceptions handled and collects them, so a failed
                // read shows up here instead of stopping the app.
                Assert.Empty(phone.Ui(() => errors.ToArray()));
                Assert.Equal(new DateTime(2026, 1, 5), App.ObjectModel.NationalDebtLastDate);
                Assert.Equal("+ $1,21", App.ObjectModel.GasPricesDelta);
                Assert.Equal("-3,2%", App.ObjectModel.UnemploymentRateDelta);
                // The expected debt is the fetched base plus the seconds since the edited date
                // times the per-second rate; the 1e6 tolerance is about 25 seconds of growth at
                // that rate.
                double expected = 38412705118263.51 + DateTime.Now.Subtract(new DateTime(2026, 1, 5)).TotalSeconds * 39314.98;
                phone.WaitFor(() => Math.Abs(double.Parse(App.ObjectModel.NationalDebt.TrimStart('$'), german) - expected) < 1e6);
            }
            finally
            {
                phone.Ui(() => { App.Current.UnhandledException -= record; CultureInfo.CurrentCulture = region; });
                phone.RestorePages();
                phone.Menu("refresh");
                phone.WaitForCanonicalFigures();
            }
        }

        [Fact]
        public void UnreachableSites_GiveOneUpdateErrorBoxPerRefresh()
        {
            File.Delete(Path.Combine(phone.Pages, "www.bls.gov.html"));
            File.Delete(Path.Combine(phone.Pages, "www.eia.gov.html"));
            try
            {
                for (int refresh = 1; refresh <= 2; refresh++)
                {
                    int mark = phone.Output.Length;
                    phone.Menu("refresh");
                    phone.WaitForRequests(mark, 4);
                    string boxes = phone.Output.Substring(mark);
                    // Two sites fail, yet exactly one Update Error box is allowed per refresh; the
                    // pattern accepts either wording.
                    Assert.Single(Regex.Matches(boxes, @"\[message box\] Update Error: (Issue updating|There is no avalible network)"));
                    Assert.False(App.ObjectModel.IsUpdating);
                }
            }
            finally
            {
                phone.RestorePages();
            }
        }

        [Fact]
        public void AMissingCell_GivesABoxNamingItsDataPoint()
        {
            phone.EditPage("www.eia.gov", "<tr><td>3.052</td></tr>", string.Empty);
            try
            {
                int mark = phone.Output.Length;
                phone.Menu("refresh");
                phone.WaitForRequests(mark, 4);
                Assert.Contains("[message box] Update Error: Could not find data for data point 'Gas price'", phone.Output.Substring(mark));
                // The gas price keeps its earlier value when its cell is missing.
                Assert.Equal("$3.052", App.ObjectModel.GasPrices);
            }
            finally
            {
                phone.RestorePages();
            }
        }

        [Fact]
        public void DebtTicker_ExtrapolatesFromTheFetchedBaseAndDate()
        {
            Func<double> debt = () => double.Parse(phone.Ui(() => App.ObjectModel.NationalDebt).TrimStart('$'), CultureInfo.InvariantCulture);
            Thread.Sleep(600);
            double expected = 38412705118263.51 + DateTime.Now.Subtract(new DateTime(2026, 12, 11)).TotalSeconds * 39314.98;
            double first = debt();
            // The shown value comes from an earlier tick than the expected one, which is computed
            // just before, so it may trail it by up to two seconds of growth but not exceed it.
            Assert.InRange(first, expected - 39314.98 * 2, expected);
            // The delta is the debt minus a fixed base: at the base alone, 38,412,705,118,263 -
            // 10,626,877,048,913 gives "$27,785,828,069,350". Only the first eight characters,
            // "$27,785,", are compared, because the rest keeps ticking.
            string delta = (first - 10626877048913.08).ToString("$###,###,###,###,###,###", CultureInfo.InvariantCulture);
            Assert.StartsWith("+ " + delta.Substring(0, 8), phone.Ui(() => App.ObjectModel.NationalDebtDelta));

            Thread.Sleep(1100);
            Assert.True(debt() > first);
        }

        [Fact]
        public void LastValues_SavedOnDeactivationShowAtTheNextStart()
        {
            phone.Ui(() => PhoneApplicationService.Current.RaiseDeactivated());
            // With a new settings object, the model built below reads through a fresh instance
            // rather than the one the running app just saved to.
            IsolatedStorageSettings.ApplicationSettings = new IsolatedStorageSettings();

            string[] shown = phone.Ui(() =>
            {
                var restarted = new CountdownObjectModel();
                return new[] { restarted.ApprovalRating, restarted.UnemploymentRate, restarted.GasPrices };
            });
            Assert.Equal(new[] { "45%", "4.6%", "$3.052" }, shown);
        }
    }
}
