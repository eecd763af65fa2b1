/*
 * Shows a centred window, half the work area in size, that reads a fixed list of feeds and fills
 * FeedPanel with a 270×270 web-browser preview of the first link of up to four items per feed.
 * Load runs on a thread-pool thread and only gathers items into a local list. It then queues the
 * building of all controls on the dispatcher at background priority, because WPF and WinForms
 * controls have to be created on the UI thread. The constructor and the refresh button make the
 * same network check before loading. Without a network they show LoadingPanel and fetch nothing.
 * Escape and FluxRss_Click hide the window instead of closing it.
 */
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Xml;
using System.Linq;
using System;

namespace RssFluxWindow
{
    /// <summary>
    /// RssFluxView.xaml 的交互逻辑
    /// </summary>
    public partial class RssFluxView : Window
    {

        /// <summary>
        /// Feed URLs that Load reads in list order; they are set only in the constructor.
        /// </summary>
        List<string> rss;

        /// <summary>
        /// P/Invoke to the winmm.dll waveOut volume calls; the 32-bit volume holds the left channel
        /// in its low word and the right channel in its high word.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern int waveOutGetVolume(IntPtr h,out uint dwVolume);
        [DllImport("winmm.dll")]
        public static extern int waveOutSetVolume(IntPtr h, uint dwVolume);
      
        /// <summary>
        /// Volume that Load passes to waveOutSetVolume, with the default device handle, after it
        /// has queued the preview work.
        /// </summary>
        uint currVol = 0;
        public RssFluxView()
        {
            InitializeComponent();
            rss = new List<string>()
            {
                @"https://toutiao.io/rss",
                @"http://blog.jobbole.com/feed/",
            };
            this.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            // Uses the work area, the screen minus the taskbar; e.g. a 1920×1040 work area gives a
            // 960×520 window.
            this.Width = SystemParameters.WorkArea.Width / 2;
            this.Height = SystemParameters.WorkArea.Height / 2;
            // FeedPanel is as wide as the whole work area, so it is wider than the window, and its
            // height is fixed at 800.
            FeedPanel.Width = SystemParameters.WorkArea.Width;
            FeedPanel.Height = 800;
            // LoadingPanel is offset left and top by the window's own size, e.g. 960 and 520 for
            // the window above.
            LoadingPanel.Margin = new Thickness(this.Width, this.Height,0,0);
            // GetIsNetworkAvailable only reports that some interface is up, not that the feeds can
            // be reached; download failures are handled inside Load.
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                LoadingPanel.Visibility = Visibility.Hidden;
                // Load blocks on network reads, so it runs on the thread pool to keep the UI
                // thread free.
                ThreadPool.QueueUserWorkItem(state => this.Load());
            }
            else {
                LoadingPanel.Visibility = Visibility.Visible;
            }

            this.KeyDown += this.keyDownEvent;
        }

        private void keyDownEvent(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == Key.Escape) { 
                this.Hide();
            }

        }

        /// <summary>
        /// Must run off the UI thread: it blocks while downloading and touches controls only
        /// through the dispatcher callback.
        /// </summary>
        public void Load()
        {
            // Shared by every feed and captured by the dispatcher callback, which reads it only
            // after both loops have finished.
            var Items = new List<SyndicationItem>();
            try
            {
                foreach (var feedUrl in rss)
                {
                    List<SyndicationItem> feedItems = new List<SyndicationItem>();

                    // A feed that cannot be opened or parsed is skipped, and the next one is
                    // still read.
                    try
                    {
                        using (XmlReader reader = XmlReader.Create(feedUrl))
                        {
                            //combind rss per rss
                            SyndicationFeed feed = SyndicationFeed.Load(reader);
                            // A feed with no items adds nothing; otherwise its first four items
                            // are added in feed order, e.g. a 10-item feed adds 4 and a 2-item
                            // feed adds 2.
                            if (feed.Items.FirstOrDefault() != null)
                            {
                                feedItems = feed.Items.Take(4).ToList();
                                Items.AddRange(feedItems);
                            }
                        }
                    }
                    catch (Exception ex) { 
                    }


                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
            finally
            {
                // ensure to call the process in to UI Control Thread
                Application.Current.Dispatcher.BeginInvoke(
                    new Action(() =>
                    {
                        // With four items at most per feed, the two URLs above give at most 8
                        // previews.
                        for (int i = 0; i < Items.Count; i++)
                        {
                            // An item without a link has no page to preview.
                            if (Items[i].Links.Count == 0)
                                continue;
                            System.Windows.Forms.WebBrowser browser =
                                new System.Windows.Forms.WebBrowser();
                            // The same first-link address is set as Url and then passed to
                            // Navigate.
                            browser.Url = 
                                new Uri(Items[i].Links[0].Uri.AbsoluteUri, 
                                UriKind.RelativeOrAbsolute);
                            browser.ScriptErrorsSuppressed = true;
                            browser.Navigate(
                                Items[i].Links[0].Uri.AbsoluteUri);
                            browser.Width = 270;
                            browser.Height = 270;
                            browser.Scale(new System.Drawing.SizeF(250, 250));
                            browser.ScrollBarsEnabled = true;
                            Frame f = new Frame();
                            f.Margin = new Thickness(10);
                            f.Width = 270;
                            f.Height = 270;
                            // WindowsFormsHost lets the WinForms browser sit inside the WPF Frame.
                            WindowsFormsHost host =
                                new WindowsFormsHost();

                            host.Width = 270;
                            host.Height = 270;
                            host.Child = browser;
                            f.Content = host;
                            // Each preview is wrapped in a transparent Button with a green-yellow
                            // border; its mouse enter and leave handlers have empty bodies.
                            Button btn = new Button();
                            btn.MouseEnter += this.b_MouseEnter;
                            btn.MouseLeave += this.b_MouseLeave;
                            btn.Background = Brushes.Transparent;
                            btn.Content = f;
                            btn.Margin = new Thickness(5);
                            btn.BorderBrush = Brushes.GreenYellow;
                            btn.BorderThickness = new Thickness(2);
                            btn.Width = 275;
                            btn.Height = 275;
                            // Previews are appended, so a refresh adds after the ones already
                            // shown; nothing here clears FeedPanel.
                            this.FeedPanel.Children.Add(btn);
                            System.Threading.Thread.SpinWait(3000);
                        }

                    })
                    , System.Windows.Threading.DispatcherPriority.Background);
            }
            // after load process set volume
            waveOutSetVolume(IntPtr.Zero, currVol);
        }

        /// <summary>
        /// The as-cast expects the sender to be the Window itself, and DragMove works only while
        /// the left button is down.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, System.EventArgs e)
        {
            (sender as System.Windows.Window).DragMove();
        }

        private void b_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void b_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Hides instead of closing, so the window and its previews stay alive and can be shown
        /// again.
        /// </summary>
        protected void FluxRss_Click(Object sender, EventArgs e)
        {
            this.Hide();
        }

        /// <summary>
        /// Normal becomes Maximized; any other state, Minimized included, becomes Normal.
        /// </summary>
        private void Window_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.WindowState = this.WindowState == System.Windows.WindowState.Normal
                ? System.Windows.WindowState.Maximized
                : System.Windows.WindowState.Normal;

        }

        /// <summary>
        /// Repeats the constructor's network check and background load.
        /// </summary>
        private void btnRefersh_Click(object sender, RoutedEventArgs e)
        {
            if (NetworkInterface.GetIsNetworkAvailable())
            {
                LoadingPanel.Visibility = Visibility.Hidden;
                ThreadPool.QueueUserWorkItem(state => this.Load());
            }
            else {
                LoadingPanel.Visibility = Visibility.Visible;
            }
        }
    }

}
