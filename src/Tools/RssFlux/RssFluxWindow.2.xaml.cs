/*
 * A borderless feed reader placed at the bottom-right of the primary screen. It combines a combo
 * box of feed addresses, a list of the chosen feed's items, and a Windows Forms browser hosted in
 * FormHost that shows the selected item's first link. Picking an address loads the whole feed on
 * the UI thread into lstFeedItems and selects the first item, and changing the list selection
 * navigates the browser. button1 reloads from whatever text is in the combo box. GetHtmlContent
 * downloads a page with a five-second timeout and passes it through TrimScript, which removes or
 * comments out script elements.
 */
using System;
using System.Text;
using System.Net;
using System.Windows;
using System.Xml;
using System.ServiceModel.Syndication;

using System.IO;

using System.Threading;

using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Forms;

using System.Web;
using System.Text.RegularExpressions;

namespace Tools.RssFlux
{
    /// <summary>
    /// Logique d'interaction pour RssFluxWindow.xaml
    /// </summary>
    public partial class RssFluxWindow : Window
    {

        /// <summary>
        /// The path joins the user's Personal folder with a fixed subfolder name. It is computed
        /// once, when the type is first used.
        /// </summary>
        public static string DramebexDesktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ElveVel Preferences";



        public RssFluxWindow()
        {
            InitializeComponent();

            ShowInTaskbar = true;
            // The window sits flush with the right edge and 40 pixels above the bottom. With a
            // 1080-high screen and a height of 300, Top comes out at 740.
            Top = System.Windows.SystemParameters.PrimaryScreenHeight - Height-40;
            Left = System.Windows.SystemParameters.PrimaryScreenWidth - Width;
            this.WindowStyle = WindowStyle.None;

            // An empty first entry, so index 0 is a blank choice and the real feeds start at index
            // 1.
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

            this.lstFeedItems.SelectionChanged += lstFeedItems_SelectionChanged;

            // Preselects the first real feed, skipping the empty entry at index 0.
            comboBoxRss.SelectedIndex = 1;
        }

     
       void lstFeedItems_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {

            System.Windows.Forms.WebBrowser vWebBrowser = FormHost.Child as System.Windows.Forms.WebBrowser;

            // Returns when the selection is cleared or holds something other than a feed item, for
            // example right after ItemsSource is replaced.
            if (lstFeedItems.SelectedValue is SyndicationItem == false)
                return;
           
            var vItem = (lstFeedItems.SelectedValue as SyndicationItem);
           if (vItem.Links.Count == 0)
                return;

          
                // Assigning Url makes the hosted browser navigate to the item's first link.
                vWebBrowser.Url = vItem.Links[0].Uri;
        }

        private void comboBoxRss_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (comboBoxRss.SelectedValue == null)
                return;
            
            try
            {
                // The download and parse run on the UI thread, so the window does not respond
                // until the feed has loaded.
                using (XmlReader mXMLReader = XmlReader.Create(comboBoxRss.SelectedValue.ToString()))
                {
                    SyndicationFeed feed = SyndicationFeed.Load(mXMLReader);
                    lstFeedItems.ItemsSource = feed.Items;
                }

                // Selecting the first item raises the list's SelectionChanged, which also
                // navigates the browser.
                lstFeedItems.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
            finally
            {
                
                // This runs even when loading failed. In that case it re-applies whatever item the
                // list still has selected.
                System.Windows.Forms.WebBrowser vWebBrowser = FormHost.Child as System.Windows.Forms.WebBrowser;

                if(lstFeedItems.SelectedValue as SyndicationItem != null)
                {
                    if ((lstFeedItems.SelectedValue as SyndicationItem).Links.Count > 0)
                    {
                     
                        if (lstFeedItems.SelectedValue is SyndicationItem == true)
                        {
                            vWebBrowser.Url = (lstFeedItems.SelectedValue as SyndicationItem).Links[0].Uri;
                        }
                    }
                }


            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                // Text is used here rather than the selection, so an address typed into the combo
                // box can be loaded too.
                using (XmlReader mXMLReader = XmlReader.Create(comboBoxRss.Text))
                {
                    SyndicationFeed feed = SyndicationFeed.Load(mXMLReader);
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
            string strReturn = string.Empty;
            HttpWebRequest webRequest = null;
            HttpWebResponse webResponse = null;
            StreamReader sRead = null;
            try
            {
                webRequest = (HttpWebRequest)WebRequest.Create(url);
                // The 5000 ms timeout applies to GetResponse. Exceptions are not caught and reach
                // the caller after the finally block.
                webRequest.Timeout = 5000;
                webResponse = (HttpWebResponse)webRequest.GetResponse();

                // Encoding.Default is the system code page, used no matter what charset the
                // response declares.
                sRead = new StreamReader(webResponse.GetResponseStream(), Encoding.Default);
                strReturn = TrimScript(sRead.ReadToEnd());
                sRead.Close();
                webResponse.Close();
            }
            finally
            {
                if (webResponse != null)
                    webResponse.Close();
                if (sRead != null)
                    sRead.Close();
            }
            return strReturn;
        }

        /// <summary>
        /// 去除Script
        /// </summary>
        /// <param name="htmlDocText"></param>
        /// <returns></returns>
        private string TrimScript(string htmlDocText)
        {
            string strAfterTrim = "";

            // Without RegexOptions.Singleline the dot does not match newlines, so only script
            // blocks written on one line are removed. The lazy match stops at the first closing
            // tag.
            string pattern = "<script type=\"text/javascript\">(.*?)</script>";
            Regex regex = new Regex(pattern);
            strAfterTrim = regex.Replace(htmlDocText, "");

            // This pattern also catches tags that have other attributes before the type, such as
            // an id.
            pattern = "<script (.*?)type=\"text/javascript\">(.*?)</script>";
            regex = new Regex(pattern);
            strAfterTrim = regex.Replace(strAfterTrim, "");

            // Any script left over, such as multi-line blocks or other types, is wrapped in HTML
            // comments. For example, "<script src=x></script>" becomes "<!--<script
            // src=x></script>-->".
            return strAfterTrim.Replace("<script", "<!--<script").Replace("</script>", "</script>-->");
        }

        protected void FluxRss_Click(Object sender, EventArgs e)
        {
            // This closes the window, unlike the Hide used by RssFluxView.
            this.Close();
        }
    }
}
