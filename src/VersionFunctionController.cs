using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using DrateVan.PhonTunes.PInvoke;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// The is a "controller/model" class which plays important role in MVC/MVVM way.
    /// </summary>
    /// <remarks>This class is the bridge between core code in C and UI part code in C#.</remarks>
    public class VersionFunctionController
    {
        #region Variables

        private const string PURCHASEURL_KEY = "buy";
        private const string HELPURL_KEY = "help";
        private const string DOWNLOAD_KEY = "download";
        private const string WRITEREVIEW = "review";
        private const string DEVICEFAIL_KEY = "deviceFail";

        private static ApplicationVersionInfo _versionInfo;
        private static VersionFunctionController _instance;

        #endregion

        /// <summary>
        /// The static constructor loads version information once, before any static member or the
        /// singleton is first used, so every accessor below reads the same cached instance until
        /// ReloadVersion replaces it.
        /// </summary>
        static VersionFunctionController()
        {
            _versionInfo = ApplicationVersionInfo.GetVersionInfo();
        }

        #region Properties and Functions

        #region Static properties and functions

        /// <summary>
        /// Indicator of first click of a day
        /// </summary>
        public static bool IsFirstClickOfDay
        {
            // Reading this has a side effect: each read consumes one of today's counts for type 3
            // in the native trial store, so read it once per user action.
            get { return _versionInfo.IsFirstActionClickOfDay; }
        }

        /// <summary>
        /// Whether the startup popup window should be shown.
        /// </summary>
        public static bool ShowStartUpPopup
        {
            get
            {
                // The startup popup is always suppressed; nothing in this class reads state to
                // decide otherwise.
                return false;
            }
        }

        private static bool isBactchOperation = false;
        public static bool IsBactchOperation
        {
            get { return isBactchOperation; }
            set {isBactchOperation=value;}
        }

        /// <summary>
        /// Whether the batch transfer is allowed.
        /// </summary>
        /// <param name="batchCount">Transfer count</param>
        /// <returns>True if batch transfer is allowed, false if not</returns>
        public static bool BatchOperationAllowed(int batchCount)
        {
            // Only trial builds are limited; a purchased build allows any batch size, including
            // zero or negative counts.
            if (!_versionInfo.IsAppPerchased)
            {
                // The comparison is strict, so a batch equal to the remaining allowance is
                // refused; for example 10 left allows 9 tracks but not 10. The int is promoted to
                // long for the comparison, so a negative count is always allowed.
                return _versionInfo.AvailableMaxBatchTransferCount > batchCount;
            }

            return true;
        }

        /// <summary>
        /// Register this trial version with a valid key.
        /// </summary>
        /// <param name="serialNumber">The message we get from external application</param>
        public static bool AddRegisterKey(string serialNumber)
        {
            // On success this flips the cached purchased flag in place, so trial checks stop
            // applying without a reload.
            return _versionInfo.RegisterApplication(serialNumber);
        }


        /// <summary>
        /// Whether the application is a purchased version
        /// </summary>
        public static bool IsPurchasedVersion
        {
            get { return _versionInfo.IsAppPerchased; }
        }

        #endregion

        #region Instance properties and functions

        /// <summary>
        /// The version name of the app.
        /// </summary>
        /// <remarks>
        /// Get "full version" whenever the application has been purchased, otherwise "trial version"
        /// will be returned.
        /// </remarks>
        public string CurrentVersionName
        {
            get
            {
                return _versionInfo.VersionName;
            }
        }

        /// <summary>
        /// Latest version at server side.
        /// </summary>
        /// <remarks>This should be used after we've got the latest version details from server.</remarks>
        public string LatestVersion
        {
            get { return _versionInfo.LatestVersion; }
        }

        /// <summary>
        /// Url to the latest version downloading page.
        /// </summary>
        /// <remarks>This should be used after we've got the latest version details from server.</remarks>
        public string LatestVersionUrl
        {
            get { return _versionInfo.LatestVersionUrl; }
        }

        /// <summary>
        /// Indicator of how many tracks we can transfer in one batch
        /// </summary>
        public uint AvailableMaxBatchTransferCount
        {
            get { return _versionInfo.AvailableMaxBatchTransferCount; }
        }

        /// <summary>
        /// Indicator of how many tracks left for today
        /// </summary>
        public uint TodayLeftTransferTime
        {
            get { return _versionInfo.TodayLeftTransferTimes; }
        }

        /// <summary>
        /// Current application version
        /// </summary>
        public string CurrentVersion
        {
            get { return _versionInfo.CurrentVersion; }
        }

        /// <summary>
        /// Current build of the application.
        /// </summary>
        public string CurrentBuild
        {
            get { return _versionInfo.Build; }
        }

        public void SubstractBatchOperationFileCount(int count)
        {
            // The native store decides how the count is applied; nothing here checks the count
            // against the remaining allowance.
            _versionInfo.SubstractBatchOperationCount(count);
        }

        public void SubStractOperationPerDay(int count)
        {
            _versionInfo.SubstractOperationPerDayCount(count);
        }
        #endregion

        #endregion

        #region Functions

        #region New version detection

        /// <summary>
        /// Begin to detect new version with a BackgroundWorker.
        /// </summary>
        public void BeginCheckForUpdate()
        {
            // The worker and its handlers are created once and reused, so repeated calls never
            // attach the handlers twice.
            if (checkVersionBackgroundWorker == null)
            {
                checkVersionBackgroundWorker = new BackgroundWorker();
                checkVersionBackgroundWorker.DoWork +=
                    checkVersionBackgroundWorker_DoWork;
                checkVersionBackgroundWorker.RunWorkerCompleted +=
                    checkVersionBackgroundWorker_RunWorkerCompleted;
            }

            // A check already in progress is left to finish; this call is dropped rather than
            // queued, and its result arrives through the pending run's completion.
            if (checkVersionBackgroundWorker.IsBusy)
            {
                return;
            }

            checkVersionBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Report check update result.
        /// </summary>
        private void checkVersionBackgroundWorker_RunWorkerCompleted(object sender,
                                                                     RunWorkerCompletedEventArgs e)
        {
            // The handler is copied before it is invoked, but the null test reads the event
            // itself, so a subscriber removed between the two is still called.
            if (CheckUpdateEnded != null)
            {
                EventHandler<CheckUpdateEventArgs> handler = CheckUpdateEnded;
                // Each check sets CheckUpdateSucceed, and each successful one HasNewVersion, anew.
                if (_versionInfo.CheckUpdateSucceed)
                {
                    if (_versionInfo.HasNewVersion)
                    {
                        handler(
                            this,
                            new CheckUpdateEventArgs(CheckUpdateResult.HasUpdate));
                    }
                    else
                    {
                        handler(
                            this,
                            new CheckUpdateEventArgs(CheckUpdateResult.NoUpdate));
                    }
                }
                else
                {
                    handler(
                        this,
                        new CheckUpdateEventArgs(CheckUpdateResult.ConnectionFailed));
                }
            }
        }

        /// <summary>
        /// Connect to update server and get the latest version info.
        /// </summary>
        private void checkVersionBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // This runs on a thread-pool thread and only stores results in the shared version
            // info; the completed handler reads them afterwards.
            _versionInfo.GetLatestVersionInfo();
        }


        #endregion

        /// <summary>
        /// Get controller singleton.
        /// </summary>
        public static VersionFunctionController GetController()
        {
            // The instance is created lazily without a lock, so it must be first obtained from one
            // thread, normally the UI thread.
            if (_instance == null)
            {
                _instance = new VersionFunctionController();
            }

            return _instance;
        }

        /// <summary>
        /// Open download page to get the latest version.
        /// </summary>
        public void GetLatestVersion()
        {
            try
            {
                // LatestVersionUrl is only set once a check has found a new version; before that
                // the start fails and the error message below is shown.
                Process.Start(new ProcessStartInfo(LatestVersionUrl));
            }
            catch
            {
                (Application.Current as App).NotifyUserWithErrorMessage("Connection to server failed, please check later");
            }
        }

        /// <summary>
        /// Open purchase url in default browser
        /// </summary>
        public void OpenPurchasePage()
        {
            OpenUrl(PURCHASEURL_KEY);
        }

        /// <summary>
        /// Open support url in default browser
        /// </summary>
        public void OpenSupportPage()
        {
            // The support page uses the device-failure link key rather than a key of its own.
            OpenUrl(DEVICEFAIL_KEY);
        }

        /// <summary>
        /// Open help url in default browser
        /// </summary>
        public void OpenHelpPage()
        {
            OpenUrl(HELPURL_KEY);
        }

        /// <summary>
        /// Open review url in default browser
        /// </summary>
        public void OpenWriteReview()
        {
            OpenUrl(WRITEREVIEW);
        }

        public void OpenUrl(string strName)
        {
            VersionFunctionController.sOpenUrl(strName);
        }
        /// <summary>
        /// open url in default browser
        /// </summary>
        public static void sOpenUrl(string strName)
        {
            try
            {
                string strURLLink = UILogicFunctionsMapping.GetLinkUrl(strName);
                // An empty or missing link is ignored without telling the user; only an exception
                // from the lookup or the browser launch shows the error.
                if (!string.IsNullOrEmpty(strURLLink))
                {
                    Process.Start(new ProcessStartInfo(strURLLink));
                }
            }
            catch
            {
                (Application.Current as App).NotifyUserWithErrorMessage(
                    App.GetResourceForKey("NewVersion_NotifyFailed"));
            }
        }

        /// <summary>
        /// Whether there are still some tracks can be transfered for today, for trial version
        /// </summary>
        /// <returns>True if there are still some, false if not.</returns>
        public static bool SingleFileOperationAllowed()
        {
            // Any nonzero remaining count allows a single transfer; the purchased flag is not
            // consulted here.
            return _versionInfo.TodayLeftTransferTimes != 0;
        }

        /// <summary>
        /// Maximum track count allowed to be transfered in one batch.
        /// </summary>
        public uint MaxBatchTransferCount
        {
            get { return _versionInfo.MaxBatchTransferCount; }
        }

        /// <summary>
        /// Maximum track count allowed to be transfered for total.
        /// </summary>
        public uint MaxFileCountPerTime
        {
            get { return _versionInfo.MaxFileCountPerTime; }
        }

        /// <summary>
        /// Maximum track count allowed to be transfered per day.
        /// </summary>
        public uint MaxTimePerDay
        {
            get { return _versionInfo.MaxTimePerDay; }
        }

        /// <summary>
        /// Force to reload verison information.
        /// </summary>
        public static void ReloadVersion()
        {
            // Dropping the cached instance forces the native version and registration state to be
            // read again, which also re-runs the trial-day queries and their side effects.
            _versionInfo = ApplicationVersionInfo.GetVersionInfo(true);
        }

        #endregion

        #region ApplicationVersionInfo class
        /// <summary>
        /// This class is used to get all version related information of current application.
        /// </summary>
        /// <remarks>
        /// Note that this class is a singleton.
        /// </remarks>
        private class ApplicationVersionInfo
        {
            #region Properties

            private static ApplicationVersionInfo instance;
            private string _version;
            //whether the app has been purchased
            private bool _isAppPurchased = false;
            private bool _isFirstRunOfDay = true;
            private bool _isFirstClickOfDay = true;

            private uint _maxBatchTransferCount = 0;
            private uint _maxFileCount = 0;
            private uint _maxTimePerDay = 0;

            /// <summary>
            /// Reload version information.
            /// </summary>
            /// <param name="forceReload">If force is true, us should not use cached version info any more.</param>
            public static ApplicationVersionInfo GetVersionInfo(bool forceReload)
            {
                if (forceReload)
                {
                    instance = null;
                }
                return GetVersionInfo();
            }

            /// <summary>
            /// Get singleton instance of this class.
            /// </summary>
            public static ApplicationVersionInfo GetVersionInfo()
            {
                if (instance == null)
                {
                    PHONTUNESVERINFO verInfo = new PHONTUNESVERINFO();
                    // The unmanaged buffer is sized to the managed struct so the native call can
                    // fill it in place.
                    IntPtr pVerInfo = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(verInfo));
                    // Passing true asks the marshaller to free any structures the buffer already
                    // holds before copying into it.
                    System.Runtime.InteropServices.Marshal.StructureToPtr(verInfo, pVerInfo, true);

                    UILogicFunctionsMapping.PhoneTunesGetCurrenVerison(pVerInfo);
                    System.Runtime.InteropServices.Marshal.PtrToStructure(pVerInfo, verInfo);
                    System.Runtime.InteropServices.Marshal.FreeHGlobal(pVerInfo);
                    // A registration state of zero means the application is registered and is
                    // treated as purchased.
                    uint retRegisterState = UILogicFunctionsMapping.RegistIsRegist();

                    instance = new ApplicationVersionInfo(
                        verInfo.wzVersion, verInfo.wzBuild, retRegisterState == 0);
                    instance.MajorVersion = verInfo.iMajor.ToString();
                    instance.MinorVersion = verInfo.iMinor.ToString();
                    // The daily trial queries only run for trial builds, so purchased builds never
                    // touch the trial counters.
                    if (!instance._isAppPurchased)
                    {
                        GetRunTimesOfDay();
                        GetActionButtonClickedTimesOfDay();  
                    }                   
                }

                return instance;
            }

            /// <summary>
            /// Retrieve the record about runs of the app at today.
            /// </summary>
            private static void GetRunTimesOfDay()
            {
                uint times = UILogicFunctionsMapping.TrailGetRunTimesOfDay();
                // Zero runs recorded today marks this as the first run of the day.
                instance._isFirstRunOfDay = (times == 0 ? true : false);
            }

            /// <summary>
            /// Retrieve the Click times about import action.
            /// </summary>
            private static void GetActionButtonClickedTimesOfDay()
            {
                // Type 3 is a separate counter from the transfer type used for transfer limits.
                uint left = UILogicFunctionsMapping.TrailTodayLeftTimes(3);

                // A nonzero remainder counts as the first click; the decrement on the next line
                // then uses it up for the next caller.
                instance._isFirstClickOfDay = (left != 0) ? true : false;
                UILogicFunctionsMapping.TrailSubTodayLeftTimes(3, 1);
            }

            /// <summary>
            /// Record the operation for today.
            /// </summary>
            private static void SetActionButtonClickedOfDay()
            {
                UILogicFunctionsMapping.TrailSubTodayLeftTimes(3, 1);
                instance._isFirstClickOfDay = false;
            }

            /// <summary>
            /// Transfer type used for the trial limits of transfers and batch transfers.
            /// </summary>
            static readonly int TransferTypeValue = 1;

            private string _majorVersion;
            private string _latestVersion;
            private string _build;
            private string _minorVersion;

            #endregion

            #region Functions

            /// <summary>
            /// Constructor.
            /// </summary>
            private ApplicationVersionInfo(string version, string build, bool isAppPurchased)
            {
                _version = version;
                _isAppPurchased = isAppPurchased;
                Build = build;
            }

            #region Properties

            /// <summary>
            /// Version number/version name of the app.
            /// </summary>
            public string CurrentVersion
            {
                get { return _version; }
            }

            /// <summary>
            /// Indicator of the first run of the application of today
            /// </summary>
            public bool IsFirstRunOfDay
            {
                get { return _isFirstRunOfDay; }
            }

            /// <summary>
            /// Indicator of the first action (import/transfer) of the application of today
            /// </summary>
            public bool IsFirstActionClickOfDay
            {
                get
                {
                    // Every read refreshes the flag from the native store and decrements the type
                    // 3 counter, so two reads in a row can give different answers.
                    GetActionButtonClickedTimesOfDay();
                    return _isFirstClickOfDay;
                }
            }

            public bool IsFirstClickOfDay
            {
                get { return _isFirstClickOfDay; }
            }
            #endregion

            #region Instance fucntions

            /// <summary>
            /// Indicate whether new version check was OK.
            /// </summary>
            public bool CheckUpdateSucceed { get; set; }

            /// <summary>
            /// Indicate whether there is a new version available.
            /// </summary>
            public bool HasNewVersion { get; set; }

            /// <summary>
            /// Build of the current application.
            /// </summary>
            public string Build
            {
                get { return _build; }
                set { _build = value; }
            }

            /// <summary>
            /// Latest version at server side.
            /// </summary>
            public string LatestVersion
            {
                get { return _latestVersion; }
                set { _latestVersion = value; }
            }

            public string MajorVersion
            {
                get { return _majorVersion; }
                set { _majorVersion = value; }
            }

            public string MinorVersion
            {
                get { return _minorVersion; }
                set { _minorVersion = value; }
            }

            /// <summary>
            /// Available count of max batch transfer for today.
            /// </summary>
            public uint AvailableMaxBatchTransferCount
            {
                get
                {
                    // This asks the native store on every read, so the value can change between
                    // calls while a transfer is running.
                    return UILogicFunctionsMapping.TrailBatchLeftTimes(TransferTypeValue);
                }
            }

            /// <summary>
            /// Transfer count left for today
            /// </summary>
            public uint TodayLeftTransferTimes
            {
                get
                {
                    return UILogicFunctionsMapping.TrailTodayLeftTimes(TransferTypeValue);
                }
            }

            /// <summary>
            /// Version name of the product
            /// </summary>
            public string VersionName
            {
                get
                {
                    return _isAppPurchased
                        ? App.GetResourceForKey("AppVersionName_Full")
                        : App.GetResourceForKey("AppVersionName_Trail");
                }
            }

            /// <summary>
            /// Indicator of whether the app is purchased or not.
            /// </summary>
            public bool IsAppPerchased
            {
                get { return _isAppPurchased; }
            }

            /// <summary>
            /// Substract allowed batch file count from total value.
            /// </summary>
            /// <param name="count">The value to substract</param>
            public void SubstractBatchOperationCount(int count)
            {
                UILogicFunctionsMapping.TrailBatchSubTimes(TransferTypeValue, count);
            }

            /// <summary>
            /// Substract allowed file count from total value.
            /// </summary>
            /// <param name="count">The value to substract</param>
            public void SubstractOperationPerDayCount(int count)
            {
                UILogicFunctionsMapping.TrailSubTodayLeftTimes(TransferTypeValue, count);
            }

            /// <summary>
            /// Connect to update server and get the latest version info.
            /// </summary>
            public void GetLatestVersionInfo()
            {
                PHONTUNESVERINFO verInfo = new PHONTUNESVERINFO();
                IntPtr pVerInfo = System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(verInfo));
                System.Runtime.InteropServices.Marshal.StructureToPtr(verInfo, pVerInfo, true);

                uint hasUpdate = UILogicFunctionsMapping.PhoneTunesHasUpdate(pVerInfo);
                // A return of zero means the server was reached; the struct is only copied back in
                // that case.
                if (0 == hasUpdate)
                {
                    //Connect to update server succ.
                    CheckUpdateSucceed = true;

                    System.Runtime.InteropServices.Marshal.PtrToStructure(pVerInfo, verInfo);

                    // When no newer version exists, LatestVersion and LatestVersionUrl keep
                    // whatever values they held before.
                    if (verInfo.iHaveNew != 0)
                    {
                        //has new version
                        HasNewVersion = true;

                        LatestVersion = verInfo.wzVersion;
                        LatestVersionUrl = verInfo.wzUpdateUrl;
                    }
                    else
                    {
                        HasNewVersion = false;
                    }
                }
                else
                {
                    CheckUpdateSucceed = false;
                }
                System.Runtime.InteropServices.Marshal.FreeHGlobal(pVerInfo);
            }

            /// <summary>
            /// Register the application.
            /// </summary>
            /// <param name="serialKey">This message we get from external application</param>
            public bool RegisterApplication(string serialKey)
            {
                uint retValue = UILogicFunctionsMapping.RegistAddKeys(serialKey);
                // Only a zero return registers the key; any other code leaves the application
                // unpurchased.
                if (retValue == 0)
                {
                    _isAppPurchased = true;
                    return true;
                }
                else
                {
                    return false;
                }
            }


            private string _latestVersionUrl;
            /// <summary>
            /// Url to latest version
            /// </summary>
            public string LatestVersionUrl
            {
                get { return _latestVersionUrl; }
                set { _latestVersionUrl = value; }
            }


            /// <summary>
            /// Maximum track count allowed to be transfered in one batch.
            /// </summary>
            public uint MaxBatchTransferCount
            {
                get
                {
                    // Zero means not yet loaded, so a native limit of zero is queried again on
                    // every read.
                    if (_maxBatchTransferCount == 0)
                    {
                        _maxBatchTransferCount = UILogicFunctionsMapping.TrailGetMaxLimit("batchin");
                    }
                    return _maxBatchTransferCount;
                }
            }

            /// <summary>
            /// Maximum track count allowed to be transfered for total.
            /// </summary>
            public uint MaxFileCountPerTime
            {
                get
                {
                    if (_maxFileCount == 0)
                    {
                        _maxFileCount = UILogicFunctionsMapping.TrailGetMaxLimit("onetime");
                    }
                    return _maxFileCount;
                }
            }

            /// <summary>
            /// Maximum track count allowed to be transfered per day.
            /// </summary>
            public uint MaxTimePerDay
            {
                get
                {
                    if (_maxTimePerDay == 0)
                    {
                        _maxTimePerDay = UILogicFunctionsMapping.TrailGetMaxLimit("dayin");
                    }
                    return _maxTimePerDay;
                }
            }

            #endregion

            #endregion
        }

        #region CheckUpdate event related to version detection

        /// <summary>
        /// Event to notify when new version check is ended.
        /// </summary>
        public event EventHandler<CheckUpdateEventArgs> CheckUpdateEnded;

        private BackgroundWorker checkVersionBackgroundWorker;

        #endregion

        #endregion
    }
}
