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
        /// The hash is the object's own hash, not one derived from Url, so tasks with matching URLs
        /// may land in different buckets of hashed collections.
        /// </summary>
        public int GetHashCode(MusicDownloadViewModel obj)
        {
            return obj.GetHashCode();
        }
    }
}
