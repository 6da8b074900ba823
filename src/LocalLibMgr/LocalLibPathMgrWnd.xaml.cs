/*
 * Lets the user view and edit the local library's folder list in a window that can be dragged
 * around. Paths can be added, renamed, repointed, deleted or opened in Explorer. Each edit lands
 * first only on the in-memory list and is marked there with a bNew, bRename or bChange flag, while
 * removed library paths are collected in a second list. OkButton_Click replays these edits to the
 * library through LocalLibPathInvoke and then closes. The Cancel and close buttons just close
 * without sending anything, so those edits are dropped.
 */
using System;
using DrateVan.PhonTunes.LocalLibMgr;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DrateVan.PhonTunes.LocalLibMgr
{
    /// <summary>
    /// LocalLibPathMgrWnd.xaml 的交互逻辑
    /// </summary>
    public partial class LocalLibPathMgrWnd : Window
    {
        public LocalLibPathMgrWnd()
        {
            InitializeComponent();

            // A left press on the window starts DragMove, so the window moves by dragging its
            // body.
            this.MouseLeftButtonDown += new MouseButtonEventHandler((s, e) =>
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            });

            // The visible list is loaded from the library and then gets the extra row from
            // AddFunItem; rows whose IsPathItem is false are ignored by the rename, modify, open
            // and delete actions.
            _localLibItems = new LocalLibPathItems();
            _localLibItems.LoadData();
            _localLibItems.AddFunItem();

            // Collects library items removed in this window so OK can delete them by id; it is not
            // bound to the list.
            _deleteItem = new LocalLibPathItems();

            listPaths.ItemsSource = _localLibItems;

            if ( this.Owner == null )
            {
                this.Owner = (App.Current as App).ApplicationMainWindow ;
                this.WindowStartupLocation = WindowStartupLocation.CenterOwner ;
            }
        }

        void MenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = sender as MenuItem;

            if (item == null)
                return;

            // Dispatches on the Name of the clicked menu item; any other name does nothing.
            switch (item.Name)
            {
                case "Add":
                    AddPath();
                    break;

                case "Rename":
                    RenameLocation();
                    break;

                case "Modify":
                    ChangeLocation();
                    break;

                case "Delete":
                    DeletePath();
                    break;

                case "OpenShell":
                    OpenLocation();
                    break;
            }
        }

        /// <summary>
        /// Source of ids for paths added here, counting 0, 1, 2 and so on per window instance;
        /// DeletePathItem gets bNew alongside the id for these rows.
        /// </summary>
        ulong _index = 0;

        private LocalLibPathItems _localLibItems;
        private LocalLibPathItems _deleteItem;

        private void RenameLocation()
        {
            LocalLibPathItemBind sel = listPaths.SelectedItem as LocalLibPathItemBind;
            if (sel != null && sel.IsPathItem)
            {
                // Editing starts from the current name; TextBox_LostFocus later commits or drops
                // the edit.
                sel.EditName = sel.Name;
                sel.IsEdit = true;
            }
        }

        private void ChangeLocation()
        {
            LocalLibPathItemBind sel = listPaths.SelectedItem as LocalLibPathItemBind;

            if (sel != null && sel.IsPathItem)
            {
                System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
                fbd.RootFolder = Environment.SpecialFolder.DesktopDirectory;
                // The dialog result is not checked; an empty SelectedPath leaves the row
                // unchanged.
                fbd.ShowDialog();

                if (!string.IsNullOrEmpty(fbd.SelectedPath))
                {
                    // bChange makes OK send _item.strPath through LocalLibModifyPath; the bound
                    // strPath is set too, alongside the stored item.
                    sel.bChange = true;
                    sel._item.strPath = fbd.SelectedPath;
                    sel.strPath = fbd.SelectedPath;
                }
            }
        }

        private void OpenLocation()
        {
            LocalLibPathItemBind sel = listPaths.SelectedItem as LocalLibPathItemBind;
            if (sel != null && sel.IsPathItem)
            {
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo("Explorer.exe");
                // The path is wrapped in quotes so a folder name with spaces reaches Explorer as
                // one argument.
                startInfo.Arguments = string.Format("\"{0}\"", sel._item.strPath);
                System.Diagnostics.Process.Start(startInfo);
            }
        }

        private void DeletePath()
        {
            LocalLibPathItemBind sel = listPaths.SelectedItem as LocalLibPathItemBind;
            // OS-type paths cannot be deleted. A path added in this window is not in the library
            // yet, so only its row goes.
            if (sel != null && sel._item.iType != (uint)LocalLibPathTyp.eLocalLibPathOS && sel.IsPathItem)
            {
                // Only items already in the library are queued for removal on OK.
                if (!sel.bNew)
                    _deleteItem.AddPathItem(sel._item);
                _localLibItems.DeletePathItem(sel._item.id, sel.bNew);
            }
        }

        private void AddPath()
        {
            System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.RootFolder = Environment.SpecialFolder.DesktopDirectory;
            fbd.ShowDialog();

            if (fbd.SelectedPath != null)
            {
                String str = fbd.SelectedPath;
                // The row name is the text after the last backslash, so C:\Music\Jazz gives Jazz;
                // a path with no backslash adds nothing.
                int index = str.LastIndexOf('\\');
                if (index < 0)
                    return;

                str = str.Substring(index + 1);
                // Names are cut to at most 99 characters: a 150-character folder name keeps its
                // first 99, and one of exactly 100 also loses its last character.
                LocalLibPathItem item = new LocalLibPathItem
                {
                    strName = str.Substring(0, (str.Length >= 100 ? 99 : str.Length)),
                    strPath = fbd.SelectedPath,
                    iType = (uint)LocalLibPathTyp.eLocalLibPathLocol,
                    id = _index++
                };

                // bNew makes OK add this row with LocalLibAddPathIn instead of renaming or
                // modifying it.
                LocalLibPathItemBind bind = _localLibItems.InsertPathItem(item);
                bind.bNew = true;
            }
        }

        //关闭按钮 
        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void listPaths_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
        }

        private void TextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            TextBox tbox = sender as TextBox;
            if (tbox == null)
                return;

            LocalLibPathItemBind item = tbox.DataContext as LocalLibPathItemBind;
            if (item == null)
                return;
            // Leaving the box always ends editing; an empty or unchanged name is then dropped and
            // the old name stays.
            item.IsEdit = false;

            if (item.EditName.Length == 0)
                return;

            if (item.EditName == item.Name)
                return;

            // bRename makes OK send _item.strName through LocalLibRenamePath, but only for rows
            // already in the library; new rows are added with whatever they hold.
            item.bRename = true;
            item.Name = item.EditName;
        }

        private void TextBox_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            return;
        }

        private void TextBox_LostMouseCapture(object sender, MouseEventArgs e)
        {
            return;
        }

        private void CancleButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Deletions are sent first; then each remaining row is added if new, or else renamed
            // and repointed as its flags say, and a row can be both.
            foreach (LocalLibPathItemBind item in _deleteItem)
                LocalLibPathInvoke.LocalLibDeletePath(item._item.id);

            foreach (LocalLibPathItemBind item in _localLibItems)
            {
                if (item.bNew == true)
                {
                    LocalLibPathInvoke.LocalLibAddPathIn(ref item._item);
                }
                else
                {
                    if (item.bRename == true)
                        LocalLibPathInvoke.LocalLibRenamePath(item._item.id, item._item.strName);

                    if (item.bChange == true)
                        LocalLibPathInvoke.LocalLibModifyPath(item._item.id, item._item.strPath);
                }
            }

            Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            AddPath();
        }

        private void OnOpenDownloadDirectory(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any failure to start Explorer is ignored.
                System.Diagnostics.Process.Start("explorer.exe", string.Format("\"{0}\"", App.DownloadFilePath));
            }
            catch
            {
            }
        }
    }
}
