/*
 * Fetches several web pages, pulls one table cell per data point out of each and writes the values
 * onto the shared CountdownObjectModel. Refresh resets the per-run state and starts one
 * asynchronous request per source. Each response is parsed into an HtmlAgilityPack document, and
 * every item is handed to the thread pool, where its node is found by matching generated XPaths.
 * The result is then marshalled to the UI thread, which formats it, stores a change figure against
 * a fixed baseline and counts it. UpdateComplete is raised when all five items are counted, when
 * an item's node is not found, or on a failed request.
 */
using System;
using System.Net;
using HtmlAgilityPack;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows;
using System.IO;
using System.Xml.Serialization;

namespace BrendanGrant.WP7.TheObamaCountdown
{
    public class DataAcquisition
    {
        /// <summary>
        /// Built once in the constructor and never changed afterwards, so each Refresh requests the
        /// same pages.
        /// </summary>
        private DataSource[] sources;
        CountdownObjectModel countdownObjectModel;
        /// <summary>
        /// Set by any failing request callback and cleared only by Refresh, so it covers the whole
        /// run rather than one source.
        /// </summary>
        bool errorLoadingContent;
        /// <summary>
        /// Guarded by messageBoxLockObj so that concurrent failing callbacks queue at most one
        /// error dialog per Refresh.
        /// </summary>
        bool errorLoadingContentWarningShown;
        public event EventHandler UpdateComplete;
        public DateTime LastUpdate { get; protected set; }

        protected void OnUpdateComplete()
        {
            EventHandler handler = UpdateComplete;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Names of the data points stored in the current run. Only UpdateUI adds to it, and
        /// UpdateUI always runs on the dispatcher, so additions happen one at a time.
        /// </summary>
        List<string> refreshedItems = new List<string>();
        object messageBoxLockObj = new object();

        public DataAcquisition(CountdownObjectModel countdownObjectModel)
        {
            this.countdownObjectModel = countdownObjectModel;

            sources = LoadDefaultSources();
        }

        private DataSource[] LoadDefaultSources()
        {
            // Five items in total: two cells from the first page and one from each of the other
            // three. UpdateUI's completion check counts to the same five.
            List<DataSource> sources = new List<DataSource>();

            sources.Add(new DataSource(new Uri(@"http://www.treasurydirect.gov/NP/BPDLogin?application=np"), 
                new DataItem[] {
                    new DataItem("National debt", CountdownObjectModel.DataPointNames.NationalDebtLastDate, @"/html[1]/body[1]/div[1]/div[3]/div[3]/table[1]/tr[2]/td[1]"),  
                    new DataItem("National debt", CountdownObjectModel.DataPointNames.NationalDebt, @"/html[1]/body[1]/div[1]/div[3]/div[3]/table[1]/tr[2]/td[4]") 
                }));
            sources.Add(new DataSource(new Uri(@"http://www.bls.gov/eag/eag.us.htm"),
                new DataItem[] { new DataItem("Unemployment rate", CountdownObjectModel.DataPointNames.UnemploymentRate, @"/html[1]/body[1]/div[5]/div[1]/div[1]/table[1]/tr[1]/td[2]/div[1]/table[1]/caption[1]/caption[1]/tbody[1]/tr[1]/td[7]/span[1]") }));
            sources.Add(new DataSource(new Uri(@"http://www.eia.gov/oog/info/twip/twip.asp"),
                new DataItem[] { new DataItem("Gas price", CountdownObjectModel.DataPointNames.GasPrices, @"/html[1]/body[1]/table[3]/tr[2]/td[1]/table[1]/tr[2]/td[1]/table[1]/tr[1]/td[1]/html[1]/body[1]/table[1]/tr[5]/td[1]") }));
            sources.Add(new DataSource(new Uri(@"http://www.rasmussenreports.com//public_content/politics/obama_administration/obama_approval_index_history"),
                new DataItem[] { new DataItem("Approval rating", CountdownObjectModel.DataPointNames.ApprovalRating, @"/html[1]/body[1]/div[2]/div[1]/div[1]/div[1]/div[2]/table[1]/tr[2]/td[5]") }));


            return sources.ToArray();
        }

        /// <summary>
        /// May be called again at any time. Clearing the list and both flags makes the completion
        /// count and the error dialog start fresh for this run.
        /// </summary>
        public void Refresh()
        {
            startTime = DateTime.Now;
            LastUpdate = DateTime.Now;

            refreshedItems.Clear();
            errorLoadingContent = false;
            errorLoadingContentWarningShown = false;

            foreach (DataSource source in sources)
            {
                KickOffCheck(source);
            }
        }

        /// <summary>
        /// Returns as soon as the request is started. All parsing happens in the callback on a
        /// background thread, so nothing here may touch UI objects directly.
        /// </summary>
        private void KickOffCheck(DataSource source)
        {
            var req = WebRequest.Create(source.Url);

            Logger.Log("Requesting " + source.UrlString);
            req.BeginGetResponse((a) =>
            {
                try
                {
                    Logger.Log("Got " + source.UrlString);
                    var response = req.EndGetResponse(a);
                    using(var streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        var line = streamReader.ReadToEnd();
                        Logger.Log("Got: " + line.Length.ToString());

                        Logger.Log("Loading " + source.UrlString);

                        // Keeps only the first 50,000 characters, which bounds parsing time. A
                        // cell that lies past that point is not in the parsed tree, so its item
                        // ends in the not-found branch of UpdateUI.
                        if (line.Length > 50000)
                        {
                            line = line.Substring(0, 50000);
                        }

                        // Only the first item's path is checked. If it does not start with "/",
                        // the page is read but none of that source's items are queued.
                        if (source.Items[0].XPath.StartsWith("/"))
                        {
                            var doc = new HtmlAgilityPack.HtmlDocument();

                            doc.LoadHtml(line);
                            Logger.Log("Loaded " + source.UrlString);

                            foreach (var item in source.Items)
                            {
                                // One work item per cell. Every work item shares the same parsed
                                // document and only reads from it.
                                ThreadPool.QueueUserWorkItem(UpdateWorkItem, new object[] { doc, source, item });
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex);
                    this.errorLoadingContent = true;
                }
                finally
                {
                    // Checks the run-wide flag, so a request that succeeds after another has
                    // failed also takes this branch.
                    if(errorLoadingContent)
                    {
                        // Queued on the dispatcher because the UpdateComplete handlers may update
                        // the UI.
                        Deployment.Current.Dispatcher.BeginInvoke(new Action(() => OnUpdateComplete()));
                        lock (messageBoxLockObj)
                        {
                            if (!errorLoadingContentWarningShown)
                            {
                                Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
                                    {
                                        MessageBox.Show("Issue updating some/all data sources due to connection issues, please try again later.", "Update Error", MessageBoxButton.OK);
                                    }
                                    else
                                    {
                                        MessageBox.Show("There is no avalible network. Please connect and try again.", "Update Error", MessageBoxButton.OK);
                                    }
                                }));
                                // Set inside the lock but before the dialog is actually shown, so
                                // a second failing callback that waits on the lock sees true and
                                // skips its own dialog.
                                errorLoadingContentWarningShown = true;
                            }
                        }
                    }
                }
            }, null);
        }

        static HtmlAgilityPack.HtmlDocument TimeLoadHtml(string line)
        {
            var start = DateTime.Now;

            HtmlAgilityPack.HtmlDocument doc = new HtmlAgilityPack.HtmlDocument();
            doc.LoadHtml(line);
            Logger.Log("Load Time: " + DateTime.Now.Subtract(start).TotalSeconds);

            return doc;
        }


        private static string DataSourcesFileName = "DataSources.xml";

        /// <summary>
        /// Runs on a thread-pool thread. Only the node search happens here; everything that writes
        /// the model is sent to the dispatcher.
        /// </summary>
        private void UpdateWorkItem(object o)
        {
            var args = (object[])o;

            var doc = (HtmlAgilityPack.HtmlDocument)args[0];
            // args[1], the source, is packed by KickOffCheck but is not read here.
            DataItem item = (DataItem)args[2];

            Logger.Log("Searching for " + item.Name);

            HtmlAgilityPack.HtmlNode selectedNode = FindNodeByXPath(doc.DocumentNode, item.XPath);

            Logger.Log("Found " + item.Name);

            Logger.Log("Invoking DA...");
            Deployment.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                Logger.Log("UI: DA++");
                
                UpdateUI(item, selectedNode);
                
                Logger.Log("UI: DA--");
            }));
        }

        /// <summary>
        /// Branches on item.Name. Each recognised name stores the trimmed cell text, reformatted
        /// with "%" or "$" where needed, records the name and, for three of them, a change value
        /// from CalculateDeltaDouble.
        /// </summary>
        private void UpdateUI(DataItem item, HtmlAgilityPack.HtmlNode selectedNode)
        {
            if (selectedNode != null)
            {
                var innerValue = selectedNode.InnerText.Trim();

                Logger.Log(item.Name + " " + innerValue);

                if (item.Name == CountdownObjectModel.DataPointNames.ApprovalRating)
                {
                    countdownObjectModel.ApprovalRating = innerValue;

                    refreshedItems.Add(CountdownObjectModel.DataPointNames.ApprovalRating);
                    countdownObjectModel.ApprovalRatingDelta = CalculateDeltaDouble(innerValue, InitalValues.Approval, "###") + "%";
                }
                else if (item.Name == CountdownObjectModel.DataPointNames.NationalDebt)
                {
                    countdownObjectModel.SetNationalDebt(innerValue);

                    refreshedItems.Add(CountdownObjectModel.DataPointNames.NationalDebt);
                }
                else if (item.Name == CountdownObjectModel.DataPointNames.UnemploymentRate)
                {
                    countdownObjectModel.UnemploymentRate = innerValue + "%";
                    refreshedItems.Add(CountdownObjectModel.DataPointNames.UnemploymentRate);
                    countdownObjectModel.UnemploymentRateDelta = CalculateDeltaDouble(innerValue, InitalValues.UnemploymentRate, "##.0") + "%";
                }
                else if (item.Name == CountdownObjectModel.DataPointNames.GasPrices)
                {
                    countdownObjectModel.GasPrices = "$" + innerValue;
                    refreshedItems.Add(CountdownObjectModel.DataPointNames.GasPrices);

                    countdownObjectModel.GasPricesDelta = CalculateDeltaDouble(innerValue, InitalValues.Gas, "$###.00");
                }
                else if (item.Name == CountdownObjectModel.DataPointNames.NationalDebtLastDate)
                {
                    // Reads the cell month first, with or without leading zeros. Throws
                    // FormatException on a cell that holds no date, and nothing in this method
                    // catches it.
                    countdownObjectModel.NationalDebtLastDate = DateTime.Parse(innerValue, System.Globalization.CultureInfo.InvariantCulture);
                    refreshedItems.Add(CountdownObjectModel.DataPointNames.NationalDebtLastDate);
                }

                // Fires only when the count reaches exactly five. A failed or missing item stops
                // that, and completion then comes from the error path or the else branch below.
                if (refreshedItems.Count == 5)
                {
                    OnUpdateComplete();
                }
            }
            else
            {
                // Shown once for each missing cell. Each one also raises UpdateComplete, so one
                // run can raise it several times.
                MessageBox.Show(string.Format("Could not find data for data point '{0}', please try again tomorrow... or the next day (depending on national holidays)", item.Description), "Update Error", MessageBoxButton.OK);
                OnUpdateComplete();
            }
        }

        /// <summary>
        /// Subtracts the baseline from the parsed value and formats the result. A positive result
        /// gets a "+ " prefix; a negative one gets its minus sign from the formatting itself.
        /// Example: "$3.579" against 1.847 gives 1.732, which formats as "+ $1.73". Approval "48"
        /// against 65.0 gives -17, which formats as "-17". Text that does not parse returns
        /// "&lt;unknown&gt;".
        /// </summary>
        private string CalculateDeltaDouble(string innerValue, double originalValue, string formatString)
        {
            double doubleValue;
            string sign = String.Empty;
            // Strips currency and percent signs so "$3.579" and "9.1%" parse. The feeds are
            // dot-decimal, so parsing uses the invariant culture.
            innerValue = innerValue.Trim(new char[] { '$', '%' });
            if (double.TryParse(innerValue, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out doubleValue))
            {
                double delta = doubleValue - originalValue;

                // The test is strict, so a zero change has no sign. With "##.0" a zero formats as
                // ".0".
                if (delta>0)
                {
                    sign = "+ ";
                }
                return sign + delta.ToString(formatString);
            }
            else
            {
                return "<unknown>";
            }
            
        }

        DateTime startTime;

        /// <summary>
        /// Depth-first search in document order. It compares each node's generated XPath string
        /// with the stored path and returns the first exact match, or null once the whole subtree
        /// has been searched. The stored paths must therefore use the same indexed form that
        /// HtmlAgilityPack generates.
        /// </summary>
        HtmlAgilityPack.HtmlNode FindNodeByXPath(HtmlAgilityPack.HtmlNode node, string path)
        {
            if (node.XPath == path)
            {
                return node;
            }
            HtmlAgilityPack.HtmlNode foundNode = null;

            foreach (var childNode in node.ChildNodes)
            {
                foundNode = FindNodeByXPath(childNode, path);
                if (foundNode != null)
                {
                    return foundNode;
                }
            }

            return null;
        }

        /// <summary>
        /// Fixed baselines. UpdateUI passes them to CalculateDeltaDouble, which subtracts each one
        /// from the matching current reading.
        /// </summary>
        internal static class InitalValues
        {
            public const double Debt = 10626877048913.08;
            public const double UnemploymentRate = 7.8;
            public const double Gas = 1.847;
            public const double Approval = 65.0;
        }

    }
}
