/*
 * Keeps a per-user download history, stored as an XML file under the local application data
 * folder, and answers questions about it by URL for the rest of the application. GetCache creates
 * one instance on first use; its constructor reads the file into an in-memory list of DownloadInfo
 * entries, and that list is the working copy from then on. Save rebuilds the whole XML document
 * from the list and writes it. Every lookup in the list compares URLs ignoring case. Finished
 * downloads are also exposed as an observable collection of view models, built on first request
 * and appended to later through the WPF dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Collections.ObjectModel;
using DrateVan.PhonTunes.ViewModel;
using System.Windows;

namespace DrateVan.PhonTunes
{
    public class DownloadInfoCache
    {
        private const string CACHE_DIR = "ZenlaTix";
        private const string APP_NAME = "PhonTunes";
        /// <summary>
        /// The trailing backslash makes the combined default download path end in a directory
        /// separator.
        /// </summary>
        private const string DEFAULT_DOWNLOAD_DIR = @"PTDownload\";
        private const string CACHE_FILE_NAME = "ptdownload.xml";
        /// <summary>
        /// Set on the first GetCache call and returned unchanged by every later call.
        /// </summary>
        private static DownloadInfoCache _instance;

        /// <summary>
        /// Replaced whole by UpdateCacheDocument each time, so it holds only what the list held at
        /// the last rebuild.
        /// </summary>
        private XDocument _cacheDoc;
        private List<DownloadInfo> _downloadInfoList;
        private string _downloadFilePath;
        /// <summary>
        /// Stays null until DownloadedTasks is read or AddToCache records a finished download.
        /// </summary>
        private ObservableCollection<DownloadedTaskViewModel> _downloadedTasks;

        private DownloadInfoCache()
        {
            // The list must exist before loading, because LoadFromCacheFile appends each stored
            // entry to it.
            _downloadInfoList = new List<DownloadInfo>();
            LoadFromCacheFile();
        }

        public string CacheFileFullName
        {
            get
            {
                // For example, LocalApplicationData\ZenlaTix\PhonTunes\ptdownload.xml.
                return Path.Combine(CacheFileFolder, CACHE_FILE_NAME);
            }
        }

        /// <summary>
        /// Gives LocalApplicationData\ZenlaTix\PhonTunes, recomputed on each call.
        /// </summary>
        public string CacheFileFolder
        {
            get
            {
                string localDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                string vendorDir = Path.Combine(localDir, CACHE_DIR);
                return Path.Combine(vendorDir, APP_NAME);
            }
        }

        /// <summary>
        /// Load download cache data from cache file.
        /// </summary>
        private void LoadFromCacheFile()
        {
            // Any exception here is swallowed, so a malformed file leaves only the entries read
            // before the failure, and the default download folder.
            try
            {
                // The folder is created up front so that a later Save has somewhere to write the
                // file.
                if (!Directory.Exists(CacheFileFolder))
                {
                    Directory.CreateDirectory(CacheFileFolder);
                }
                if (!File.Exists(CacheFileFullName))
                {
                    // With no file on disk, an in-memory document is built from the still-empty
                    // list instead of being read; nothing is written until Save.
                    UpdateCacheDocument();
                }
                else
                    _cacheDoc = XDocument.Load(CacheFileFullName);
                // The root element is DownloadCaches, so this finds the root, and each CacheItem
                // child becomes one DownloadInfo.
                if (_cacheDoc.Element("DownloadCaches") != null)
                {
                    var items = _cacheDoc.Element("DownloadCaches").Elements("CacheItem");
                    if (items != null)
                        foreach (var item in items)
                        {
                            DownloadInfo info = DownloadInfo.LoadFromCacheElement(item);
                            _downloadInfoList.Add(info);
                        }

                }
                if (_cacheDoc.Root.Element("DownloadFilePath") != null)
                {
                    // Goes through the setter, which neither checks nor creates the folder; the
                    // getter creates it on its next read.
                    DownloadFilePath = _cacheDoc.Root.Element("DownloadFilePath").Value;
                }
            }
            catch
            {
            }
        }

        public string DownloadFilePath
        {
            get
            {
                // An empty path falls back to LocalApplicationData\ZenlaTix\PhonTunes\PTDownload\.
                if (string.IsNullOrEmpty(_downloadFilePath))
                {
                    string localDir = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData);
                    string vendorDir = Path.Combine(localDir, CACHE_DIR);
                    string appDir = Path.Combine(vendorDir, APP_NAME);
                    _downloadFilePath = Path.Combine(appDir, DEFAULT_DOWNLOAD_DIR);
                }
                // Every read creates the folder if it is missing, so reading this property can
                // touch the disk.
                if (!Directory.Exists(_downloadFilePath))
                {
                    Directory.CreateDirectory(_downloadFilePath);
                }
                return _downloadFilePath;
            }
            set
            {
                _downloadFilePath = value;
            }
        }


        /// <summary>
        /// Update the cache document, but not save into the disk. Must call Save() later.
        /// </summary>
        private void UpdateCacheDocument()
        {
            XDeclaration declaration = new XDeclaration("1.0", "utf-8", null);
            // A fresh document every time: entries removed from the list disappear from the file
            // on the next Save.
            XDocument doc = new XDocument(declaration, new XElement("DownloadCaches"));
            _cacheDoc = doc;
            if (_downloadInfoList == null)
            {
                _downloadInfoList = new List<DownloadInfo>();
            }
            else
            {
                // Locks the list so that AddToCache or RemoveFromCache cannot change it while it
                // is being written out.
                lock (_downloadInfoList)
                {
                    foreach (var item in _downloadInfoList)
                    {
                        XElement tracks = doc.Element("DownloadCaches");
                        if (tracks != null)
                            tracks.Add(item.SaveToXElement());
                    }
                }
            }
            // Reading DownloadFilePath here stores the default path if none was set, and creates
            // that folder.
            doc.Root.Add(new XElement("DownloadFilePath", DownloadFilePath));
            _cacheDoc = doc;
        }

        public void Save()
        {
            // The document is rebuilt first so that the file matches the current list.
            UpdateCacheDocument();
            if (_cacheDoc != null)
            {
                try
                {
                    // Only UnauthorizedAccessException is caught; any other I/O exception reaches
                    // the caller.
                    _cacheDoc.Save(CacheFileFullName);
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
        }

        /// <summary>
        /// Get instance of DownloadInfoCache.
        /// </summary>
        public static DownloadInfoCache GetCache()
        {
            if (_instance == null)
            {
                _instance = new DownloadInfoCache();
            }

            return _instance;
        }

        /// <summary>
        /// 添加到下载历史中
        /// </summary>
        internal void AddToCache(DownloadInfo downloadInfo)
        {
            // Debug.Assert only runs in debug builds, so release builds depend on the null check
            // below.
            System.Diagnostics.Debug.Assert(downloadInfo != null, "Can not add null to cache list");
            if (downloadInfo != null)
            {
                lock (_downloadInfoList)
                {
                    // An existing entry with the same URL, ignoring case, is updated in place.
                    // Only the result, file name and task name are copied, so its other fields
                    // keep their first values.
                    if (_downloadInfoList.FirstOrDefault(info => string.Equals(info.Url, downloadInfo.Url, StringComparison.OrdinalIgnoreCase)) == null)
                    {
                        _downloadInfoList.Add(downloadInfo);
                    }
                    else
                    {
                        DownloadInfo info = _downloadInfoList.FirstOrDefault(cache => string.Equals(cache.Url, downloadInfo.Url, StringComparison.OrdinalIgnoreCase));
                        info.DownloadResult = downloadInfo.DownloadResult;
                        info.FileName = downloadInfo.FileName;
                        info.TaskName = downloadInfo.TaskName;
                    }
                }

                // Only finished downloads are added to the UI collection; other results change
                // just the list.
                if (downloadInfo.DownloadResult == DownloadResult.Downloaded)
                {
                    if (_downloadedTasks == null)
                    {
                        // Building the collection here already picks up this entry if its file
                        // exists, and the check inside the delegate then skips adding it again.
                        GetDownloadedTasks();
                    }
                    lock (_downloadedTasks)
                    {
                        // The add is posted to the UI thread. The lock covers only the posting,
                        // not the add itself, which runs later.
                        Application.Current.Dispatcher.BeginInvoke((Action)delegate
                        {
                            // Unlike the list lookups, this comparison is exact and
                            // case-sensitive.
                            if (_downloadedTasks.FirstOrDefault(t => t.Url == downloadInfo.Url) == null)
                            {
                                _downloadedTasks.Add(GetDownloadedViewModel(downloadInfo));
                            }
                        });
                    }
                }
            }
        }

        internal void RemoveFromCache(string url)
        {
            lock (_downloadInfoList)
            {
                // Removes every entry matching the URL. It does not touch DownloadedTasks and does
                // not save.
                _downloadInfoList.RemoveAll(info => string.Equals(info.Url, url, StringComparison.OrdinalIgnoreCase));
            }
        }

        internal bool CheckMusicDownloaded(string url)
        {
            if (_downloadInfoList != null)
            {
                // True for any entry with this URL, whatever its DownloadResult.
                return _downloadInfoList.Any(m => string.Equals(url, m.Url, StringComparison.OrdinalIgnoreCase));
            }
            else
                return false;
        }

        internal void OpenFileLocationByUrl(string url)
        {
            DownloadInfo info = _downloadInfoList.FirstOrDefault(m => string.Equals(url, m.Url, StringComparison.OrdinalIgnoreCase));
            if (info != null)
            {
                if (File.Exists(info.FileName))
                {
                    // explorer.exe with /select opens the containing folder with the file
                    // highlighted. Nothing happens if there is no entry or the file is gone.
                    System.Diagnostics.Process.Start("explorer.exe", "/select, \"" + info.FileName + "\"");
                }
            }
        }

        internal bool CheckDownloadedFileExisted(string url)
        {
            DownloadInfo info = _downloadInfoList.FirstOrDefault(m => string.Equals(url, m.Url, StringComparison.OrdinalIgnoreCase));
            if (info != null)
            {
                return File.Exists(info.FileName);
            }
            else
                return false;
        }

        internal DrateVan.PhonTunes.ViewModel.TaskStatus GetTaskStatus(string url)
        {
            lock (_downloadInfoList)
            {
                foreach (var info in _downloadInfoList)
                {
                    if (string.Equals(info.Url, url, StringComparison.OrdinalIgnoreCase))
                    {
                        // The first match wins, and the cast depends on DownloadResult and
                        // TaskStatus sharing numeric values.
                        return (ViewModel.TaskStatus)info.DownloadResult;
                    }
                }
            }
            return ViewModel.TaskStatus.Undownloaded;
        }

        internal string GetDownloadedTaskFilePath(string url)
        {
            lock (_downloadInfoList)
            {
                foreach (var info in _downloadInfoList)
                {
                    if (string.Equals(info.Url, url, StringComparison.OrdinalIgnoreCase))
                    {
                        // A match that is not Downloaded does not stop the scan. If no later entry
                        // qualifies, the result is an empty string.
                        if (info.DownloadResult == DownloadResult.Downloaded)
                        {
                            return info.FileName;
                        }
                    }
                }
            }
            return string.Empty;
        }

        public List<MusicDownloadViewModel> GetUndownloadedTasks()
        {
            List<MusicDownloadViewModel> list = new List<MusicDownloadViewModel>();
            foreach (var item in _downloadInfoList)
            {
                // Each pending entry becomes a new view model in the NotStarted state, sized by
                // its estimate rather than by a file on disk.
                if (item.DownloadResult == DownloadResult.Undownloaded)
                {
                    MusicDownloadViewModel vm = new MusicDownloadViewModel()
                    {
                        Url = item.Url,
                        OriginalSite = item.OriginalSite,
                        Name = item.TaskName,
                        TaskStatus = ViewModel.TaskStatus.Undownloaded,
                        FileSize = item.EstimatedSize,
                        DownloadStatus = ViewModel.DownloadStatus.NotStarted
                    };
                    list.Add(vm);
                }
            }
            return list;
        }

        public ObservableCollection<DownloadedTaskViewModel> DownloadedTasks
        {
            get
            {
                if (_downloadedTasks == null)
                {
                    GetDownloadedTasks();
                }
                return _downloadedTasks;
            }
        }

        /// <summary>
        /// Each call replaces _downloadedTasks with a new collection, so anyone holding the
        /// previous instance keeps the old one.
        /// </summary>
        public void GetDownloadedTasks()
        {
            List<DownloadedTaskViewModel> list = new List<DownloadedTaskViewModel>();
            foreach (var item in _downloadInfoList)
            {
                if (item.DownloadResult == DownloadResult.Downloaded)
                {
                    // Finished entries whose file no longer exists are left out here but stay in
                    // the list.
                    if (File.Exists(item.FileName))
                    {
                        list.Add(GetDownloadedViewModel(item));
                    }
                }
            }
            _downloadedTasks = new ObservableCollection<DownloadedTaskViewModel>(list);
        }

        private DownloadedTaskViewModel GetDownloadedViewModel(DownloadInfo item)
        {
            return new DownloadedTaskViewModel()
            {
                Url = item.Url,
                DownloadFilePath = item.FileName,
                OriginalSite = item.OriginalSite,
                Name = GetFileDisplayName(item.FileName),
                TaskStatus = ViewModel.TaskStatus.Downloaded,
                DownloadStatus = ViewModel.DownloadStatus.Downloaded,
                FileSize = GetFileSize(item.FileName)
            };
        }

        private int GetFileSize(string fullName)
        {
            if (File.Exists(fullName))
            {
                return (int)new FileInfo(fullName).Length;
            }
            return 0;
        }

        private string GetFileDisplayName(string fullName)
        {
            // A null or empty name is returned as it is.
            if (!string.IsNullOrEmpty(fullName))
            {
                return Path.GetFileName(fullName);
            }
            return fullName;
        }

    }
}
