/*
 * Shows the two newest items of each configured feed as embedded browser pages laid out in a
 * panel. The constructor sizes the window to half the work area and, if a network is available,
 * queues Load on the thread pool; otherwise it shows the connection panel. Load reads every
 * address in listUrl on that worker thread and collects up to two items per feed. It then posts a
 * single Background-priority callback to the UI dispatcher, which builds one button per item, each
 * wrapping a Frame that hosts a Windows Forms WebBrowser. The refresh button repeats the
 * constructor's network check and load, adding new buttons to StackFlux next to any already there.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.ServiceModel.Syndication;
using System.Linq;
using System.Windows;
using System.Runtime.InteropServices;

using System.Diagnostics;

using System.Windows.Controls;

using System.Windows.Forms.Integration;
using System.Windows.Input;
using System.Media;

namespace RssFluxWindow
{
    /// <summary>
    /// Logique d'interaction pour RssFluxView.xaml
    /// </summary>
    public partial class RssFluxView : Window
    {
        /// <summary>
        /// Feed addresses that Load reads in order. They are filled in the constructor before any
        /// load is queued, and after that they are only read.
        /// </summary>
        List<string> listUrl;
        
        /// <summary>
        /// Volume value that Load writes back to the default wave output device after it has queued
        /// the UI work.
        /// </summary>
        uint _savedVolume;


        [DllImport("winmm.dll")]
        public static extern int waveOutGetVolume(IntPtr h, out uint dwVolume);

        /// <summary>
        /// Bindings to the winmm wave output volume functions. IntPtr.Zero as the handle targets
        /// the default device, and a return value of zero means success.
        /// </summary>
        [DllImport("winmm.dll")]
        public static extern int waveOutSetVolume(IntPtr h, uint dwVolume);


        public RssFluxView()
        {
            InitializeComponent();

            listUrl = new List<string>();
            listUrl.Add("http://www.joystiq.com/mobile/rss.xml");
            listUrl.Add("http://www.jeuxactu.com/rss/tips.rss");

            WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;

            // Half the work area, so a 1920×1040 work area gives a 960×520 window. This has to
            // come before the connection panel's margin, which reads Width and Height.
            this.Width = SystemParameters.WorkArea.Width/2;
            this.Height = SystemParameters.WorkArea.Height/2;


            // StackFlux gets the full work-area width and a fixed height of 800, whatever the
            // window's own size is.
            StackFlux.Width = SystemParameters.WorkArea.Width;
            StackFlux.Height = 800;


            // Offsets the connection panel by the window's width and height from the top-left of
            // its container.
            StackPanelConnection.Margin = new Thickness(this.Width, this.Height, 0, 0);

           
            // This only checks for any usable network interface, not whether the feed hosts
            // answer, so Load still has to cope with failed downloads.
            if(System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                StackPanelConnection.Visibility = System.Windows.Visibility.Collapsed;

                // Load runs on a thread-pool thread so the constructor returns without waiting for
                // the downloads. Load sends its UI changes back through the dispatcher.
                System.Threading.ThreadPool.QueueUserWorkItem(state => Load());
            }
            else
            {
                StackPanelConnection.Visibility = System.Windows.Visibility.Visible;
            }
                
            // Escape only hides the window, so the same instance can be shown again with its
            // loaded content.
            this.KeyDown += keyDownEvent;
        }


        void keyDownEvent(Object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                Hide();
            }
        }


        /// <summary>
        /// Runs on a worker thread and must not touch controls directly. Every control is created
        /// and added inside the dispatcher callback.
        /// </summary>
        public void Load()
        {
            try
            {
                List<SyndicationItem> feeds = new List<SyndicationItem>();
                
                try
                {
                    foreach (string url in listUrl)
                    {
                        List<SyndicationItem> feedReadByUrl = new List<SyndicationItem>();
                        // The default setting, Prohibit, makes the reader throw on any feed that
                        // declares a DTD. Ignore lets such feeds parse.
                        XmlReaderSettings readerSettings = new XmlReaderSettings();
                        readerSettings.DtdProcessing = DtdProcessing.Ignore;

                        // The per-address try means a bad address or a malformed feed skips only
                        // that feed, and the loop goes on with the next one.
                        try
                        {
                            using (XmlReader mXMLReader = XmlReader.Create(url, readerSettings))
                            {

                                SyndicationFeed feed = SyndicationFeed.Load(mXMLReader);
                                
                                
                                if (feed.Items.FirstOrDefault() != null)
                                {
                                    // A feed with ten items contributes two, and a feed with one
                                    // item contributes one.
                                    feedReadByUrl = feed.Items.Take(2).ToList<SyndicationItem>();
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
                finally
                {
                    
                         // Posting from finally means whatever was collected so far is still
                         // displayed even if the loop throws. Background priority queues the
                         // callback behind input and rendering work.
                         Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                         {

                             for (int j = 0; j < feeds.Count; j++)
                             {
                                   // Items without links are skipped, since each button shows the
                                   // item's first link.
                                   if (feeds[j].Links.Count == 0)
                                       continue;
                                   System.Windows.Forms.WebBrowser vWebBrowser = new System.Windows.Forms.WebBrowser();
                                   vWebBrowser.Url = new System.Uri(feeds[j].Links[0].Uri.AbsoluteUri, System.UriKind.RelativeOrAbsolute);
                                   vWebBrowser.ScriptErrorsSuppressed = true;
                                   vWebBrowser.Navigate(feeds[j].Links[0].Uri.AbsoluteUri);
                                   vWebBrowser.Width = 540;
                                
                                   vWebBrowser.Height = 540;

                                   vWebBrowser.Scale(new System.Drawing.SizeF(250, 250));
                                   
                                   vWebBrowser.ScrollBarsEnabled = true;

                                   Frame vFrame = new Frame();
                                   vFrame.Margin = new Thickness(10);
                                  
                                   vFrame.Width = 540;
                                   vFrame.Height = 540;

                                   // WindowsFormsHost is what lets the Windows Forms browser sit
                                   // inside the WPF Frame.
                                   WindowsFormsHost host = new WindowsFormsHost();
                                   host.Width = 540;
                                   host.Height = 540;
                                   host.Child = vWebBrowser;

                                   vFrame.Content = host;

                                   Button vButton = new Button();
                                   vButton.MouseEnter += new System.Windows.Input.MouseEventHandler(b_MouseEnter);
                                   vButton.MouseLeave += new System.Windows.Input.MouseEventHandler(b_MouseLeave);

                                   vButton.Background = System.Windows.Media.Brushes.Transparent;
                                   vButton.Content = vFrame;

                                   vButton.Margin = new Thickness(5);
                                   vButton.BorderBrush = System.Windows.Media.Brushes.GreenYellow;
                                   vButton.BorderThickness = new Thickness(2);

                                   vButton.Width = 550;
                                   vButton.Height = 550;

                                   // Buttons are only ever appended here. Each Load, including one
                                   // from refresh, adds to the existing children.
                                   StackFlux.Children.Add(vButton);

                                   System.Threading.Thread.SpinWait(3000);
                             }
                         }), System.Windows.Threading.DispatcherPriority.Background);
                }

                // This runs on the worker right after BeginInvoke returns, so it can happen before
                // the queued UI callback has run.
                waveOutSetVolume(IntPtr.Zero, this._savedVolume);
            }
            catch (System.Xml.XmlException e)
            {

            }
        }




        /// <summary>
        /// DragMove is valid only while the left mouse button is down, so this handler belongs on a
        /// left-button-down event of the window itself.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, EventArgs e)
        {
            (sender as Window).DragMove();
        }

        private void b_MouseLeave(Object sender, MouseEventArgs e)
        {
            
        }

        private void b_MouseEnter(Object sender, MouseEventArgs e)
        {

        }


        protected void FluxRss_Click(Object sender, EventArgs e)
        {
            Hide();
        }

        private void Window_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            
            // Normal goes to Maximized, and any other state, including Minimized, goes back to
            // Normal.
            this.WindowState = this.WindowState == System.Windows.WindowState.Normal ? System.Windows.WindowState.Maximized : System.Windows.WindowState.Normal;
            
           
        }

        /// <summary>
        /// Same network check and background load as the constructor.
        /// </summary>
        private void btnRefersh_Click(object sender, System.Windows.RoutedEventArgs e)
        {

            if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
            {
                StackPanelConnection.Visibility = System.Windows.Visibility.Collapsed;

                System.Threading.ThreadPool.QueueUserWorkItem(state => Load());
            }
            else
            {
                StackPanelConnection.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
