/*
 * A button that loads up to six items from each of two feeds on a BackgroundWorker and shows one
 * item's link in frmContents. The constructor fills listUrl and starts the worker at once. The
 * DoWork handler calls Load, picks the item at itemIndex and posts the navigation to the UI
 * dispatcher, since the worker thread cannot touch the control. Clicking frmContents opens an
 * RssFluxView as a modal dialog.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using System.Xml;

namespace RssFluxWindow
{
    /// <summary>
    /// Logique d'interaction pour UCFlux.xaml
    /// </summary>
    public partial class UCFlux : Button
    {


        List<string> listUrl;

        /// <summary>
        /// DoWork runs once for each RunWorkerAsync call, and the constructor makes the only call.
        /// </summary>
        BackgroundWorker BackgroundWorker = new BackgroundWorker();

        int itemIndex = 0;

        /// <summary>
        /// Shared by Load and DoWork. Load only appends, so items build up across loads.
        /// </summary>
        List<SyndicationItem> feeds = new List<SyndicationItem>();


        public UCFlux()
        {
            InitializeComponent();

            listUrl = new List<string>();
            listUrl.Add("http://news.google.com/?output=rss");
            listUrl.Add("http://news.google.fr/?output=rss");

            BackgroundWorker.DoWork += BackgroundWorker_DoWork;
            BackgroundWorker.RunWorkerAsync();

        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker before feeds is read, so the constructor does not wait on the
            // network.
            Load();

            // The address is read on the worker and captured in the lambda, so the dispatcher
            // callback does not read feeds itself.
            string link = feeds[itemIndex].Links[0].Uri.AbsoluteUri;

            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                frmContents.Url = new System.Uri(link, System.UriKind.RelativeOrAbsolute);
                frmContents.ScriptErrorsSuppressed = true;

                frmContents.Navigate(link);
            }), System.Windows.Threading.DispatcherPriority.Normal);

            if (itemIndex < feeds.Count)
            {
                itemIndex++;
            }
            else
                itemIndex = 0;
        }

        public void Load()
        {
                try
                {
                    foreach (string url in listUrl)
                    {
                        List<SyndicationItem> feedReadByUrl = new List<SyndicationItem>();

                        try
                        {
                            using (XmlReader mXMLReader = XmlReader.Create(url))
                            {

                                SyndicationFeed feed = SyndicationFeed.Load(mXMLReader);

                                if (feed.Items.FirstOrDefault() != null)
                                {
                                    // Up to six items per feed, so two full feeds give twelve
                                    // entries.
                                    feedReadByUrl = feed.Items.Take(6).ToList<SyndicationItem>();
                                    feeds.AddRange(feedReadByUrl);
                                }
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                }
        }


        private void Button_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
        }

        private void frmContents_Click(Object sender, EventArgs e)
        {
            // Posting the dialog lets the click handler return first. ShowDialog then blocks
            // inside the dispatcher callback until the window closes.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                RssFluxView vRssFluxView = new RssFluxView();
                vRssFluxView.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                vRssFluxView.Width = SystemParameters.WorkArea.Width / 2;
                vRssFluxView.Height = SystemParameters.WorkArea.Height / 2;
                vRssFluxView.ShowDialog();
            }), System.Windows.Threading.DispatcherPriority.Normal);
        }

    }
}
