using System;
using System.Xml.Linq;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// One record of the download history: the music's address, where it came from, its name, its
    /// file and how its download ended. DownloadInfoCache keeps one "CacheItem" element per record.
    /// </summary>
    public class DownloadInfo
    {
        public DownloadInfo(string url, string originalSite, string taskName, string fileName, int estimatedSize, DownloadResult downloadResult)
        {
            Url = url;
            OriginalSite = originalSite;
            TaskName = taskName;
            FileName = fileName;
            EstimatedSize = estimatedSize;
            DownloadResult = downloadResult;
        }

        public string Url { get; private set; }

        public string OriginalSite { get; private set; }

        public string TaskName { get; set; }

        /// <summary>
        /// The full name of the downloaded file.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// The size the server gave for the file, or -1 when it is not known yet.
        /// </summary>
        public int EstimatedSize { get; private set; }

        public DownloadResult DownloadResult { get; set; }

        public static DownloadInfo LoadFromCacheElement(XElement element)
        {
            return new DownloadInfo((string)element.Element("Url"),
                (string)element.Element("OriginalSite"),
                (string)element.Element("TaskName"),
                (string)element.Element("FileName"),
                (int)element.Element("EstimatedSize"),
                (DownloadResult)Enum.Parse(typeof(DownloadResult), (string)element.Element("DownloadResult")));
        }

        public XElement SaveToXElement()
        {
            return new XElement("CacheItem",
                new XElement("Url", Url),
                new XElement("OriginalSite", OriginalSite),
                new XElement("TaskName", TaskName),
                new XElement("FileName", FileName),
                new XElement("EstimatedSize", EstimatedSize),
                new XElement("DownloadResult", DownloadResult));
        }
    }
}
