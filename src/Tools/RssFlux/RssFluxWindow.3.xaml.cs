/*
 * Shows a borderless window in the bottom right corner of the primary screen, where a chosen
 * syndication feed is listed and the selected item's first link opens in a Windows Forms
 * WebBrowser hosted in FormHost. Choosing an address in comboBoxRss loads the feed with
 * SyndicationFeed and selects its first item. Selecting an item in lstFeedItems sends the browser
 * to that link. button1_Click loads whatever text the combo box holds. GetHtmlContent downloads a
 * page and passes it through TrimScript, which strips or comments out script blocks.
 */
namespace Tools.RssFlux
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Xml;
    using System.Diagnostics;
    using System.ServiceModel.Syndication;
    using System.IO;
    using System.Windows.Media.Animation;
    using System.Net;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Windows.Interop;
    using System.Threading;
    using System.Windows.Forms;

    public partial class RssFluxWindow : Window
    {
        /// <summary>
        /// Full path of a subfolder under the user's Personal folder, built once when the class is
        /// first used.
        /// </summary>
        public static string DramebexDesktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ElveVel Preferences";
       
        public RssFluxWindow()
        {
            InitializeComponent();
            
            this.ShowInTaskbar = true;

            // Place the window at the bottom right of the screen.
            this.Top = SystemParameters.PrimaryScreenHeight - (this.Height + 40);
            // Puts the window's right edge on the screen's right edge.
            this.Left = SystemParameters.PrimaryScreenWidth - this.Width;

            // Make the window as a desktop widget.
            this.WindowStyle = WindowStyle.None;

            // Index 0 is an empty entry, so the feed addresses start at index 1.
            comboBoxRss.Items.Add(string.Empty);
            comboBoxRss.Items.Add("http://www.joystiq.com/xbox/rss.xml");
            comboBoxRss.Items.Add("http://www.joystiq.com/wii/rss.xml");
            comboBoxRss.Items.Add("http://www.joystiq.com/ps3/rss.xml");
            comboBoxRss.Items.Add("http://www.joystiq.com/move/rss.xml");
            comboBoxRss.Items.Add("http://www.joystiq.com/psp/rss.xml");
            comboBoxRss.Items.Add("http://www.joystiq.com/vita/rss.xml");
            comboBoxRss.Items.Add("http://www.joystiq.com/wii/rss.xml");
            comboBoxRss.Items.Add("http://www.joystiq.com/wii-u/rss.xml");
            comboBoxRss.Items.Add("http://www.joystiq.com/ds/rss.xml");            
            comboBoxRss.Items.Add("http://www.joystiq.com/3ds/rss.xml");
            comboBoxRss.Items.Add("http://www.joystiq.com/pc/rss.xml");
            comboBoxRss.Items.Add("http://www.joystiq.com/mobile/rss.xml");
            comboBoxRss.Items.Add("http://www.jeuxactu.com/rss/tips.rss");
            comboBoxRss.Items.Add("http://news.google.com/?output=rss");
            comboBoxRss.Items.Add("http://news.google.fr/?output=rss");
            comboBoxRss.Items.Add("http://lemonde.feedsportal.com/c/205/f/672610/index.rss");

            // Added in code, so selecting an item (including the automatic selection after a load)
            // navigates the browser.
            lstFeedItems.SelectionChanged += new SelectionChangedEventHandler(lstFeedItems_SelectionChanged);
            comboBoxRss.SelectedIndex = 1;
        }

        private void lstFeedItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The host's child is cast with as, so wb2 is null if the child is not a WebBrowser.
            System.Windows.Forms.WebBrowser wb2 = ((System.Windows.Forms.Integration.WindowsFormsHost)FormHost).Child as System.Windows.Forms.WebBrowser;
            // Skips a cleared selection or anything other than a feed item.
            if (!(lstFeedItems.SelectedValue is SyndicationItem))
                return;

            // An item without links leaves the browser on its current page.
            if ((lstFeedItems.SelectedValue as SyndicationItem).Links.Count == 0)
                return;

            wb2.Url = (lstFeedItems.SelectedValue as SyndicationItem).Links[0].Uri;
        }

        private void comboBoxRss_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Only null is rejected here. The empty entry still reaches the try block, and any
            // load failure there is caught below.
            if (comboBoxRss.SelectedValue == null)
                return;

            try
            {

                // XmlReader.Create treats the selected text as a URI and fetches it. The reader is
                // disposed once Load has read the feed.
                using (XmlReader reader = XmlReader.Create(comboBoxRss.SelectedValue.ToString()))
                {
                    SyndicationFeed feed = SyndicationFeed.Load(reader);
                    lstFeedItems.ItemsSource = feed.Items;
                }
                // Raises lstFeedItems_SelectionChanged, which navigates to the first item's link.
                lstFeedItems.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                // Only the stack trace is written, and the list keeps whatever items it had
                // before.
                Console.WriteLine(ex.StackTrace);
            }
            finally
            {
                // Runs after a failed load too. When the selected item has links, the browser goes
                // to its first link.
                System.Windows.Forms.WebBrowser wb2 = ((System.Windows.Forms.Integration.WindowsFormsHost)FormHost).Child as System.Windows.Forms.WebBrowser;
                if (lstFeedItems.SelectedValue is SyndicationItem)
                    if ((lstFeedItems.SelectedValue as SyndicationItem).Links.Count > 0)
                        if(lstFeedItems.SelectedValue is SyndicationItem)
                            wb2.Url = (lstFeedItems.SelectedValue as SyndicationItem).Links[0].Uri;
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {            
            try
            {
                // Reads comboBoxRss.Text, so an address typed into the box is loaded. Unlike the
                // selection handler, it selects no item.
                using (XmlReader reader = XmlReader.Create(comboBoxRss.Text))
                {
                    SyndicationFeed feed = SyndicationFeed.Load(reader);
                    lstFeedItems.ItemsSource = feed.Items;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }

        private string GetHtmlContent(string url)
        {
            string htmlDocResult = string.Empty;

            HttpWebRequest HttpWReq = null;
            HttpWebResponse HttpWResp = null;
            StreamReader reader = null;
            try
            {
                HttpWReq = (HttpWebRequest)WebRequest.Create(url);
                // The request gives up on a response after 5000 milliseconds.
                HttpWReq.Timeout = 5000;
                HttpWResp = (HttpWebResponse)HttpWReq.GetResponse();
                // Decodes with the system's default encoding and ignores any charset the server
                // sends.
                reader = new StreamReader(HttpWResp.GetResponseStream(), Encoding.Default);
                htmlDocResult = TrimScript(reader.ReadToEnd());

                reader.Close();
                HttpWResp.Close();
            }
            finally
            {
                // Closes the response and reader even when the request or read throws. The
                // exception itself still reaches the caller.
                if (HttpWResp != null)
                    HttpWResp.Close();
                if (reader != null)
                    reader.Close();
            }

            return htmlDocResult;
        }

        private string TrimScript(string htmlDocText)
        {
            string htmlTrimResult = "";
            // RegexOptions.Singleline is not given, so . stops at line breaks and only script
            // blocks written on a single line are removed.
            string pattern = "<script type=\"text/javascript\">(.*?)</script>";
            Regex reg = new Regex(pattern);
            htmlTrimResult = reg.Replace(htmlDocText, "");
            // Catches tags that have attributes before the type attribute.
            pattern = "<script (.*?)type=\"text/javascript\">(.*?)</script>";
            reg = new Regex(pattern);
            htmlTrimResult = reg.Replace(htmlTrimResult, "");
            // Other script tags are turned into comments. For example, <script
            // src="a.js"></script> becomes <!--<script src="a.js"></script>-->.
            return htmlTrimResult.Replace("<script", "<!--<script").Replace("</script>", "</script>-->");
        }

        protected void FluxRss_Click(object sender, EventArgs e)
        {
            // Closing the window that StartupUri opened.
            this.Close();
        }
    }
}
