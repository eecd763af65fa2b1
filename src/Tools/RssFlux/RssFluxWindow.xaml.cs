/*
 * A borderless window at the bottom-right of the primary screen that lets the user pick or type a
 * feed URL, lists that feed's items in FeedItemList and shows the selected item's first link in a
 * WinForms WebBrowser hosted in BrowserHost. Picking a URL in FeedSelector loads the feed on the
 * UI thread, binds its items, selects the first one and points the browser at it. Selecting
 * another item only changes the browser's address. button1_Click reloads from the combo box text
 * instead of the selection. GetHTMLByAddress downloads a page, and RemoveHTMLTag strips
 * single-line script and style blocks from it. Load errors are written to the console and leave
 * the previous list in place.
 */
using System;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Xml;



namespace Tools.RssFlux{
    /// <summary>
    /// RssFluxWindow.xaml 的交互逻辑
    /// </summary>
    public partial class RssFluxWindow : Window
    {
        public RssFluxWindow()
        {
            InitializeComponent();
            ShowInTaskbar = true;
            
            // Uses the primary screen size, not the work area; e.g. a 1080 screen height and a 300
            // window height give Top 740, which leaves 40 units below the window.
            this.Top = System.Windows.SystemParameters.PrimaryScreenHeight - this.Height - 40;
            this.Left = System.Windows.SystemParameters.PrimaryScreenWidth - this.Width;
            this.WindowStyle = WindowStyle.None;

            // The empty entry takes index 0, so the first feed URL is at index 1.
            FeedSelector.Items.Add(string.Empty);
            FeedSelector.Items.Add("http://rss.nytimes.com/services/xml/rss/nyt/HomePage.xml");
            FeedSelector.Items.Add("http://feeds.example/rss/blog.xml");
            FeedSelector.Items.Add("http://feeds.bbci.co.uk/pidgin/rss.xml");
            FeedSelector.Items.Add("http://news.ycombinator.com/rss");
            FeedSelector.Items.Add("http://www.zdnet.com/news/summary/rss.xml");
            FeedSelector.Items.Add("http://www.cnblogs.com/rss");
            FeedSelector.Items.Add("http://feeds.example/rss/blog.xml");
            FeedSelector.Items.Add("http://news.163.com/special/00011K6L/rss_newsattitude.xml");
            FeedSelector.Items.Add(@"http://www.iteye.com/rss/blogs/A:\job\TemporaryProject\Tool.Word2015\Tools.RssFlux\RssFluxWindow.xaml.cs");
            FeedSelector.Items.Add("http://wordpress.com/read/feeds/35541/posts");
            FeedSelector.Items.Add("http://rss.nytimes.com/services/xml/rss/userland/HomePage.xml");
            FeedSelector.Items.Add("http://rss.nytimes.com/services/xml/rss/userland/World.xml");
            FeedSelector.Items.Add("http://rss.nytimes.com/services/xml/rss/userland/Business.xml");
            FeedSelector.Items.Add("https://toutiao.io/rss");
            FeedSelector.Items.Add("http://blog.jobbole.com/feed/");
            FeedSelector.Items.Add("http://rss.nytimes.com/services/xml/rss/userland/Technology.xml");
            // Attached before SelectedIndex is set below, so item selections raised while the
            // first feed loads also reach lstFeedItems_SelectionChanged.
            FeedItemList.SelectionChanged += lstFeedItems_SelectionChanged;
            // Index 1 skips the empty entry and selects the first real URL at startup.
            FeedSelector.SelectedIndex = 1;
        }
        /// <summary>
        /// 桌面存储位置
        /// </summary>
        public static string GenuisDesktopFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal)+ "\\GenuisDesktop";

        /// <summary>
        /// Returns without action when nothing is selected or the item has no links, so the browser
        /// keeps its previous page.
        /// </summary>
        private void lstFeedItems_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Forms.WebBrowser browser = BrowserHost.Child as System.Windows.Forms.WebBrowser;
           

            if ((FeedItemList.SelectedValue as System.ServiceModel.Syndication.SyndicationItem) == null)
                return;
            if ((FeedItemList.SelectedValue as System.ServiceModel.Syndication.SyndicationItem).Links.Count == 0)
                return;
            browser
                  .Url = (FeedItemList.SelectedValue    as System.ServiceModel.Syndication.SyndicationItem).Links[0].Uri;
        }

        private void comboBoxRss_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (FeedSelector.SelectedValue == null)
                return;
            try
            {
                // XmlReader.Create treats the string as a URI and downloads it while blocking the
                // UI thread; the empty entry fails here and ends up in the catch.
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(FeedSelector.SelectedValue.ToString()))
                {
                    var feed = System.ServiceModel.Syndication.SyndicationFeed.Load(reader);
                    FeedItemList.ItemsSource = feed.Items;
                }
                // Selecting the first item raises SelectionChanged; the finally block also sets
                // the browser, and it runs after a failed load too, using the old list's
                // selection.
                FeedItemList.SelectedIndex = 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
            finally
            {
                System.Windows.Forms.WebBrowser browser = BrowserHost.Child as System.Windows.Forms.WebBrowser;
                if (FeedItemList.SelectedValue is System.ServiceModel.Syndication.SyndicationItem)
                    if ((FeedItemList.SelectedValue as System.ServiceModel.Syndication.SyndicationItem).Links.Count >0)
                    browser
                        .Url = (FeedItemList.SelectedValue as System.ServiceModel.Syndication.SyndicationItem).Links[0].Uri;
            }
        }

        /// <summary>
        /// Unlike comboBoxRss_SelectionChanged, this does not select an item or update the browser.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            // Reads Text rather than the selection, so a typed URL that is not in the list can be
            // loaded. Errors go to the console, as in comboBoxRss_SelectionChanged.
            try
            {
                using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(FeedSelector.Text))
                {
                    var feed = System.ServiceModel.Syndication.SyndicationFeed.Load(reader);
                    FeedItemList.ItemsSource = feed.Items;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }

       
        /// <summary>
        /// 获取页面HTML内容
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        private string GetHTMLByAddress(string url)
        {
            // Exceptions are not caught here and go to the caller; the finally block closes the
            // response and the reader when an exception cuts the reads short.
            string htmlStr = string.Empty;
            System.Net.HttpWebRequest hwr = null;
            System.Net.HttpWebResponse hwrp = null;
            StreamReader sr = null;
            try
            {
                hwr = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                // Timeout is in milliseconds, so 1000 * 5 allows five seconds.
                hwr.Timeout = 1000 * 5;
                hwrp = (System.Net.HttpWebResponse)hwr.GetResponse();
                // Encoding.Default decodes with the system's default code page, not with the
                // charset the server declares.
                sr = new StreamReader(hwrp.GetResponseStream(), System.Text.Encoding.Default);
                htmlStr = RemoveHTMLTag(sr.ReadToEnd());
                sr.Close();
                hwrp.Close();
            }
            finally
            {
                if (hwrp != null)
                    hwrp.Close();
                if (sr != null)
                    sr.Close();
            }
            return htmlStr;
        }

        /// <summary>
        /// 去除HTML操作可能获取到的其他标签
        /// &lt;script&gt;&lt;/script&gt;
        /// &lt;style&gt;&lt;/style&gt;
        /// </summary>
        /// <param name="htmlStr"></param>
        /// <returns></returns>
        private string RemoveHTMLTag(string htmlStr)
        {
            string str = "";
            // Lazy match without RegexOptions.Singleline: '.' does not match newlines, so only
            // script blocks on one line are removed, and the match is case-sensitive.
            string pattern = "<script[^>]*?>.*?</script>";
            System.Text.RegularExpressions.Regex rex = new System.Text.RegularExpressions.Regex(pattern);
            str = rex.Replace(htmlStr, "");
            // The style pattern has the same single-line, case-sensitive limits as the script
            // pattern.
            pattern = @"<style[^>]*?>.*?</style>";
            rex = new System.Text.RegularExpressions.Regex(pattern);
            str = rex.Replace(str, "");
            // These Replace calls rewrite only the two exact link-tag strings given; any other
            // spelling passes through unchanged.
            return str.Replace(@"<link href=""/global/1.gif"" rel=""stylesheet"" type=""text/javascript"" charset=""utf-8""></script>", @"<link href=""/global/1.gif"" rel=""stylesheet""/>").Replace(@"<link href=""/global/1.gif"" rel=""stylesheet"" type=""text/javascript"" charset=""utf-8"">", @"<link href=""/global/1.gif"" rel=""stylesheet"">");
        }

        /// <summary>
        /// Closes the window, whereas the other window's FluxRss_Click only hides it.
        /// </summary>
        protected void FluxRss_Click(Object sender, EventArgs e)
        {
            this.Close();
        }

    }
}
