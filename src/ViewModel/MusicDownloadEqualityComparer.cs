using System;
using System.Collections.Generic;

namespace DrateVan.PhonTunes.ViewModel
{
    /// <summary>
    /// Two tasks are equal when their URLs match ignoring case.
    /// </summary>
    public class MusicDownloadEqualityComparer : IEqualityComparer<MusicDownloadViewModel>
    {

        public bool Equals(MusicDownloadViewModel x, MusicDownloadViewModel y)
        {
            if (string.Equals(x.Url, y.Url, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The hash is derived from Url ignoring case, so tasks with matching URLs hash alike.
        /// </summary>
        public int GetHashCode(MusicDownloadViewModel obj)
        {
            return obj.Url == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(obj.Url);
        }
    }
}
