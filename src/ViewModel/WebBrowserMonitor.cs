/*
 * Wraps a Windows Forms WebBrowser to find MP3 files and queue them for download. A navigation to
 * an .mp3 address, or a new window whose status text names one, is cancelled after asking the
 * user, and a yes queues that file through App.DownloadQueue. Any other navigation clears
 * FileUrls. Five seconds after each DocumentCompleted, the page body's href values containing
 * ".mp3" are added to FileUrls, which drives CanGetFile and the NavigationInfo text. GetTasks and
 * GetMusicDownloadQueue turn the collected addresses into download view models, and StopNavigating
 * sets a flag that Navigating honours and DocumentCompleted clears.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Net;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using System.Web;
using System.Text;
using System.Diagnostics;
using DrateVan.PhonTunes;

namespace DrateVan.PhonTunes.ViewModel
{
    public class WebBrowserMonitor : INotifyPropertyChanged
    {
        #region Fields

        private WebBrowser _webBrowser;
        /// <summary>
        /// Created on the first DocumentCompleted and reused afterwards, so only one Tick handler
        /// is ever attached; building a new timer each time would add extra handlers and extra
        /// scans.
        /// </summary>
        private DispatcherTimer _delayLoadingTimer;
        private bool _isNavigating;
        private bool _isNavigated;
        /// <summary>
        /// Last body HTML read by GetHtmlInBrowser. It is not reset between pages, so a page whose
        /// body is null is scanned using the previous page's markup.
        /// </summary>
        private string _htmlString;
        private ObservableCollection<string> _files;
        private string _currentUrl;
        /// <summary>
        /// Same text that GetHtmlInBrowser produces for a count of zero.
        /// </summary>
        private string _navigationInfo = "Songs available: 0";
        /// <summary>
        /// Set by StopNavigating, checked by _webBrowser_Navigating and reset to false by
        /// _webBrowser_DocumentCompleted.
        /// </summary>
        private bool _cancelRequested;
        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        public WebBrowser ContentBrowser
        {
            get { return _webBrowser; }
        }

        #endregion

        #region Constructor

        public WebBrowserMonitor(WebBrowser browser)
        {
            this._webBrowser = browser;
            this._webBrowser.Navigating += new WebBrowserNavigatingEventHandler(_webBrowser_Navigating);
            this._webBrowser.DocumentCompleted += _webBrowser_DocumentCompleted;
            _webBrowser.NewWindow += new System.ComponentModel.CancelEventHandler(_webBrowser_NewWindow);
            // Only sets the property here; nothing is loaded until the caller navigates the
            // browser.
            CurrentUrl = App.GetResourceForKey("Music_Home_Page");
        }

        #endregion

        #region Private

        /// <summary>
        /// Uses the browser's status text as the target address. Only an .mp3 target cancels the
        /// new window; any other window opens as usual.
        /// </summary>
        void _webBrowser_NewWindow(object sender, System.ComponentModel.CancelEventArgs e)
        {
            string currentUrl = _webBrowser.StatusText;
            if(currentUrl.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
            {
                // The dialog returns a nullable answer, and a null answer counts as No.
                if (((App)System.Windows.Application.Current).NotifyUserWithErrorMessage(string.Format("Are you sure to download the currently selected contents?"),
                  MessageType.Warning, App.AppName, MessageDialogButtonType.YesNo) ?? false)
                {
                    this.AppendSelectedTask(currentUrl);
                }
                // The window is cancelled whether the answer is yes or no, so the browser itself
                // never opens the MP3 file.
                e.Cancel = true;
            }
        }

        void _webBrowser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
        {
        }

        /// <summary>
        /// An .mp3 target is handled like a new window. Any other target is either cancelled
        /// because of a stop request, or starts a new page by clearing the collected file list.
        /// </summary>
        void _webBrowser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            string newUrl = e.Url.ToString();
            if (newUrl.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
            {
                if (((App)System.Windows.Application.Current).NotifyUserWithErrorMessage(string.Format("Download selected music?"),
                   MessageType.Warning, App.AppName, MessageDialogButtonType.YesNo) ?? false)
                {
                    this.AppendSelectedTask(newUrl);
                }
                e.Cancel = true;
            }
            else
            {
                if (_cancelRequested)
                {
                    e.Cancel = true;
                }
                else
                {
                    this.FileUrls.Clear();
                    // CanGetFile is computed from FileUrls, so it has to be announced by hand
                    // after the list changes.
                    this.OnPropertyChanged("CanGetFile");
                    this.NavigationInfo = "Navigating...";
                    this.IsNavigating = true;
                    // IsNavigating has just become true, so this sets IsNavigated to false and
                    // keeps the two flags opposite.
                    this.IsNavigated = !IsNavigating;
                }
            }
        }

        /// <summary>
        /// Builds one view model the same way GetTasks does. It also marks the model as awaiting
        /// download and passes it straight to the download queue.
        /// </summary>
        private void AppendSelectedTask(string fileUrl)
        {
            List<MusicDownloadViewModel> musicViewModelList = new List<MusicDownloadViewModel> { };
            MusicDownloadViewModel model = new MusicDownloadViewModel
            {
                Name = GetFileNameFromUrl(fileUrl),
                OriginalSite = _webBrowser.Url.GetLeftPart(UriPartial.Authority),
                TaskStatus = DownloadInfoCache.GetCache().GetTaskStatus(fileUrl)
            };
            if (fileUrl.ToLower().StartsWith("http"))
            {
                model.Url = fileUrl;
            }
            else
            {
                model.Url = new Uri(_webBrowser.Url, fileUrl).AbsoluteUri;
            }
            // The task status was looked up using the raw address, but the file path is looked up
            // using the resolved one.
            if (model.TaskStatus == TaskStatus.Downloaded)
            {
                model.DownloadFilePath = DownloadInfoCache.GetCache().GetDownloadedTaskFilePath(model.Url);
            }
            model.DownloadStatus = DownloadStatus.Await;
            musicViewModelList.Add(model);
            App.DownloadQueue.AppendDownloadUrls(musicViewModelList);
        }

        void _webBrowser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
        {
            Debug.WriteLine(string.Format("{0} : Document Completed with ReadyState {1}", DateTime.Now, (_webBrowser.ReadyState).ToString()));
            if (_delayLoadingTimer == null)
            {
                this._delayLoadingTimer = new DispatcherTimer();
                // The scan reads the body as it stands five seconds after the document completed,
                // rather than at once.
                this._delayLoadingTimer.Interval = TimeSpan.FromMilliseconds(5000);
                this._delayLoadingTimer.Tick += (m, n) =>
                    {
                        // Stopping inside Tick makes each Start produce a single scan.
                        this._delayLoadingTimer.Stop();
                        this.GetHtmlInBrowser();
                    };
            }
            this._delayLoadingTimer.Start();

            this.OnPropertyChanged("CanGoForward");
            this.OnPropertyChanged("CanGoBack");
            this.CurrentUrl = _webBrowser.Url.AbsoluteUri;

            this.IsNavigated = true;
            this.IsNavigating = false;
            // Clears any stop request so that later navigations go through again.
            this._cancelRequested = false;
        }

        #endregion

        public bool IsNavigating
        {
            get { return this._isNavigating; }
            set
            {
                if (this._isNavigating != value)
                {
                    this._isNavigating = value;
                    this.OnPropertyChanged("IsNavigating");
                }
            }
        }

        public bool IsNavigated
        {
            get { return this._isNavigated; }
            set
            {
                if (this._isNavigated != value)
                {
                    this._isNavigated = value;
                    this.OnPropertyChanged("IsNavigated");
                }
            }
        }

        public bool CanGoBack
        {
            get
            {
                return _webBrowser.CanGoBack;
            }
        }

        public bool CanGoForward
        {
            get
            {
                return _webBrowser.CanGoForward;
            }
        }

        /// <summary>
        /// Runs from the timer's Tick. Addresses are de-duplicated only within this scan and are
        /// appended to FileUrls without clearing it, because clearing happens only in
        /// _webBrowser_Navigating.
        /// </summary>
        private void GetHtmlInBrowser()
        {
            this.NavigationInfo = "Analyzing...";
            if (_webBrowser.Document.Body != null) _htmlString = _webBrowser.Document.Body.InnerHtml;
            var hasHtml = !string.IsNullOrEmpty(_htmlString);
            this.OnPropertyChanged("CanGetUrl");

            if (hasHtml)
            {
                var urlList = WebBrowserMonitor.GetUrls(_htmlString);
                List<string> validFileList = new List<string>();
                foreach (var fileUrl in urlList)
                {
                    // IndexOf here is case-sensitive and matches anywhere after the first
                    // character. "a.mp3?x=1" is kept, but "A.MP3" is not, unlike the
                    // case-insensitive EndsWith check used for navigations.
                    if (fileUrl.IndexOf(".mp3") > 0)
                    {
                        if (!validFileList.Contains(fileUrl))
                        {
                            validFileList.Add(fileUrl);
                        }
                    }
                }
                if (validFileList.Count > 0)
                {

                    foreach (var fileUrl in validFileList)
                    {
                        this.FileUrls.Add(fileUrl);
                    }
                }
                this.OnPropertyChanged("CanGetFile");
            }
            this.NavigationInfo = string.Format("Songs available: {0}", this.FileUrls.Count);
        }

        /// <summary>
        /// Performs the same scan as GetHtmlInBrowser on a string downloaded by WebClient. If the
        /// download fails, the error is logged, FileUrls is left as it was, and the status text is
        /// still refreshed.
        /// </summary>
        void downloadClient_DownloadStringCompleted(object sender, DownloadStringCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                _htmlString = e.Result;
                var hasHtml = !string.IsNullOrEmpty(_htmlString);
                this.OnPropertyChanged("CanGetUrl");

                if (hasHtml)
                {
                    var urlList = WebBrowserMonitor.GetUrls(_htmlString);
                    List<string> validFileList = new List<string>();
                    foreach (var fileUrl in urlList)
                    {
                        if (fileUrl.IndexOf(".mp3") > 0)
                        {
                            if (!validFileList.Contains(fileUrl))
                            {
                                validFileList.Add(fileUrl);
                            }
                        }
                    }
                    if (validFileList.Count > 0)
                    {

                        foreach (var fileUrl in validFileList)
                        {
                            this.FileUrls.Add(fileUrl);
                        }
                    }
                    this.OnPropertyChanged("CanGetFile");
                }
            }
            else
            {
                System.Diagnostics.Debug.WriteLine("download string failed, error message is :" + e.Error.Message);
            }
            this.NavigationInfo = string.Format("Songs available: {0}", this.FileUrls.Count);
        }

        public ObservableCollection<string> FileUrls
        {
            get
            {
                // Created on first access, so the list is never null.
                return this._files ?? (this._files = new ObservableCollection<string>());
            }
        }

        public string CurrentUrl
        {
            get { return this._currentUrl; }
            set
            {
                // Ignores differences in case only, so a change of case alone raises no
                // notification.
                if (!String.Equals(this._currentUrl, value, StringComparison.OrdinalIgnoreCase))
                {
                    this._currentUrl = value;
                    this.OnPropertyChanged("CurrentUrl");
                }
            }
        }

        public bool CanGetFile
        {
            // Adding to FileUrls does not raise this property's notification; code that changes
            // the list raises "CanGetFile" itself.
            get { return this.FileUrls.Count > 0; }
        }

        public void NavigateBack()
        {
            if (_webBrowser.CanGoBack)
            {
                _webBrowser.GoBack();
            }
        }

        public void NavigateForward()
        {
            if (_webBrowser.CanGoForward)
            {
                _webBrowser.GoForward();
            }
        }

        public void Refresh()
        {
            // Ignored while a page is loading. Otherwise it navigates again to the current
            // address, which passes through _webBrowser_Navigating and clears FileUrls.
            if (!this.IsNavigating)
            {
                _webBrowser.Navigate(_webBrowser.Url);
            }
        }

        public void StopNavigating()
        {
            // Only sets a flag, and only while a page is loading, whose DocumentCompleted clears it;
            // the page currently loading is not stopped, only navigations that begin afterwards are
            // cancelled.
            this._cancelRequested = _webBrowser.IsBusy;
        }

        /// <summary>
        /// Goes through _webBrowser_Navigating like any other navigation, so a pending stop request
        /// cancels it.
        /// </summary>
        public void GoHome()
        {
            _webBrowser.Navigate(App.GetResourceForKey("Music_Home_Page"));
        }

        public string NavigationInfo
        {
            get { return this._navigationInfo; }
            set
            {
                // The default comparison is case-sensitive, unlike the one used for CurrentUrl.
                if (!String.Equals(this._navigationInfo, value))
                {
                    this._navigationInfo = value;
                    this.OnPropertyChanged("NavigationInfo");
                }
            }
        }

        #region Interop

        /// <summary>
        /// Declares the COM service-provider interface. PreserveSig makes QueryService return its
        /// HRESULT as an int instead of throwing an exception on failure.
        /// </summary>
        [ComImport]
        [Guid("6D5140C1-7436-11CE-8034-00AA006009FA")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IOleServiceProvider
        {
            [PreserveSig]
            int QueryService([In] ref Guid guidService, [In] ref Guid riid,
                [MarshalAs(UnmanagedType.IDispatch)] out object ppvObject);
        }

        #endregion

        #region Others

        /// <summary>
        /// Builds view models for the collected addresses the same way AppendSelectedTask does, but
        /// does not set their download status or queue them. It returns an empty list when FileUrls
        /// is empty.
        /// </summary>
        internal List<MusicDownloadViewModel> GetTasks()
        {
            List<MusicDownloadViewModel> musicViewModelList = new List<MusicDownloadViewModel> { };
            foreach (var url in this.FileUrls)
            {
                MusicDownloadViewModel model = new MusicDownloadViewModel
                {
                    Name = GetFileNameFromUrl(url),
                    OriginalSite = _webBrowser.Url.GetLeftPart(UriPartial.Authority),
                    TaskStatus = DownloadInfoCache.GetCache().GetTaskStatus(url)
                };
                if (url.ToLower().StartsWith("http"))
                {
                    model.Url = url;
                }
                else
                {
                    model.Url = new Uri(_webBrowser.Url, url).AbsoluteUri;
                }
                if (model.TaskStatus == TaskStatus.Downloaded)
                {
                    model.DownloadFilePath = DownloadInfoCache.GetCache().GetDownloadedTaskFilePath(model.Url);
                }
                musicViewModelList.Add(model);
            }
            return musicViewModelList;
        }

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Returns null rather than an empty list when html is null or empty. A double-quoted value
        /// is captured without its quotes; any other value is captured up to the next whitespace,
        /// so href='a.mp3'&gt; yields 'a.mp3'&gt; including the quote and bracket characters.
        /// </summary>
        public static List<String> GetUrls(String html)
        {
            List<String> urls = null;

            if (!String.IsNullOrEmpty(html))
            {
                var aRegex = new Regex(@"href\s*=\s*(?:""(?<1>[^""]*)""|(?<1>\S+))", RegexOptions.IgnoreCase | RegexOptions.Compiled);

                urls = new List<String>();

                for (var m = aRegex.Match(html); m.Success; m = m.NextMatch())
                {
                    urls.Add(m.Groups[1].Value);
                }
            }
            return urls;
        }

        /// <summary>
        /// Every address is resolved against the page; an absolute address stays unchanged.
        /// GetAllFilesLength is called only after all entries have been added.
        /// </summary>
        internal MusicDownloadQueue GetMusicDownloadQueue()
        {
            MusicDownloadQueue model = new MusicDownloadQueue();
            foreach (var url in this.FileUrls)
            {
                // A relative href is resolved against the page as in GetTasks; unlike there, these
                // entries have no cached status.
                model.UrlsViewModel.Add(new MusicDownloadViewModel { Url = new Uri(_webBrowser.Url, url).AbsoluteUri, Name = GetFileNameFromUrl(url), OriginalSite = _webBrowser.Url.GetLeftPart(UriPartial.Authority) });
            }
            model.GetAllFilesLength();
            return model;
        }

        /// <summary>
        /// Decodes once, and decodes again when a '%' still appears after the first character. For
        /// example, "a%2520b.mp3" becomes "a%20b.mp3" and then "a b.mp3". The name is the text
        /// after the last '/', or the whole string when there is no '/'. Underscores and plus signs
        /// become spaces, so ".../My_Song%2B1.mp3" gives "My Song 1.mp3".
        /// </summary>
        private string GetFileNameFromUrl(string url)
        {
            url = HttpUtility.UrlDecode(url, Encoding.UTF8);
            if (url.IndexOf("%") > 0)
            {
                url = HttpUtility.UrlDecode(url, Encoding.UTF8);
            }
            int startNameIndex = url.LastIndexOf("/");
            return url.Substring(startNameIndex + 1).Replace("_", " ").Replace("+", " ");
        }

        #endregion

    }
}
