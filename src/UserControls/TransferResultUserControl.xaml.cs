/*
 * Shows the outcome of a transfer. The constructor turns a total count, a failure count and a
 * result code into a success flag on a bindable data object, then writes localized total and
 * failure texts into the view. That data object is the DataContext, and ResultImageConverter maps
 * its success flag to one of two image URIs. A hyperlink click passes control back to the
 * ITransferUIEvent implementation given to the constructor, so it can show details.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.PInvoke;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for TransferResultUserControl.xaml
    /// </summary>
    public partial class TransferResultUserControl : UserControl
    {
        TransferResultDataBind _dataState;

        ITransferUIEvent _imp;
        public TransferResultUserControl(ITransferUIEvent pImp, UInt32 iTotal, UInt32 iFail, UInt32 eResult)
        {
            InitializeComponent();

            _dataState = new TransferResultDataBind();
            _imp = pImp;
            // A zero result with failures is forced to 1, so a transfer reported as successful
            // that still lost files counts as incomplete.
            if (eResult == 0 && iFail != 0)
                eResult = 1;
            this.DataContext = _dataState;
            _dataState.TotalFiles = iTotal;
            _dataState.TotalFailFiles = iFail;
            // Success needs both a zero result and no failures. iFail is unsigned, so iFail <= 0
            // means exactly zero.
            _dataState.IsSuccess = (eResult == 0 && iFail <= 0) ? true : false;
            String strTotal = App.GetResourceForKey("Error_TransferFinish_Total");
            if (!_dataState.IsSuccess)
            {
                txtResult.Text = App.GetResourceForKey("Transfer_Result_Incomplete");
                // The total text gets its trailing punctuation before formatting: ", " leads into
                // the failure line set below, and "." ends the sentence on success. Either way,
                // its {0} placeholder still receives TotalFiles.
                strTotal += ", ";
            }
            else
                strTotal += ".";
            strTotal = string.Format(strTotal, _dataState.TotalFiles);
            txtTotal.Text = strTotal;
            if (!_dataState.IsSuccess)
            {
                strTotal = App.GetResourceForKey("Error_TransferFinish_Fail");
                strTotal = string.Format(strTotal, _dataState.TotalFailFiles);
                txtFail.Text = strTotal;
            }
        }

        /// <summary>
        /// Does nothing when no event sink was passed to the constructor.
        /// </summary>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            if(_imp!=null)
                _imp.TransferUIEvent_show_detail();
        }
    }

    public class TransferResultDataBind:BindableBase
    {
        bool _bResult = false;
        UInt32 _totalFiles = 0;
        UInt32 _totalFailFiles = 0;
        public TransferResultDataBind()
        {

        }

        public bool IsSuccess
        {
            get 
            {
                return _bResult;
            }
            set  
            {
                SetProperty(ref _bResult, value, "IsSuccess");
            }
        }
        public UInt32 TotalFiles
        {
            get 
            {
                return _totalFiles;
            }
            set 
            {
                SetProperty(ref _totalFiles, value, "TotalFiles");
            }
        }
        public UInt32 TotalFailFiles
        {
            get
            {
                return _totalFailFiles;
            }
            set
            {
                SetProperty(ref _totalFailFiles, value, "TotalFailFiles");
            }
        }
    }

    class ResultImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            String uri;
            // The unboxing cast throws if the bound value is null or not a bool. True selects the
            // success image and false the warning image.
            if ((bool)value)
                uri = "pack://application:,,,/Images/success_b.png";
            else
                uri = "pack://application:,,,/Images/warning_b.png";
            return uri;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
