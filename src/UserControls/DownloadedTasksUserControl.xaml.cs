/*
 * Lists downloaded tasks from a shared observable collection through its default collection view,
 * so the search filter and the selection both work on that view. The file paths of selected items
 * are collected without duplicates and passed to a modal transfer dialog, which targets either the
 * local iTunes library or a local folder. If anything was transferred, the matching library is
 * refreshed afterwards. A right click records the clicked item as the current task, and the
 * context menu handlers for deleting, opening its folder and viewing its source use that task. A
 * tri-state select-all checkbox and the action buttons follow the list's selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using DrateVan.PhonTunes.Common;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.ViewModel;
using System.IO;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for DownloadedTasksUserControl.xaml
    /// </summary>
    public partial class DownloadedTasksUserControl : UserControl
    {
        /// <summary>
        /// Collection supplied by the caller; this control reads it only through the view created
        /// in the constructor.
        /// </summary>
        private ObservableCollection<DownloadedTaskViewModel> _viewModel;

        /// <summary>
        /// GetDefaultView returns the same view for the same collection, so a Filter set here also
        /// applies to other controls bound to that collection's default view.
        /// </summary>
        private CollectionView _tasksView;
        /// <summary>
        /// Trimmed, lowercased search text read by DoSearch; an empty value lets every task
        /// through.
        /// </summary>
        private string _searchKeyword;
        //被选中的任务
        private DownloadedTaskViewModel _selectedTask;
        //Local Folder ->iTunes、Local Folder传输窗口视图模型
        private TransferDialogViewModel _transferFromLocalViewModel;
        //被选中的列表
        private List<string> _selectedFilePathList;

        public DownloadedTasksUserControl(ObservableCollection<DownloadedTaskViewModel> viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;

            _tasksView = CollectionViewSource.GetDefaultView(_viewModel) as CollectionView;
            this.DownloadingTasksListView.ItemsSource = _tasksView;
        }
        /// <summary>
        /// 转换到iTunes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToiTunesButton_Click(object sender, RoutedEventArgs e)
        {
            TransferDownloadedMusicToLocalLibraries(LibraryType.LocaliTunes);
        }
        /// <summary>
        ///准备传输
        /// </summary>
        private void PrepareTransfer()
        {
            // A new list is built on each call, so paths from an earlier transfer don't carry
            // over; with no selection it stays empty.
            _selectedFilePathList = new List<string>();
            lock (this.DownloadingTasksListView.Items)
            {
                if (this.DownloadingTasksListView.SelectedItems.Count > 0)
                {
                    foreach (DownloadedTaskViewModel vm in this.DownloadingTasksListView.SelectedItems)
                    {
                        // When two tasks point at the same downloaded file, that path is added
                        // only once.
                        if (!_selectedFilePathList.Contains(vm.DownloadFilePath))
                        {
                            _selectedFilePathList.Add(vm.DownloadFilePath);
                        }
                    }
                }
            }
        }
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// 删除该任务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDeletingTask(object sender, RoutedEventArgs e)
        {
            // _selectedTask is set only by a right click on an item and is cleared here after
            // deletion, so repeating the menu action without another right click does nothing.
            if (null != _selectedTask)
            {
                // The cache record keyed by the task's URL is removed first, then the view model
                // is taken out of the cache's downloaded-task list.
                DownloadInfoCache.GetCache().RemoveFromCache(_selectedTask.Url);
                DownloadInfoCache.GetCache().DownloadedTasks.Remove(_selectedTask);
                _selectedTask = null;
            }
        }

        /// <summary>
        /// 打开下载文件目录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOpeningDirectory(object sender, RoutedEventArgs e)
        {
            // With no right-clicked task, Explorer opens the download root; otherwise it opens the
            // folder holding that task's file. The quotes keep a path that contains spaces as one
            // argument.
            if (null == _selectedTask)
            {
                System.Diagnostics.Process.Start("explorer.exe", string.Format("\"{0}\"", App.DownloadFilePath));
            }
            else
            {
                System.Diagnostics.Process.Start("explorer.exe", string.Format("\"{0}\"", Path.GetDirectoryName(_selectedTask.DownloadFilePath)));
            }
        }

        private void OnCheckingSource(object sender, RoutedEventArgs e)
        {
            ViewMusicSourceWindow window = new ViewMusicSourceWindow(new DownloadTaskInfoDataModel(_selectedTask));
            // The source window is modal and owned by the main window, so it opens centred over
            // that window.
            window.Owner = (Application.Current as App).ApplicationMainWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowDialog();

        }
        private void OnMusicItemPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Records the right-clicked item for the context menu handlers, then selects it and
            // opens its menu directly.
            DownloadedTaskViewModel vm = (sender as FrameworkElement).DataContext as DownloadedTaskViewModel;
            _selectedTask = vm;
            (sender as ListViewItem).IsSelected = true;
            (sender as ListViewItem).ContextMenu.IsOpen = true;
        }
     
        private void SelectCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.DownloadingTasksListView.SelectAll();
        }

        private void SelectCheckBox_UnChecked(object sender, RoutedEventArgs e)
        {
            this.DownloadingTasksListView.UnselectAll();
        }      
        /// <summary>
        /// 转换到电脑
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ToLocalButton_Click(object sender, RoutedEventArgs e)
        {
            TransferDownloadedMusicToLocalLibraries(LibraryType.LocalFolder);
        }

        private void TransferDownloadedMusicToLocalLibraries(LibraryType libType)
        {
            // The selected paths are collected first because PrepareLocalFolderSourceTransfer
            // receives that list below.
            this.PrepareTransfer();
            //主界面
            MainViewModel mainViewModel = (Application.Current as App).MainViewModel;
            if(libType == LibraryType.LocaliTunes)
            { //如果没有往iTunes传输选项就提示
                // If none of the device's libraries is the local iTunes library, the user sees
                // error message pterr_150 and no dialog opens.
                if (null == mainViewModel.DeviceViewModel.LibrariesViewModel.FirstOrDefault<PhonTunesLibraryViewModel>((l) => l.LibraryType == LibraryType.LocaliTunes))
                {
                    //出错消息
                    (Application.Current as App).NotifyUserWithErrorMessage(App.GetResourceForKey("pterr_150"), MessageType.Failure, App.AppName, MessageDialogButtonType.OK);
                    return;
                }
            }
            // The dialog's view model is set up as a transfer whose source is the download folder
            // and whose target is the first library of the requested type.
            _transferFromLocalViewModel = new TransferDialogViewModel(null);
            _transferFromLocalViewModel.WindowTitle = App.GetResourceForKey("Title_Add_Music");

            _transferFromLocalViewModel.LocalFolderSourcePath = App.DownloadFilePath;

            _transferFromLocalViewModel.TargetDevice = mainViewModel.DeviceViewModel.LibrariesViewModel.FirstOrDefault(l => l.LibraryType == libType).LibraryData;
            _transferFromLocalViewModel.DestinationPlaylistId = 0;
            _transferFromLocalViewModel.PrepareLocalFolderSourceTransfer(_selectedFilePathList);

            TransferDialogWindow transferWindow = new TransferDialogWindow(_transferFromLocalViewModel);

            // ShowDialog blocks until the transfer window closes, so the count checked below
            // reflects the finished transfer.
            transferWindow.ShowDialog();

            //传输只有有成功的传输才刷新
            if (0 != _transferFromLocalViewModel.TransferredMusicCount)
            {
                // The library to refresh is found by matching its data against the dialog's
                // TargetLibrary; if nothing matches, nothing is refreshed.
                PhonTunesLibraryViewModel library = mainViewModel.DeviceViewModel.LibrariesViewModel.FirstOrDefault(l => l.LibraryData.Equals(_transferFromLocalViewModel.TargetLibrary));
                if (null != library)
                {
                    library.RefreshLibrary();
                }
            }
        }

        private void ToTocalMenuItem_Click(object sender, RoutedEventArgs e)
        {
            TransferDownloadedMusicToLocalLibraries(LibraryType.LocalFolder);
        }

        private void ToiTunesMenuItem_Click(object sender, RoutedEventArgs e)
        {
            TransferDownloadedMusicToLocalLibraries(LibraryType.LocaliTunes);
        }

        private void DownloadedTasksListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Example: with 5 items, selecting all 5 checks the box, selecting none clears it, and
            // selecting 2 shows the indeterminate state.
            if ((sender as ListView).SelectedItems.Count == (sender as ListView).Items.Count)
            {
                // The Checked handler is detached while IsChecked is set, so mirroring the
                // selection doesn't call SelectAll again.
                this.selectAllCheckBox.Checked -= SelectCheckBox_Checked;
                this.selectAllCheckBox.IsChecked = true;
                this.selectAllCheckBox.IsThreeState = false;
                this.selectAllCheckBox.Checked += SelectCheckBox_Checked;
            }
            else if ((sender as ListView).SelectedItems.Count == 0)
            {
                // The Unchecked handler is detached for the same reason, so UnselectAll isn't
                // called again.
                this.selectAllCheckBox.Unchecked -= SelectCheckBox_UnChecked;
                this.selectAllCheckBox.IsChecked = false;
                this.selectAllCheckBox.IsThreeState = false;
                this.selectAllCheckBox.Unchecked += SelectCheckBox_UnChecked;
            }
            else
            {
                // No handler needs detaching here, because setting IsChecked to null raises
                // Indeterminate rather than Checked or Unchecked.
                this.selectAllCheckBox.IsThreeState = true;
                this.selectAllCheckBox.IsChecked = null;
            }
            // The transfer and delete buttons are enabled only while at least one item is
            // selected.
            this.ToiTunesButton.IsEnabled = this.ToLocalButton.IsEnabled =
            this.DeleteTasksButton.IsEnabled = (sender as ListView).SelectedItems.Count > 0;
        }

        private void SearchTextBox_Search(object sender, RoutedEventArgs e)
        {
            _searchKeyword = this.SearchTextBox.Text.Trim().ToLowerInvariant();

            // The view refreshes once when the DeferRefresh block ends and applies the new keyword
            // through DoSearch.
            using (_tasksView.DeferRefresh())
            {
                _tasksView.Filter = DoSearch;
            }
        }

        /// <summary>
        /// Case-insensitive substring match on the task name: the keyword "love" matches "Endless
        /// Love". Objects that aren't DownloadedTaskViewModel are hidden.
        /// </summary>
        private bool DoSearch(object obj)
        {
            DownloadedTaskViewModel vm = obj as DownloadedTaskViewModel;
            if (null != vm)
            {
                if (string.IsNullOrEmpty(_searchKeyword))
                {
                    return true;
                }
                return vm.Name.ToLowerInvariant().Contains(_searchKeyword);
            }
            return false;
        }
        /// <summary>
        /// 删除选中的下载记录
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void DeleteTasksButton_Click(object sender, RoutedEventArgs e)
        {
            // The prompt shows how many records are selected; nothing is deleted unless it returns
            // true.
            if (true == (Application.Current as App).NotifyUserWithErrorMessage(
                String.Format("Are you sure to delete the currently selected {0} download records？", this.DownloadingTasksListView.SelectedItems.Count), MessageType.Warning, App.AppName, MessageDialogButtonType.YesNo))
            {
                // Selected items are copied first, so the removals below don't change the
                // collection being enumerated.
                List<DownloadedTaskViewModel> removedTasks = new List<DownloadedTaskViewModel>();
                foreach (DownloadedTaskViewModel vm in this.DownloadingTasksListView.SelectedItems)
                {
                    removedTasks.Add(vm);
                }
                // Tasks are removed from the end of the copy until it is empty. Each one is
                // dropped from both the cache record, by URL, and the downloaded-task list.
                while (removedTasks.Count > 0)
                {
                    DownloadedTaskViewModel vm = removedTasks.Last();

                    DownloadInfoCache.GetCache().RemoveFromCache(vm.Url);
                    DownloadInfoCache.GetCache().DownloadedTasks.Remove(vm);
                    removedTasks.Remove(vm);
                }
            }
        }
    }

}
