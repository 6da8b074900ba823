/*
 * Task view model for finished downloads, with equality that ignores case on both the file path
 * and the URL.
 */
using System;

namespace DrateVan.PhonTunes.ViewModel
{
    public class DownloadedTaskViewModel : MusicDownloadViewModel
    {
        public DownloadedTaskViewModel()
        {
        }

        public override bool Equals(object obj)
        {
            // Only another DownloadedTaskViewModel can compare equal.
            DownloadedTaskViewModel other = obj as DownloadedTaskViewModel;
            if (other != null)
            {
                return string.Equals(other.DownloadFilePath, DownloadFilePath, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(other.Url, Url, StringComparison.OrdinalIgnoreCase);
            }
            return false;
        }

        public override int GetHashCode()
        {
            // XOR combines the case-insensitive path hash with the base hash; a null path
            // contributes 0.
            return (DownloadFilePath == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(DownloadFilePath)) ^ base.GetHashCode();
        }
    }
}
