/*
 * Runs a transfer dialog whose content pane moves through pages as the transfer goes on: a prepare
 * page chosen by transfer direction, then the progress page, then a success or result page. The
 * TransferDialogViewModel, shared with every page, does the work. The window reacts to its
 * TransferCompleted event and to the action and close buttons. TransferUIEvent_show_detail shows
 * per-song results. If the user asks to retry checked songs, it restarts the transfer on the
 * progress page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DrateVan.PhonTunes.ViewModel;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Interaction logic for TransferDialogWindow.xaml
    /// </summary>
    public partial class TransferDialogWindow : Window, UserControls.ITransferUIEvent
    {
        private TransferDialogViewModel _viewModel;

        private UserControls.TransferToComputerPrepareUserControl _prepareToComputerUserControl;
        private UserControls.TransferPrepareUserControl _prepareUserControl;
        private UserControls.TransferProgressUserControl _progressUserControl;

        private EventHandler<EventArgs> _eventRetry;
        
        public TransferDialogWindow(TransferDialogViewModel viewModel)
        {
            InitializeComponent();

            // The percentage is reset before binding, so a view model from an earlier transfer
            // does not start partly filled.
            viewModel.TransferPercentage = 0;
            _viewModel = viewModel;
            this.DataContext = _viewModel;

            // The progress page is built once here and shown both for the first start and for any
            // retry.
            _progressUserControl = new UserControls.TransferProgressUserControl(_viewModel);
            _viewModel.TransferCompleted += _viewModel_TransferCompleted;
            // A closed window no longer handles completions of a view model used again later.
            this.Closed += (s, e) => _viewModel.TransferCompleted -= _viewModel_TransferCompleted;

            // _eventRetry is a private delegate holding only OnUserRetry; raising it from the
            // detail view restarts the transfer.
            _eventRetry += OnUserRetry;

            // _prepareUserControl hold the page_1 user control to override the pase, if the  transfer direction based on the source device
            switch (_viewModel.Orientation)
            {
                case TransferOrientation.FromLocal:
                    _prepareUserControl = new UserControls.TransferPrepareUserControl(_viewModel);
                    displayContent.Content = _prepareUserControl;
                    break;
                case TransferOrientation.ToComputer:
                    _prepareToComputerUserControl = new UserControls.TransferToComputerPrepareUserControl(_viewModel);
                    displayContent.Content = _prepareToComputerUserControl;
                    break;
                case TransferOrientation.ToDevice:
                case TransferOrientation.ToiTunes:
                default:
                    _prepareUserControl = new UserControls.TransferPrepareUserControl(_viewModel);
                    displayContent.Content = _prepareUserControl;
                    break;
            }

            this.MouseLeftButtonDown += new MouseButtonEventHandler((s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            });
            if (this.Owner == null)
            {
                this.Owner = (App.Current as App).ApplicationMainWindow;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }
        public void TransferUIEvent_show_detail()
        {
            // Result data is built before the detail window opens; ShowDialog blocks until it
            // closes, after which _bRetry tells whether the user chose retry.
            _viewModel._transferSongsState.BuildUIData();
            TransferResultWindow result_window = new TransferResultWindow(_viewModel._transferSongsState);

            if (result_window != null)
            {
                result_window.ShowDialog();

                if (result_window._bRetry == true)
                {
                    TransferResultSongs failed_songs = new TransferResultSongs();
                    // Checked songs are gathered, and if none are checked nothing happens;
                    // otherwise unchecked items are dropped from the view model and old results
                    // cleared before the restart.
                    _viewModel._transferSongsState.GetAllCheck(failed_songs);
                    if (failed_songs.Count() > 0)
                    {
                        _viewModel.ClearNotCheckItem(failed_songs);
                        _viewModel._transferSongsState.Clear();
                        _eventRetry(this, new EventArgs());
                    };
                };
            }
        }
        private void OnUserRetry(object sender, EventArgs e)
        {
            // The action goes back to Start, the value actionButton_Click tests, before the
            // transfer restarts.
            _viewModel.CurrentAction.ActionType = ActionType.Start;
            this.displayContent.Content = _progressUserControl;
            _viewModel.StartTransfering();
        }
        private void _viewModel_TransferCompleted(object sender, TransferCompletedEventArgs e)
        {
            // The error code is written in hex with at least two digits, so 255 gives FF and 5
            // gives 05.
            string debugString = string.Format(@"Transfer completed, Result is {0}, {1} out of {2} music are transferred to target device {3}, Error code is {4}",
                e.Result, e.SucceededCount, e.TotalCount, this._viewModel.TargetDevice.Name, e.ResultCode.ToString("X2"));
            Debug.WriteLine(debugString);

            uint total, failures;
            total = (uint)_viewModel._transferSongsState.CountResultTotal();
            failures = _viewModel._transferSongsState.CountFailNum();

            // An export that moved every song ends on the page that leads to its folder and, for a
            // trial copy, tells what the trial has left.
            if (_viewModel.Orientation == TransferOrientation.ToComputer && failures == 0 && e.ResultCode == 0)
            {
                this.displayContent.Content = VersionFunctionController.IsPurchasedVersion
                    ? (UserControl)new UserControls.TransferSucceedProVersionUserControl(_viewModel)
                    : new UserControls.TransferSucceedFreeVersionUserControl { DataContext = _viewModel };
                return;
            }

            // Any other outcome, including an export with failures or a nonzero code, shows the
            // result page built from this window, the total, the failure count and the code.
            UserControls.TransferResultUserControl result = new UserControls.TransferResultUserControl(this, total, failures, e.ResultCode);
            this.displayContent.Content = result;
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // While transferring, the close button only cancels after confirmation and keeps the
            // window open; otherwise it closes at once.
            if (this._viewModel.IsTransferring == true)
            {
                if(MessageDialogWindow.ShowWainingMsgBox("Import_Hint_ConfirmCancel", this) == true)
                    this._viewModel.CancelTransferProgress();
            }
            else
                Close();
        }

        private void actionButton_Click(object sender, RoutedEventArgs e)
        {
            //Btn action is Start
            if (this._viewModel.CurrentAction.ActionType == ActionType.Start)
            {
                this.displayContent.Content = _progressUserControl;
                this._viewModel.StartTransfering();
                return;
            }

            //Btn action is Cancel
            if (this._viewModel.CurrentAction.ActionType == ActionType.Cancel)
            {
                // If the user declines, control falls through to the Ok check, which a Cancel
                // action does not match, so nothing happens.
                if (MessageDialogWindow.ShowWainingMsgBox("Import_Hint_ConfirmCancel", this) == true)
                {
                    this._viewModel.CancelTransferProgress();
                    return;
                }
            }

            //Btn action is Ok
            if (this._viewModel.CurrentAction.ActionType == ActionType.Ok)
            {
                Close();
            }
        }
    }
}
