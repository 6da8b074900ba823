/*
 * Adds an upgrade link to the base message dialog model. The message goes straight to the base
 * constructor, and the link is a plain settable property that raises no change notification.
 */
using DrateVan.PhonTunes.Common;
using System;
using System.Windows;

namespace DrateVan.PhonTunes.ViewModel
{
    /// <summary>
    /// Show the information of trial mode
    /// </summary>
    public class TrialVersionLimitationViewModel : PhonTunesMessageDialogViewModel
    {
        private Uri _upgradeFullUri;
        public TrialVersionLimitationViewModel(string errorMessage)
            : base(errorMessage)
        {
        }

        public Uri UpgradeFullUri
        {
            get { return _upgradeFullUri; }
            set { _upgradeFullUri = value; }
        }
    }
}
