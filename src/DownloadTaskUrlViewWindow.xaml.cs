/*
 * Window that lists candidate download tasks, shows an analyzing overlay while each task fetches
 * its file length, and sends the selected tasks to the application's download queue. AppendTasks
 * fills the shared observable collection and subscribes to each task's length-finished event. Both
 * AppendTasks and that event handler recompute the overlay's visibility from the collection. A
 * right-click records the item that the context-menu handlers later act on. OK and Close clear the
 * collection and hide the window rather than closing it, so later AppendTasks calls reuse the same
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using DrateVan.PhonTunes.ViewModel;
using System.Diagnostics;
using System.Collections.ObjectModel;

namespace DrateVan.PhonTunes
{
    /// <summary>
    /// Interaction logic for DownloadTaskUrlViewWindow.xaml
    /// </summary>
    public partial class DownloadTaskUrlViewWindow : Window
    {
        /// <summary>
        /// Bound as the list's ItemsSource. It is null until the first AppendTasks call; after that
        /// the same collection is cleared and refilled, never replaced.
        /// </summary>
        ObservableCollection<MusicDownloadViewModel> _viewModel;

        /// <summary>
        /// The item under the last right-click, which the context-menu handlers act on instead of
        /// the selection. It is null if the clicked element's DataContext was not a
        /// MusicDownloadViewModel.
        /// </summary>
        MusicDownloadViewModel _rightClickedMusic = null;
        /// <summary>
        /// Captured when the check box loads; okButton_Click uses it to reset the check state.
        /// </summary>
        CheckBox _selectaAllCheckBox;
 
        public DownloadTaskUrlViewWindow()
        {
            InitializeComponent();
            // The overlay starts visible; AppendTasks hides it once no task is still getting its
            // length.
            AnalyzingCover.Visibility = Visibility.Visible;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                // when click window border, the mouse's KeyState will be set to LeftButton= pressed
                // Then if we click the scrollbar, the window will be draged too.
                // So I have to add this curicail check
                if(VisualTreeHelper.HitTest(TasksListView, e.GetPosition(TasksListView)) == null)
                    DragMove();
            }
        }
 
        /// <summary>
        /// The overlay stays visible until every task has finished getting its length. The first
        /// call builds the collection without duplicates; later calls add only items not already
        /// present, using the task's Equals. When no task is getting its length after a call, the
        /// overlay hides at once.
        /// </summary>
        public void AppendTasks(IEnumerable<MusicDownloadViewModel> tasks)
        {
            AnalyzingCover.Visibility = Visibility.Visible;

            if (_viewModel == null)
            {
                // Distinct relies on the task type's Equals and GetHashCode, so duplicates within
                // the first batch are dropped.
                _viewModel = new ObservableCollection<MusicDownloadViewModel>(tasks.Distinct());
                TasksListView.ItemsSource = _viewModel;
                foreach (var item in _viewModel)
                {
                    // Subscribing before GetFileLength means a finish event raised during the call
                    // is not missed.
                    item.GetFileLenghtFinished += item_GetFileLenghtFinished;
                    item.GetFileLength();
                }
            }
            else
            {
                foreach (var item in tasks)
                {
                    // Contains also uses Equals, so a task equal to one already listed is skipped,
                    // along with its length lookup.
                    if (!_viewModel.Contains(item))
                    {
                        item.GetFileLenghtFinished += item_GetFileLenghtFinished;
                        // The item is added before its lookup starts, so a finish event raised
                        // from GetFileLength finds it in the collection when visibility is
                        // recomputed.
                        _viewModel.Add(item);
                        item.GetFileLength();
                    }
                }
            }
            // Hides the overlay at once if every lookup has already finished, including when the
            // batch added nothing new.
            SetAnalyzingCanvasVisibility();
        }
 
        /// <summary>
        /// Runs once per lookup because the handler detaches itself; a later GetFileLength on the
        /// same task needs a fresh subscription, which AppendTasks provides.
        /// </summary>
        void item_GetFileLenghtFinished(object sender, EventArgs e)
        {
            (sender as MusicDownloadViewModel).GetFileLenghtFinished -= item_GetFileLenghtFinished;
            SetAnalyzingCanvasVisibility();
        }

        private void SetAnalyzingCanvasVisibility()
        {
            // Example: with three tasks and only one still getting its length, the overlay stays
            // visible; it collapses when that last one finishes.
            bool isAnyItemAnalyzing = _viewModel.Any(t => t.IsGettingLength);

            if (isAnyItemAnalyzing)
            {
                AnalyzingCover.Visibility = Visibility.Visible;
            }
            else
            {
                AnalyzingCover.Visibility = Visibility.Collapsed;
            }
        }
              
        /// <summary>
        /// Only the selected rows go to the queue; unselected tasks are discarded when the
        /// collection is cleared.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            List<MusicDownloadViewModel> downloadingList = new List<MusicDownloadViewModel>();
            // SelectedItems is read before the Clear below, which would otherwise empty the
            // selection.
            foreach (var item in TasksListView.SelectedItems)
            {
                (item as MusicDownloadViewModel).DownloadStatus = DownloadStatus.Await;
                downloadingList.Add(item as MusicDownloadViewModel);
            }
            App.DownloadQueue.AppendDownloadUrls(downloadingList);
            // Starts the queue only when it is not already downloading, so StartDownloadingFiles
            // is not called during an active run.
            if (!App.DownloadQueue.IsDownloading)
            {
                App.DownloadQueue.StartDownloadingFiles();
            }
            _viewModel.Clear();
            // Requires selectAllCheckBox_Loaded to have run, because that handler is the only
            // place this field is set.
            _selectaAllCheckBox.IsChecked = false;
            // The overlay is reset to visible for the next batch, and Hide keeps the instance
            // alive for reuse.
            AnalyzingCover.Visibility = Visibility.Visible;
            Hide();
        }

        // 右键菜单添加项目到下载队列
        void OnAddTaskToDownloadQueue(object sender, RoutedEventArgs e)
        {
            List<MusicDownloadViewModel> downloadingList = new List<MusicDownloadViewModel>();
            // Unlike okButton_Click, this queues only the right-clicked task and leaves it in the
            // list.
            _rightClickedMusic.DownloadStatus = DownloadStatus.Await;
            downloadingList.Add(_rightClickedMusic);
            App.DownloadQueue.AppendDownloadUrls(downloadingList);
            if (!App.DownloadQueue.IsDownloading)
            {
                App.DownloadQueue.StartDownloadingFiles();
            }
        }

        // 右键菜单 删除任务
        void OnDeletingTask(object sender, RoutedEventArgs e)
        {
            if (_rightClickedMusic != null)
            {
                // Remove uses Equals, so the first item equal to the right-clicked one is removed.
                _viewModel.Remove(_rightClickedMusic);
            }
        }

        void OnOpeningDirectory(object sender, RoutedEventArgs e)
        {
            // Falls back to the application's download folder unless the right-clicked task is
            // already downloaded; in that case its file's folder is opened.
            string openPath = App.DownloadFilePath;

            if (_rightClickedMusic != null)
            {
                if (_rightClickedMusic.TaskStatus == TaskStatus.Downloaded)
                {
                    var path = _rightClickedMusic.DownloadFilePath;
                    var info = new System.IO.FileInfo(path);
                    if (info != null)
                    {
                        openPath = info.Directory.FullName;
                    }
                }
            }
            // Quoting keeps a path that contains spaces as a single argument to Explorer.
            Process.Start("explorer.exe", string.Format("\"{0}\"", openPath));
        }

        void OnViewingSource(object sender, RoutedEventArgs e)
        {
            // Opens the source view for the right-clicked task as a modal child centered on this
            // window.
            new ViewMusicSourceWindow(new DrateVan.PhonTunes.DataModel.DownloadTaskInfoDataModel(_rightClickedMusic))
            {
                Owner = this,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
        }

        /// <summary>
        /// Records the row for the context-menu handlers and selects it, so a right-click also
        /// updates the selection and the OK button state.
        /// </summary>
        private void OnMusicItemPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            var viewModel = ((FrameworkElement)sender).DataContext as MusicDownloadViewModel;
            _rightClickedMusic = viewModel;
            if (viewModel != null)
            {
                ((ListViewItem)sender).IsSelected = true;
            }
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancels only the lookups still running; finished tasks need no cancel before the
            // list is cleared.
            if (_viewModel.Count > 0)
            {
                foreach (var item in _viewModel)
                {
                    if (item.IsGettingLength)
                    {
                        item.CancelGetFileLenght();
                    }
                }
            }
            _viewModel.Clear();
            Hide();
        }

        private void SelectCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            TasksListView.SelectAll();
        }

        private void SelectCheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            TasksListView.UnselectAll();
        }

        private void selectAllCheckBox_Loaded(object sender, RoutedEventArgs e)
        {
             _selectaAllCheckBox = (sender as CheckBox);
        }

        /// <summary>
        /// Keeps the select-all box in step with the selection: all rows selected checks it, some
        /// rows make it indeterminate (for example 2 of 5), and none unchecks it.
        /// </summary>
        private void TasksListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (TasksListView.SelectedItems.Count > 0)
            {
               
                if (TasksListView.SelectedItems.Count == TasksListView.Items.Count)
                {
                    // The Checked handler is detached while the state is set, so SelectAll is not
                    // called again from inside a selection change.
                    selectAllCheckBox.Checked -= SelectCheckBox_Checked;
                    selectAllCheckBox.IsChecked = true;
                    selectAllCheckBox.IsThreeState = false;
                    selectAllCheckBox.Checked += SelectCheckBox_Checked;
                }
                else
                {
                    // Three-state mode is enabled for the indeterminate null state and turned off
                    // in the other branches, so a user click cycles only between checked and
                    // unchecked.
                    selectAllCheckBox.IsThreeState = true;
                    selectAllCheckBox.IsChecked = null;
                }
            }
            else
            {
                 // Unchecked is detached for the same reason, so UnselectAll is not triggered
                 // again.
                 selectAllCheckBox.Unchecked -= SelectCheckBox_UnChecked;
                 selectAllCheckBox.IsChecked = false;
                 selectAllCheckBox.IsThreeState = false;
                 selectAllCheckBox.Unchecked += SelectCheckBox_UnChecked;
            }
           
            // OK is enabled only while at least one row is selected.
            if (TasksListView.SelectedItems.Count > 0)
            {
                okButton.IsEnabled = true;
            }
            else
            {
                okButton.IsEnabled = false;
            }
        }
    }
}
