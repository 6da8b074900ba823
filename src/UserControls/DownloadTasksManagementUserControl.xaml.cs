/*
 * Shows a two-tab view that switches between a list of running downloads and a list of finished
 * ones, and keeps each toggle button's caption showing its list's item count. The constructor
 * builds both child list controls up front and subscribes to their count changes. Each Checked
 * handler shows its own layout root, collapses the other, unchecks the other button and puts its
 * child control into its content host. The preview mouse handlers stop a click from unchecking the
 * selected button.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace DrateVan.PhonTunes.UserControls
{
    /// <summary>
    /// Interaction logic for DownloadTasksManagementUserControl.xaml
    /// </summary>
    public partial class DownloadTasksManagementUserControl : UserControl
    {
        private DownloadingTasksUserControl _downloadingUserControl;
        private DownloadedTasksUserControl _downloadedUserControl;

        public DownloadTasksManagementUserControl()
        {
            InitializeComponent();
            // Checking the Downloading button once loaded raises its Checked handler, which makes
            // the running downloads the default tab.
            this.Loaded += (d, e) => {
                DownloadingTasksToggleButton.IsChecked = true;
            };
            _downloadingUserControl = new DownloadingTasksUserControl(App.DownloadQueue);
            _downloadingUserControl.ItemCountShouldChanged += _downloadingUserControl_DownloadingTasksCountChanged;
            _downloadedUserControl = new DownloadedTasksUserControl(DownloadInfoCache.GetCache().DownloadedTasks);
            DownloadInfoCache.GetCache().DownloadedTasks.CollectionChanged += DownloadedTasks_CollectionChanged;
            DownloadedTasksToggleButton.Content = string.Format("Downloaded ({0})", this._downloadedUserControl.DownloadingTasksListView.Items.Count);
            // The first count comes from the queue's UrlsViewModel, but later updates read the
            // child list view's Items.Count instead.
            DownloadingTasksToggleButton.Content = string.Format("Downloading ({0})", App.DownloadQueue.UrlsViewModel.Count);
        }

        void DownloadedTasks_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The count is read from the child list view rather than from the event arguments, so
            // a change of any kind gives the same caption.
            DownloadedTasksToggleButton.Content = string.Format("Downloaded ({0})", this._downloadedUserControl.DownloadingTasksListView.Items.Count);
        }

        void _downloadingUserControl_DownloadingTasksCountChanged(object sender, EventArgs e)
        {
            DownloadingTasksToggleButton.Content = string.Format("Downloading ({0})", this._downloadingUserControl.DownloadingTasksListView.Items.Count);
        }

        private void DownloadingTasksToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            this.DownloadingTasksLayoutRoot.Visibility = System.Windows.Visibility.Visible;
            this.DownloadedTasksLayoutRoot.Visibility = System.Windows.Visibility.Collapsed;
            // The constructor already sets this field, so a new child is only created if the field
            // is null.
            if (_downloadingUserControl == null)
            {
                _downloadingUserControl = new DownloadingTasksUserControl(App.DownloadQueue);
            }
            if (this.DownloadingTasksContentControl != null)
            {
                // Unchecking the other button runs its empty Unchecked handler, so this handler
                // alone sets the visibility.
                this.DownloadedTasksToggleButton.IsChecked = false;
            }
            this.DownloadingTasksContentControl.Content = _downloadingUserControl;
        }

        /// <summary>
        /// Nothing is needed here, because the other button's Checked handler swaps the layouts.
        /// </summary>
        private void DownloadingTasksToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void DownloadedTasksToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            this.DownloadingTasksLayoutRoot.Visibility = System.Windows.Visibility.Collapsed;
            this.DownloadedTasksLayoutRoot.Visibility = System.Windows.Visibility.Visible;
            if (_downloadedUserControl == null)
            {
                _downloadedUserControl = new DownloadedTasksUserControl(DownloadInfoCache.GetCache().DownloadedTasks);
            }
            if (this.DownloadedTasksContentControl != null)
            {
                this.DownloadingTasksToggleButton.IsChecked = false;
            }
            this.DownloadedTasksContentControl.Content = _downloadedUserControl;
        }

        private void DownloadedTasksToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {

        }

        private void DownloadingTasksToggleButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as ToggleButton).IsChecked == true)
            {
                // Marking the preview event handled drops the click that would toggle a checked
                // button off, so the tab is only left by checking the other button.
                e.Handled = true;
            }
        }

        private void DownloadedTasksToggleButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ((sender as ToggleButton).IsChecked == true)
            {
                // Same guard as for the Downloading button.
                e.Handled = true;
            }
        }
    }
}
