/*
 * Shows a download queue's tasks in a list through a filtered CollectionView that hides finished
 * downloads and matches a lowercase search keyword against task names. Toolbar buttons act on the
 * selected tasks to start, pause, retry or delete them, and a right-click menu acts on one
 * remembered task. Queue events and per-task status changes are sent through the Dispatcher, which
 * refreshes the view and recomputes which buttons are enabled. ItemCountShouldChanged is raised
 * whenever the number of listed tasks may have changed.
 */
namespace DrateVan.PhonTunes.UserControls
{
	using DrateVan.PhonTunes;
	using DrateVan.PhonTunes.DataModel;
	using DrateVan.PhonTunes.Properties;
	using DrateVan.PhonTunes.UIControls;
	using DrateVan.PhonTunes.ViewModel;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Data;
	using System.Windows.Documents;
	using System.Windows.Ink;
	using System.Windows.Input;
	using System.Windows.Media.Animation;
	using MessageBoxButton = DrateVan.PhonTunes.ViewModel.MessageDialogButtonType;
	using System.Windows.Controls.Primitives;
	using Microsoft.Win32;


	/// <summary>
	/// Interaction logic for DownloadingTasksUserControl.xaml
	/// </summary>
	public partial class DownloadingTasksUserControl : UserControl
	{
		/// <summary>
		/// Default view of the queue's UrlsViewModel; DoSearch is its filter, so any other binding
		/// that uses the same default view is filtered too.
		/// </summary>
		CollectionView _tasksView;
		/// <summary>
		/// Lowercased, trimmed search text; null until the first search, and DoSearch treats null
		/// or empty as matching every unfinished task.
		/// </summary>
		string _searchKeyword;
		public event EventHandler ItemCountShouldChanged;
		public DownloadingTasksUserControl(MusicDownloadQueue downloadQueue)
		{
			this.InitializeComponent();
			// These events come from App.DownloadQueue, while the view and DataContext below come
			// from the queue passed in.
			App.DownloadQueue.MusicDownloaded += new EventHandler<MusicDownloadFinishedEventArgs>(DownloadQueue_MusicDownloaded);
			App.DownloadQueue.DownloadTaskAppended += new EventHandler(DownloadQueue_DownloadTaskAppended);
			_tasksView = CollectionViewSource.GetDefaultView(downloadQueue.UrlsViewModel) as CollectionView;
			DownloadingTasksListView.ItemsSource = _tasksView;
			this.DataContext = downloadQueue;
			// Nothing is selected yet, so this disables every button, including Delete.
			UpdateButtonState();
		}

		void DownloadQueue_DownloadTaskAppended(object sender, EventArgs e)
		{
			if (ItemCountShouldChanged != null)
			{
				ItemCountShouldChanged(this, new EventArgs());
			}
		}

		private void DownloadQueue_MusicDownloaded(object sender, MusicDownloadFinishedEventArgs e)
		{
			// The download-finished event may come from a worker thread, so the view check, filter,
			// refresh and button update are marshalled to the UI thread.
			this.Dispatcher.BeginInvoke((Action)(()=>
			{
				// Reacts only when the finished item is in this view; assigning the filter again
				// and refreshing drops the now-Downloaded item from the list.
				if (_tasksView.Contains(e.DownloadedMusic))
				{
					_tasksView.Filter = DoSearch;
					_tasksView.Refresh();
					UpdateButtonState();
					if (ItemCountShouldChanged != null)
					{
						ItemCountShouldChanged(this, new EventArgs());
					}
				}
			}));
		}

		/// <summary>
		/// Filter for _tasksView: anything that is not a MusicDownloadViewModel, or is Downloaded,
		/// is hidden. For example, with keyword "love" a pending task named "Lovesong" is
		/// lowercased to "lovesong", which contains it, so it is shown.
		/// </summary>
		bool DoSearch(object item)
		{
			var vm = item as MusicDownloadViewModel;
			if (vm != null)
			{
				//	Do not show the items which has been downloaded already.
				if (vm.DownloadStatus != DownloadStatus.Downloaded)
				{
					if (string.IsNullOrEmpty(_searchKeyword))
					{
						return true;
					}
					return vm.Name.ToLowerInvariant().Contains(_searchKeyword);
				}
			}
			return false;
		}
		void SelectCheckBox_UnChecked(object sender, RoutedEventArgs e)
		{
			// Changing the selection raises SelectionChanged, which in turn resyncs the checkbox.
			DownloadingTasksListView.UnselectAll();
		}

		private void SelectCheckBox_Checked(object sender, RoutedEventArgs e)
		{
			DownloadingTasksListView.SelectAll();
		}

		private void StartAllButton_Click(object sender, RoutedEventArgs e)
		{
			var downloadQueue = App.DownloadQueue;
			var selectedTasksList = new List<MusicDownloadViewModel>();
			// Suspended tasks are resumed and NotStarted tasks are set to Await; every selected
			// task is passed to PrepareQueue, whatever its status.
			foreach (var task in DownloadingTasksListView.SelectedItems)
			{
				var vm = task as MusicDownloadViewModel;
				if ((vm.DownloadStatus == DownloadStatus.Suspended))
				{
					vm.OnUserResumingDownloading();
				}
				else if (vm.DownloadStatus == DownloadStatus.NotStarted)
				{
					vm.DownloadStatus = DownloadStatus.Await;
				}
				selectedTasksList.Add(vm);
			}
			downloadQueue.PrepareQueue(selectedTasksList);
			// Downloading is started only when the queue is idle, so a second start is not issued.
			if (!downloadQueue.IsDownloading)
			{
				downloadQueue.StartDownloadingFiles();
			}
			UpdateButtonState();
		}

		private void OnMusicItemPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
		{
			var myViewModel = (sender as FrameworkElement).DataContext as MusicDownloadViewModel;
			// Stored even when null; the context-menu handlers read this field later.
			_rightClickedMusic = myViewModel;
			if (myViewModel != null)
			{
				(sender as ListViewItem).IsSelected = true;
				(sender as ListViewItem).ContextMenu.IsOpen = true;
			}
		}

		private void OnPausingDownloadMusic(object sender, RoutedEventArgs e)
		{
			// Only a task that is currently downloading is paused.
			if (_rightClickedMusic.IsDownloading)
			{
				_rightClickedMusic.OnUserPausingDownloading();
				UpdateButtonState();
			}
		}

		private void OnDeletingTask(object sender, RoutedEventArgs e)
		{
			App.DownloadQueue.RemoveTaskFromQueue(_rightClickedMusic);
			UpdateButtonState();
			if (ItemCountShouldChanged != null)
			{
				ItemCountShouldChanged(this, new EventArgs());
			}
		}

		private void OnOpeningDirectory(object sender, RoutedEventArgs e)
		{
			// The path is quoted so that explorer receives a path with spaces as one argument.
			System.Diagnostics.Process.Start("explorer.exe", string.Format("\"{0}\"", App.DownloadFilePath));
		}

		private void OnCheckingSource(object sender, RoutedEventArgs e)
		{
			var win = new ViewMusicSourceWindow(new DownloadTaskInfoDataModel(_rightClickedMusic));
			// Owned by the main window, so the modal dialog is centred over it.
			win.Owner = (Application.Current as App).ApplicationMainWindow;
			win.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			win.ShowDialog();
		}
		private void ContextMenu_Opened(object sender, RoutedEventArgs e)
		{

		}

		private void PauseAllButton_Click(object sender, RoutedEventArgs e)
		{
			foreach (var task in DownloadingTasksListView.SelectedItems)
			{
				var vm = task as MusicDownloadViewModel;
				if (vm != null)
				{
					// Active transfers are paused through the view model, and queued or unstarted
					// tasks are marked Suspended directly, so Start All later resumes them.
					if (vm.DownloadStatus == DownloadStatus.Downloading || vm.DownloadStatus == DownloadStatus.Connecting)
					{
						vm.OnUserPausingDownloading();
					}
					else if (vm.DownloadStatus == DownloadStatus.Await || vm.DownloadStatus == DownloadStatus.NotStarted)
					{
						vm.DownloadStatus = DownloadStatus.Suspended;
					}
				}
			}
			UpdateButtonState();
		}

		private void DownloadingTasksListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			// Keeps the select-all checkbox in line with the list: all selected gives checked,
			// none gives unchecked, and anything in between gives indeterminate (null). The
			// handlers are detached while IsChecked is set so that the change does not call
			// SelectAll or UnselectAll back on the list. With an empty list, the zero-count branch
			// applies.
			if (DownloadingTasksListView.SelectedItems.Count > 0 && DownloadingTasksListView.SelectedItems.Count == DownloadingTasksListView.Items.Count)
			{
				selectAllCheckBox.Checked -= SelectCheckBox_Checked;
				selectAllCheckBox.IsChecked = true;
				selectAllCheckBox.IsThreeState = false;
				selectAllCheckBox.Checked += SelectCheckBox_Checked;
			}
			else if (DownloadingTasksListView.SelectedItems.Count == 0)
			{
				selectAllCheckBox.Unchecked -= SelectCheckBox_UnChecked;
				selectAllCheckBox.IsChecked = false;
				selectAllCheckBox.IsThreeState = false;
				selectAllCheckBox.Unchecked += SelectCheckBox_UnChecked;
			}
			else
			{
				selectAllCheckBox.IsThreeState = true;
				selectAllCheckBox.IsChecked = null;
			}
			// Only selected tasks are watched for status changes, because only they affect the
			// buttons; deselected tasks are unsubscribed.
			foreach (var item in e.AddedItems)
			{
				(item as MusicDownloadViewModel).DownloadStatusChanged += DownloadTask_DownloadStatusChanged;
			}
			foreach (var item in e.RemovedItems)
			{
				(item as MusicDownloadViewModel).DownloadStatusChanged -= DownloadTask_DownloadStatusChanged;
			}
			UpdateButtonState();
		}

		private void DownloadTask_DownloadStatusChanged(object sender, EventArgs e)
		{
			var changedTask = sender as MusicDownloadViewModel;
			if (changedTask != null)
			{
				this.Dispatcher.BeginInvoke((Action)(() =>
				{
					// Checked on the UI thread because the selection may have changed after the
					// event was raised.
					if (DownloadingTasksListView.SelectedItems.Contains(changedTask))
					{
						UpdateButtonState();
					}
				}));
			}
		}

		/// <summary>
		/// Each button is enabled if at least one selected task allows it. For example, a selection
		/// holding one NotStarted task and one Error task enables Start, Pause and Retry, and the
		/// loop stops early once all three flags are true. Delete only needs a non-empty selection.
		/// </summary>
		private void UpdateButtonState()
		{
			bool shouldStartAllButtonEnabled = false;
			bool shouldPausedAllButtonEnabled = false;
			bool shouldRetryButtonEnabled = false;
			foreach (var task in DownloadingTasksListView.SelectedItems)
			{
				var model = task as MusicDownloadViewModel;
				if (model.DownloadStatus == DownloadStatus.NotStarted ||
					model.DownloadStatus == DownloadStatus.Suspended)
				{
					shouldStartAllButtonEnabled = true;
				}
				if (model.DownloadStatus == DownloadStatus.Await || model.DownloadStatus == DownloadStatus.NotStarted ||
					model.DownloadStatus == DownloadStatus.Downloading || model.DownloadStatus == DownloadStatus.Connecting)
				{
					shouldPausedAllButtonEnabled = true;
				}
				if (model.DownloadStatus == DownloadStatus.Error)
				{
					shouldRetryButtonEnabled = true;
				}
				if(shouldStartAllButtonEnabled && shouldPausedAllButtonEnabled && shouldRetryButtonEnabled)
				{
					break;
				}
			}
			DeleteTasksButton.IsEnabled = (DownloadingTasksListView.SelectedItems.Count > 0);
			StartAllButton.IsEnabled = shouldStartAllButtonEnabled;
			PauseAllButton.IsEnabled = shouldPausedAllButtonEnabled;
			RetryButton.IsEnabled = shouldRetryButtonEnabled;
		}

		private void OnSearchingNameInTasks(object sender, RoutedEventArgs e)
		{
			// Lowercased to match DoSearch, which lowercases names before comparing.
			_searchKeyword = SearchTextBox.Text.ToLowerInvariant().Trim();
			// The filter is set inside DeferRefresh, so the view refreshes once when the block is
			// disposed.
			using (_tasksView.DeferRefresh())
			{
				_tasksView.Filter = this.DoSearch;
			}

		}

		MusicDownloadViewModel _rightClickedMusic;

		private void OnRetryingTask(object sender, RoutedEventArgs e)
		{
			if (_rightClickedMusic != null)
			{
				// Only a task in the Error state is retried.
				if (_rightClickedMusic.DownloadStatus == DownloadStatus.Error)
				{
					App.DownloadQueue.RetryTasks(new List<MusicDownloadViewModel>(new[] { _rightClickedMusic }));
				}
			}
		}

		private void DeleteTasksButton_Click(object sender, RoutedEventArgs e)
		{
			
			// The confirmation result is compared with true, so only an explicit Yes deletes
			// anything.
			if ((Application.Current as App).NotifyUserWithErrorMessage(string.Format("Are you sure to delete the currently selected {0} download records？", DownloadingTasksListView.SelectedItems.Count),
				ViewModel.MessageType.Warning, App.AppName, ViewModel.MessageDialogButtonType.YesNo) == true)
			{
				// The selection is copied first because removing tasks from the queue changes
				// SelectedItems, and changing it while enumerating it would fail.
				var removedTasks = new List<MusicDownloadViewModel>();
				if (DownloadingTasksListView.SelectedItems.Count > 0)
				{
					foreach (MusicDownloadViewModel musicDownloadViewModel in DownloadingTasksListView.SelectedItems)
					{
						removedTasks.Add(musicDownloadViewModel);
					}
				}
				// Tasks are removed from the last one back to the first until the copy is empty.
				while (removedTasks.Count > 0)
				{
					var lastTask = removedTasks.Last<MusicDownloadViewModel>();
					App.DownloadQueue.RemoveTaskFromQueue(lastTask);
					removedTasks.Remove(lastTask);
				}
				UpdateButtonState();
				if (ItemCountShouldChanged != null)
				{
					ItemCountShouldChanged(this, new EventArgs());
				}
			}
		
		}

		private void RetryFailedTasks()
		{
			// Collects the distinct selected tasks in the Error state; RetryTasks is called only
			// if there is at least one.
			List<MusicDownloadViewModel> failedTasks = new List<MusicDownloadViewModel>();
			foreach (var task in DownloadingTasksListView.SelectedItems)
			{
				var vm = task as MusicDownloadViewModel;
				if (vm != null)
				{
					if (vm.DownloadStatus == DownloadStatus.Error)
					{
						if (!failedTasks.Contains(vm))
						{
							failedTasks.Add(vm);
						}
					}
				}
			}
			if (failedTasks.Count > 0)
			{
				App.DownloadQueue.RetryTasks(failedTasks);
			}
		}

		private void RetryButton_Click(object sender, RoutedEventArgs e)
		{
			RetryFailedTasks();
		}
	}

}
