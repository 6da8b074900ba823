/*
 * Runs the duplicate check in a window whose content area is swapped between user controls as one
 * shared DisplayDuplicatesViewModel moves from checking, to reviewing results, to deleting, to
 * showing the outcome. The constructor subscribes to the view model's two completion events, sets
 * the data context, shows the checking control and starts checking at once. The completion
 * handlers then choose the next control, and the button handlers ask the view model to cancel
 * whichever operation its flags report as running. Closing always calls EndProcessingDuplicates
 * before the base closing logic runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;

using DrateVan.PhonTunes.ViewModel;
using DrateVan.PhonTunes.UserControls;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Interaction logic for CheckDuplicatesWindow.xaml
    /// </summary>
    public partial class CheckDuplicatesWindow : Window
    {
        private DisplayDuplicatesViewModel _viewModel;

        public CheckDuplicatesWindow(DisplayDuplicatesViewModel viewModel)
        {
            _viewModel = viewModel;

            InitializeComponent();
            Loaded += (CheckDuplicatesWindow_Loaded);
            // Both handlers are attached before checking is started below, so a completion raised
            // by StartCheckingDuplicates reaches this window.
            _viewModel.CheckDuplicatesCompleted += OnCheckDuplicatesCompleted;
            _viewModel.DeleteDuplicatesCompleted += OnDeleteDuplicatesCompleted;

            DataContext = _viewModel;

            CheckingDuplicatesUserControl contentUserControl = new CheckingDuplicatesUserControl(_viewModel);
            displayContent.Content = contentUserControl;

            _viewModel.StartCheckingDuplicates();

            AppName.Text = App.GetResourceForKey("Title_Display_Duplicate");

            // DragMove requires the left button to be down, which the ButtonState check ensures;
            // this lets the window be moved by dragging any part that does not handle the press
            // itself.
            MouseLeftButtonDown += (s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            };

            // An owner is set only when none was assigned, and the window is then centred on the
            // application's main window.
            if (null == this.Owner)
            {
                this.Owner = (System.Windows.Application.Current as App).ApplicationMainWindow;

                this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
        }

        void OnDeleteDuplicatesCompleted(object sender, DeleteDuplicatesCompletedEventArgs e)
        {
            displayContent.Content = new DuplicatesProcessResultUserControl(_viewModel);

            // A failed deletion still shows the result control, and the failure is also reported
            // through the application's message dialog.
            if (false == e.Succeed)
            {
                string msg = "Failed to delete duplicates.";
                (System.Windows.Application.Current as App).NotifyUserWithErrorMessage(msg, MessageType.Failure, App.AppName, MessageDialogButtonType.OK);
            }
        }

        void OnCheckDuplicatesCompleted(object sender, CheckDuplicatesCompletedEventArgs e)
        {
            // A cancelled check closes the window, and a successful check that found duplicates
            // shows the result list. Anything else, a failure or a check with no duplicates, goes
            // straight to the final result and marks the process finished.
            if (e.UserCancelled)
            {
                Close();
            }
            else if (e.Succeed && e.HasDuplicates)
            {
                displayContent.Content = new CheckDuplicatesResultUserControl(_viewModel);
            }
            else
            {
                displayContent.Content = new DuplicatesProcessResultUserControl(_viewModel);
                _viewModel.ProcessFinished = true;
            }
        }

        void CheckDuplicatesWindow_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on every close path, including the OK, close and cancel buttons, before the base
        /// class raises the Closing event.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            _viewModel.EndProcessingDuplicates();
            base.OnClosing(e);
        }

        private void startButton_Click(object sender, RoutedEventArgs e)
        {
            // The deletion progress control is shown before deletion starts and is created without
            // the view model. OnDeleteDuplicatesCompleted later replaces it with the result
            // control.
            DeleteDuplicatesUserControl deleteControl = new DeleteDuplicatesUserControl();
            displayContent.Content = deleteControl;

            _viewModel.StartDeletingDuplicates();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // A running check takes precedence over a deletion, and cancelling only sends a
            // request without closing. When neither is running, the button just closes the window.
            if (_viewModel.CheckingDuplicates)
            {
                _viewModel.RequestCancelChecking();
            }
            else if (_viewModel.DeletingDuplicates)
            {
                _viewModel.RequestCancelDeleting();
            }
            else
            {
                Close();
            }
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Unlike cancelButton_Click, this requests cancellation of each operation whose flag
            // is set and then closes the window unconditionally.
            if (_viewModel.CheckingDuplicates)
            {
                _viewModel.RequestCancelChecking();
            }

            if (_viewModel.DeletingDuplicates)
            {
                _viewModel.RequestCancelDeleting();
            }

            Close();
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
