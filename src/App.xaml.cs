using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;
using System.Windows.Media.Imaging;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.Properties;
using DrateVan.PhonTunes.ViewModel;
using Microsoft.Shell;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application, ISingleInstanceApp
    {
        private const string SINGLE_INSTANCE_NAME = "DrateVan.PhonTunes.SingleInstance";

        private Mutex _singleInstanceMutex;
        private SortingCondition _currentSortingCondition;
        private BitmapImage _okIconImage;
        private BitmapImage _failureIconImage;
        private BitmapImage _warningIconImage;
        private BitmapImage _defaultArtistCoverImage;
        private BitmapImage _defaultAlbumCoverImage;

        public static string AppName
        {
            get { return "PhonTunes"; }
        }

        /// <summary>
        /// Text of the string table for the key; a key with no entry (such as a native error code
        /// with no text) gives null.
        /// </summary>
        public static string GetResourceForKey(string key)
        {
            return Current.TryFindResource(key) as string;
        }

        /// <summary>
        /// The music downloads of this run, created at start with the tasks left unfinished last
        /// time.
        /// </summary>
        public static MusicDownloadQueue DownloadQueue { get; private set; }

        /// <summary>
        /// The folder downloaded music goes to, ending in a separator so a file name can follow.
        /// </summary>
        public static string DownloadFilePath
        {
            get
            {
                string path = DownloadInfoCache.GetCache().DownloadFilePath;
                return path.EndsWith(Path.DirectorySeparatorChar.ToString()) ? path : path + Path.DirectorySeparatorChar;
            }
        }

        public Window ApplicationMainWindow { get; set; }

        public MainViewModel MainViewModel { get; set; }

        /// <summary>
        /// Raised when the sorting of the song lists changes.
        /// </summary>
        public event EventHandler SortingConditionChanged;

        public SortingCondition CurrentSortingCondition
        {
            get { return _currentSortingCondition; }
            set
            {
                _currentSortingCondition = value;
                if (SortingConditionChanged != null)
                {
                    SortingConditionChanged(this, EventArgs.Empty);
                }
            }
        }

        public BitmapImage OkIconImage
        {
            get { return _okIconImage ?? (_okIconImage = LoadImage("success_b.png")); }
        }

        public BitmapImage FailureIconImage
        {
            get { return _failureIconImage ?? (_failureIconImage = LoadImage("failure_b.png")); }
        }

        public BitmapImage WarningIconImage
        {
            get { return _warningIconImage ?? (_warningIconImage = LoadImage("warning_b.png")); }
        }

        public BitmapImage DefaultArtistCoverImage
        {
            get { return _defaultArtistCoverImage ?? (_defaultArtistCoverImage = LoadImage("people_normal.png")); }
        }

        public BitmapImage DefaultAlbumCoverImage
        {
            get { return _defaultAlbumCoverImage ?? (_defaultAlbumCoverImage = LoadImage("list_album_normal.png")); }
        }

        public bool? NotifyUserWithErrorMessage(string message)
        {
            return ShowMessageDialog(new PhonTunesMessageDialogViewModel(message));
        }

        public bool? NotifyUserWithErrorMessage(string message, MessageType messageType, string title)
        {
            return ShowMessageDialog(new PhonTunesMessageDialogViewModel(message, messageType, title));
        }

        public bool? NotifyUserWithErrorMessage(string message, MessageType messageType, string title, MessageDialogButtonType buttonType)
        {
            return ShowMessageDialog(new PhonTunesMessageDialogViewModel(message, messageType, title, buttonType));
        }

        /// <summary>
        /// Shows the message under a heading (titleMessage), in the styled layout.
        /// </summary>
        public bool? NotifyUserWithErrorMessage(string message, string titleMessage, MessageType messageType, string title)
        {
            var viewModel = new PhonTunesMessageDialogViewModel(message, messageType, title) { TitleMessage = titleMessage };
            return ShowMessageDialog(viewModel);
        }

        /// <summary>
        /// A second launch hands its command line to this instance: its first argument is a
        /// registration key.
        /// </summary>
        public bool SignalExternalCommandLineArgs(IList<string> args)
        {
            if (args.Count > 0)
            {
                VersionFunctionController.AddRegisterKey(args[0]);
            }
            if (ApplicationMainWindow != null)
            {
                ApplicationMainWindow.Activate();
            }
            return true;
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            bool isFirstInstance;
            _singleInstanceMutex = new Mutex(true, SINGLE_INSTANCE_NAME, out isFirstInstance);
            if (!isFirstInstance)
            {
                SendCommandLineToFirstInstance(e.Args);
                StartupUri = null;
                Shutdown();
                return;
            }
            new Thread(ListenForCommandLines) { IsBackground = true }.Start();
            // The online music view opens the page the user setting names.
            Resources["Music_Home_Page"] = Settings.Default.MusicHomePage;
            DownloadQueue = new MusicDownloadQueue();
            DownloadQueue.LoadUndownloadedTasks(DownloadInfoCache.GetCache().GetUndownloadedTasks());
            MusicDownloadQueue.CleanupTempFiles();
            base.OnStartup(e);

            // Until the user asks not to be reminded, each start tells when iTunes is missing; the
            // warning stays over the splash and main windows that open after it.
            if (UILogicFunctionsMapping.IsNeedCheckiTunes() != 0 && UILogicFunctionsMapping.AppGetItunesState() != 0)
            {
                new OnItunesAlarmWindow { Topmost = true }.Show();
            }
        }

        private bool? ShowMessageDialog(PhonTunesMessageDialogViewModel viewModel)
        {
            var window = new MessageDialogWindow(viewModel);
            if (ApplicationMainWindow != null && ApplicationMainWindow.IsVisible)
            {
                window.Owner = ApplicationMainWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            window.ShowDialog();
            return viewModel.DialogResult;
        }

        private static BitmapImage LoadImage(string fileName)
        {
            var image = new BitmapImage(new Uri("pack://application:,,,/Images/" + fileName));
            image.Freeze();
            return image;
        }

        private static void SendCommandLineToFirstInstance(string[] args)
        {
            using (var pipe = new NamedPipeClientStream(".", SINGLE_INSTANCE_NAME, PipeDirection.Out))
            {
                try
                {
                    pipe.Connect(3000);
                }
                catch (TimeoutException)
                {
                    // The first instance is not listening yet: the command line is dropped.
                    return;
                }
                using (var writer = new StreamWriter(pipe))
                {
                    writer.Write(string.Join("\n", args));
                }
            }
        }

        private void ListenForCommandLines()
        {
            while (true)
            {
                using (var pipe = new NamedPipeServerStream(SINGLE_INSTANCE_NAME, PipeDirection.In))
                {
                    pipe.WaitForConnection();
                    string text = new StreamReader(pipe).ReadToEnd();
                    var args = text.Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    Dispatcher.BeginInvoke(new Action(() => SignalExternalCommandLineArgs(args)));
                }
            }
        }
    }
}
