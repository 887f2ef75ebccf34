/*
 * Runs the main window: it loads config.xml, applies the -d, -s and -q switches, and on load
 * either starts a download at once, polls for a connection every second until one appears, or
 * waits for the user. A download runs a plug-in on a worker thread and passes this window to it
 * through Init. The callbacks below update the labels, the preview and the download button, and
 * the end callback sets the wallpaper through the Active Desktop COM interface when auto set is
 * on (the setting or -s) and may quit.
 * bDownloading is true from the begin callback to the end callback, and while it is true
 * Window_Closing refuses to close.
 */
namespace WpfMissMaggie
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Forms;
    using System.Windows.Markup;
    using System.Windows.Media.Imaging;
    using System.Windows.Navigation;
    using System.Windows.Threading;
    using MissMaggie;
    using WallPaper;
    using WallPaper.Download;

    /// <summary>
    /// WindowMain.xaml 的交互逻辑
    /// </summary>
    public partial class WindowMain : Window, IHost
    {
        /// <summary>
        /// Created in Window_Loaded and started there only when auto download finds no connection;
        /// its tick handler stops it once a connection exists, so it fires the download at most
        /// once.
        /// </summary>
        DispatcherTimer timerCheckInternet;
        /// <summary>
        /// Null until LoadConfig runs in Window_Loaded; every handler that reads it assumes the
        /// window has loaded.
        /// </summary>
        Config config;
        PluginManager pluginManager = new PluginManager();
        /// <summary>
        /// Written by the begin and end callbacks and read by Window_Closing to block closing
        /// mid-download.
        /// </summary>
        bool bDownloading = false;
        NotifyIcon notifyIconMain;

        /// <summary>
        /// Returns true when the system reports an internet connection; the reserved argument must
        /// be 0 and the returned flags are not used here.
        /// </summary>
        [DllImport("wininet.dll", CharSet = CharSet.Auto)]
        private static extern bool InternetGetConnectedState(out int connectionDescription, int reservedValue);

        public WindowMain()
        {
            InitializeComponent();
        }

        private void MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            MinimizeToTray();
        }

        /// <summary>
        /// The MaxWidth and MaxHeight set in Window_Loaded bound how large the borderless window
        /// grows when maximized.
        /// </summary>
        private void Maximize_Click(object sender, RoutedEventArgs e)
        {
            if (this.WindowState != System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Maximized;
                this.spButtons.Margin = new Thickness(0, 3, 5, 0);
            }
            else
            {
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }

        /// <summary>
        /// Resolves config.xml next to the executable rather than in the working directory, so the
        /// file is found however the program was started. The whole config object is replaced, so
        /// switch overrides made in Window_Loaded are lost on a reload.
        /// </summary>
        private void LoadConfig()
        {
            string strCurDir;
            string strConfigFile;

            strCurDir = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
            strConfigFile = Path.Combine(strCurDir, "config.xml");

            config = Config.LoadFromFile(strConfigFile);
        }

        private void ButtonConfig_Click(object sender, RoutedEventArgs e)
        {
            WindowConfig dlg;

            dlg = new WindowConfig();
            dlg.Owner = this;
            // Reloads only when the dialog returns true; a cancelled dialog keeps the settings in
            // memory.
            if (dlg.ShowDialog() == true)
            {
                LoadConfig();
            }
        }

        private void ButtonAbout_Click(object sender, RoutedEventArgs e)
        {
            WindowAbout dlg;

            dlg = new WindowAbout();
            dlg.Owner = this;
            dlg.ShowDialog();
        }

        /// <summary>
        /// Clears the previous result, then does the lookup and download on a new thread so the UI
        /// stays responsive. If no plug-in matches config.PluginFileName, the thread ends and the
        /// fields stay blank. The button is disabled only when the plug-in calls
        /// OnBeginDownloading.
        /// </summary>
        private void buttonDownload_Click(object sender, RoutedEventArgs e)
        {
            labelProgress.Content = "";
            labelTime.Content = "";
            labelTitle.Content = "";
            pictureBoxPreview.Source = null;

            // A new Thread is a foreground thread by default, so the process stays alive until the
            // download finishes.
            Thread t = new Thread(
                () =>
                {
                    IPlugin plugin;

                    plugin = pluginManager.GetPlugin(config.PluginFileName);
                    if (plugin != null)
                    {
                        plugin.Init(this);
                        plugin.StartDownload(config.StoreFolder);
                    }
                }
            );
            t.Start();
        }

        /// <summary>
        /// May be called from the worker thread; Invoke at Send priority is synchronous, so the
        /// caller waits until the label shows the new step.
        /// </summary>
        void UpdateProgress(string step)
        {
            if (labelProgress.CheckAccess() == false)
            {
                labelProgress.Dispatcher.Invoke(DispatcherPriority.Send,
                    new ThreadStart(() => { labelProgress.Content = step; })
                    );
            }
            else
            {
                labelProgress.Content = step;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            int dwFlag;
            string[] args;

            // Sizes the maximized window to the desktop work area.
            MaxWidth = SystemParameters.WorkArea.Width + 6;
            MaxHeight = SystemParameters.WorkArea.Height;

            LoadConfig();
            args = Environment.GetCommandLineArgs();
            // Switches match case-insensitively and may repeat or combine, for example "-d -s -q"
            // sets all three flags. They change only the in-memory config, and unknown arguments
            // are ignored.
            if (args != null && args.Length >= 2)
            {
                for (int i = 1; i < args.Length; i++)
                {
                    if (args[i].Equals("-d", StringComparison.OrdinalIgnoreCase))
                    {
                        config.AutoDownload = true;
                    }
                    if (args[i].Equals("-s", StringComparison.OrdinalIgnoreCase))
                    {
                        config.AutoSetWallPaper = true;
                    }
                    if (args[i].Equals("-q", StringComparison.OrdinalIgnoreCase))
                    {
                        config.AutoQuit = true;
                    }
                }
            }

            notifyIconMain = new System.Windows.Forms.NotifyIcon();
            notifyIconMain.BalloonTipText = "MissMaggie壁纸秘书";
            notifyIconMain.Icon = WpfMissMaggie.Properties.Resources.office_girl;
            notifyIconMain.Text = "MissMaggie壁纸秘书";
            notifyIconMain.Visible = true;
            notifyIconMain.DoubleClick += new System.EventHandler(this.notifyIconMain_DoubleClick);

            // Creates the folder before any download, so a plug-in can write into it on first run.
            if (Directory.Exists(config.StoreFolder) == false)
            {
                Directory.CreateDirectory(config.StoreFolder);
            }

            timerCheckInternet = new DispatcherTimer();
            timerCheckInternet.Interval = new TimeSpan(0, 0, 1);
            timerCheckInternet.Tick += new EventHandler(this.timerCheckInternet_Tick);

            // Minimizing comes before the download check, so an auto download also runs while the
            // window is hidden in the tray.
            if (config.AutoMinimize)
            {
                MinimizeToTray();
            }

            if (config.AutoDownload)
            {
                bool bConnect;

                // Offline: show a waiting message and let the one-second timer start the download.
                // Online: start it at once.
                bConnect = InternetGetConnectedState(out dwFlag, 0);
                if (bConnect == false)
                {
                    UpdateProgress("建立互联网连接后，可自动开始下载。");

                    timerCheckInternet.IsEnabled = true;
                    timerCheckInternet.Start();
                }
                else
                {
                    buttonDownload_Click(sender, e);
                }
            }

        }

        /// <summary>
        /// Sets the path first, then the display style; dwSize must hold the struct's marshalled
        /// size for the COM call to accept it. Any mode not matched below leaves dwStyle at its
        /// default value. ApplyChanges with AD_APPLY_ALL makes both settings take effect.
        /// </summary>
        private void SetWallPaper(string strResultFile)
        {
            ActiveDesktop wp;
            IActiveDesktop iWp;

            wp = new ActiveDesktop();
            iWp = wp as IActiveDesktop;
            if (iWp != null)
            {
                iWp.SetWallpaper(strResultFile, 0);
                WALLPAPEROPT op;
                op = new WALLPAPEROPT();
                op.dwSize = Marshal.SizeOf(op);
                if (config.Mode == Config.WallPaperMode.Center)
                {
                    op.dwStyle = WPSTYLE.WPSTYLE_CENTER;
                }
                else if (config.Mode == Config.WallPaperMode.Stretch)
                {
                    op.dwStyle = WPSTYLE.WPSTYLE_STRETCH;
                }
                else if (config.Mode == Config.WallPaperMode.Tile)
                {
                    op.dwStyle = WPSTYLE.WPSTYLE_TILE;
                }
                else if (config.Mode == Config.WallPaperMode.CropToFit)
                {
                    op.dwStyle = WPSTYLE.WPSTYLE_MAXIMIZE;
                }
                else if (config.Mode == Config.WallPaperMode.KeepAspect)
                {
                    op.dwStyle = WPSTYLE.WPSTYLE_KEEPASPECT;
                }

                iWp.SetWallpaperOptions(ref op, 0);
                iWp.ApplyChanges(AD_APPLY.AD_APPLY_ALL);
            }
            // Releases the COM object even when the cast to IActiveDesktop fails.
            Marshal.ReleaseComObject(wp);
            wp = null;
        }

        /// <summary>
        /// Host callback that may arrive off the UI thread, so it marshals the button change.
        /// Disabling the button stops a second download from starting while this one runs.
        /// </summary>
        public void OnBeginDownloading()
        {
            if (buttonDownload.Dispatcher.CheckAccess() == false)
            {
                buttonDownload.Dispatcher.Invoke(DispatcherPriority.Send,
                    new ThreadStart(() => { buttonDownload.IsEnabled = false; }));
            }
            else
            {
                buttonDownload.IsEnabled = false;
            }
            bDownloading = true;
        }

        public void OnProgressChanged(string step)
        {
            UpdateProgress(step);
        }

        /// <summary>
        /// An empty strResultFile means no file to use, and with auto set off the wallpaper is not
        /// changed. Otherwise the wallpaper is set on the UI thread before the button is re-enabled.
        /// </summary>
        public void OnEndDownloading(string strResultFile)
        {
            if (strResultFile.Length > 0 && config.AutoSetWallPaper)
            {
                this.Dispatcher.Invoke(
                        DispatcherPriority.Normal,
                        (ThreadStart)delegate
                        {
                            SetWallPaper(strResultFile);
                        });
            }
            if (buttonDownload.Dispatcher.CheckAccess() == false)
            {
                buttonDownload.Dispatcher.Invoke(DispatcherPriority.Send,
                    new ThreadStart(() => { buttonDownload.IsEnabled = true; }));
            }
            else
            {
                buttonDownload.IsEnabled = true;
            }
            // Must be cleared before the Close call below, or Window_Closing would cancel the
            // close and show its waiting message.
            bDownloading = false;

            // With auto quit the window closes and the application shuts down once the download
            // ends, which makes "-d -q" a run-once mode.
            if (config.AutoQuit)
            {
                if (this.Dispatcher.CheckAccess() == false)
                {
                    this.Dispatcher.Invoke(DispatcherPriority.Send,
                        new ThreadStart(() => 
                        {
                            this.Close();
                            notifyIconMain.Visible = false;
                            System.Windows.Application.Current.Shutdown();
                        }));
                }
                else
                {
                    this.Close();
                    System.Windows.Application.Current.Shutdown();
                }
            }
        }

        /// <summary>
        /// Updates the title and time labels on the UI thread; strDescription is not shown.
        /// </summary>
        public void OnImageInfoChanged(string strTitle, string strPublicationTime, string strDescription)
        {
            if (labelTitle.Dispatcher.CheckAccess() == false)
            {
                labelTitle.Dispatcher.Invoke(DispatcherPriority.Send,
                    new ThreadStart(() => { labelTitle.Content = strTitle; }));
            }
            else
            {
                labelTitle.Content = strTitle;
            }
            if (labelTime.Dispatcher.CheckAccess() == false)
            {
                labelTime.Dispatcher.Invoke(DispatcherPriority.Send,
                    new ThreadStart(() => { labelTime.Content = strPublicationTime; }));
            }
            else
            {
                labelTime.Content = strPublicationTime;
            }
        }

        /// <summary>
        /// The file is loaded from a Uri built from strFileName, so the name must be an absolute
        /// path; the Uri constructor throws on a relative one.
        /// </summary>
        public void OnImagePreviewChanged(string strFileName)
        {
            if (pictureBoxPreview.Dispatcher.CheckAccess() == false)
            {
                pictureBoxPreview.Dispatcher.Invoke(DispatcherPriority.Send,
                    new ThreadStart(() => 
                    { 
                        BitmapImage bi;

                        bi = new BitmapImage();
                        bi.BeginInit();
                        bi.UriSource = new Uri(strFileName);
                        bi.EndInit();
                        pictureBoxPreview.Source = bi; 
                    }));
            }
            else
            {
                BitmapImage bi;

                bi = new BitmapImage();
                bi.BeginInit();
                bi.UriSource = new Uri(strFileName);
                bi.EndInit();
                pictureBoxPreview.Source = bi; 
            }
        }

        /// <summary>
        /// While a download runs, the close is cancelled with a message. Otherwise the tray icon is
        /// hidden so it does not stay in the notification area after exit.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (bDownloading == true)
            {
                System.Windows.MessageBox.Show("请等待到下载完成，然后退出");

                e.Cancel = true;
            }
            else
            {
                notifyIconMain.Visible = false;

                e.Cancel = false;
            }
        }

        /// <summary>
        /// Polls once a second. On the first connected tick the timer is stopped before the
        /// download starts, so it cannot fire again. The click handler ignores its arguments, so
        /// nulls are fine.
        /// </summary>
        private void timerCheckInternet_Tick(object sender, EventArgs e)
        {
            int nFlag;
            bool bConnect;

            bConnect = InternetGetConnectedState(out nFlag, 0);
            if (bConnect == true)
            {
                timerCheckInternet.IsEnabled = false;
                timerCheckInternet.Stop();

                buttonDownload_Click(null, null);
            }
        }

        /// <summary>
        /// Opens the download folder in Explorer.
        /// </summary>
        private void ButtonExplore_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("explorer.exe", config.StoreFolder);
        }

        /// <summary>
        /// While the window is hidden and out of the taskbar, the tray icon is the only way back,
        /// through a double-click.
        /// </summary>
        private void MinimizeToTray()
        {
            this.Hide();
            ShowInTaskbar = false;
            notifyIconMain.Visible = true;
        }

        /// <summary>
        /// The reverse of MinimizeToTray: the window shows in the normal state and the tray icon is
        /// hidden.
        /// </summary>
        private void RestoreFromTray()
        {
            this.Show();
            ShowInTaskbar = true;
            WindowState = System.Windows.WindowState.Normal;
            notifyIconMain.Visible = false;
        }

        private void notifyIconMain_DoubleClick(object sender, EventArgs e)
        {
            RestoreFromTray();
        }

        /// <summary>
        /// Sends the window to the tray whenever a size change leaves it minimized, so it never
        /// sits minimized in the taskbar.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                MinimizeToTray();
            }
        }

        /// <summary>
        /// Opens the link in the system's default handler. Setting Handled stops the window from
        /// trying to navigate itself.
        /// </summary>
        private void linkLabelAuthor_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            ProcessStartInfo sInfo = new ProcessStartInfo(e.Uri.AbsoluteUri);
            Process.Start(sInfo);
            e.Handled = true;
        }
    }
}
