/*
 * Fills the three text blocks of the professional-function notice with limit values. Each
 * localized resource string serves as a format pattern, and the matching limit from the
 * VersionFunctionController singleton fills its placeholder. This runs once in the constructor,
 * after InitializeComponent has created the named text blocks.
 */
using System;
using System.Windows.Controls;
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.ViewModel;
using System.Windows;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for ProfessionalFunctionFirstUseUserControl.xaml
    /// </summary>
    public partial class ProfessionalFunctionFirstUseUserControl : UserControl
    {
        public ProfessionalFunctionFirstUseUserControl()
        {
            InitializeComponent();

            GetLimitationMessage();
        }

        private void GetLimitationMessage()
        {
            // If a resource lacks a {0} placeholder, the limit is silently dropped. A placeholder
            // above {0} makes string.Format throw inside the constructor.
            String batchTransferLimiationField = String.Format(App.GetResourceForKey("ProFunction_Batch_Limitation"), VersionFunctionController.GetController().MaxBatchTransferCount);
            String filecountPerTimeLimiationField = String.Format(App.GetResourceForKey("ProFunction_File_Limitation"), VersionFunctionController.GetController().MaxFileCountPerTime);
            String dailyTransferTimeLimiationField = String.Format(App.GetResourceForKey("ProFunction_Time_Limitation"), VersionFunctionController.GetController().MaxTimePerDay);

            BatchLimitationTextBlock.Text = batchTransferLimiationField;
            FileLimitationTextBlock.Text = filecountPerTimeLimiationField;
            TimeLimitationTextBlock.Text = dailyTransferTimeLimiationField;

        }
    }
}
