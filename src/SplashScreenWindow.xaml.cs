/*
 * Drives the splash screen. The constructor starts an update check and waits for Loaded; two
 * seconds after loading, a timer creates the MainViewModel, stores it on App, initialises its
 * transfer context and listens for its computer-device-ready event. The first ready event creates
 * the main window, and when that window reports ReadyToShow it becomes the App main window and the
 * splash fades out. Once the fade finishes, the splash is collapsed and the main window is shown,
 * and closing the main window also closes the splash.
 */
namespace DrateVan.PhonTunes
{
    using System;
    using System.Windows;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using DrateVan.PhonTunes.ViewModel;

    /// <summary>
    /// SplashScreenWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SplashScreenWindow : Window
    {
        private MainViewWindow _mainViewWindow;

        public SplashScreenWindow()
        {
            InitializeComponent();
            //check update
            VersionFunctionController.GetController().BeginCheckForUpdate();

            this.Loaded += new RoutedEventHandler(SplashScreenWindow_Loaded);
        }

        private void SplashScreenWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The two-second delay lets the splash render before the main view model is built on
            // the UI thread.
            DispatcherTimer delayLoadingTimer = new DispatcherTimer() { Interval = TimeSpan.FromSeconds(2)};
            delayLoadingTimer.Tick += (d, e1) =>
                {
                    // Stopping first makes the setup run only once; otherwise the timer would fire
                    // every two seconds.
                    delayLoadingTimer.Stop();
                    MainViewModel model = new MainViewModel();
                    (Application.Current as App).MainViewModel = model;
                    //init engine and status
                    model.InitTransferContext();
                    model.ComputerDeviceReadyToShow += ComputerDevice_ReadyToShow;
                };
            delayLoadingTimer.Start();
        }

        void mainViewWindow_Closed(object sender, EventArgs e)
        {
            this.Close();
        }

        private void ComputerDevice_ReadyToShow(object sender, EventArgs args)
        {
            // Later ready events are ignored once a main window is created, even before it is
            // registered, so only one MainViewWindow is created.
            if (_mainViewWindow == null)
            {
                this.InitMainViewWindow();
            }
        }

        private void InitMainViewWindow()
        {
            _mainViewWindow = new MainViewWindow();
            // Registering the main window and starting the fade wait until the main window says it
            // is ready.
            _mainViewWindow.ReadyToShow += (d, e) => { (Application.Current as App).ApplicationMainWindow = _mainViewWindow; this.StartAmintionFade(); };
            // The splash stays open but hidden while the main window runs, so closing the main
            // window must close the splash as well.
            _mainViewWindow.Closed += new EventHandler(mainViewWindow_Closed);
        }

        private void StartAmintionFade()
        {
            Storyboard sb = new Storyboard();
            // Fades Window.Opacity from 1 to 0 over one second; sb_Completed runs when the fade
            // ends.
            DoubleAnimation da = new DoubleAnimation() { From = 1, To = 0, Duration = new Duration(TimeSpan.FromSeconds(1)) };
            Storyboard.SetTarget(da, this);
            Storyboard.SetTargetProperty(da, new PropertyPath(Window.OpacityProperty));
            sb.Children.Add(da);
            sb.Completed += new EventHandler(sb_Completed);
            sb.Begin();

        }

        void sb_Completed(object sender, EventArgs e)
        {
            // Collapses the splash rather than closing it, because it is still needed to handle
            // the main window's Closed event.
            this.Visibility = System.Windows.Visibility.Collapsed;
            this.ShowInTaskbar = false;
            _mainViewWindow.Show();
        }
    }
}
