using System.Collections.ObjectModel;
using System.Linq;

namespace DrateVan.PhonTunes.LocalLibMgr
{
    /// <summary>
    /// The rows of the synced folder list; the row that adds a folder, when there is one, stays
    /// last.
    /// </summary>
    public class LocalLibPathItems : ObservableCollection<LocalLibPathItemBind>
    {
        /// <summary>
        /// Reads the folders from the native list.
        /// </summary>
        public void LoadData()
        {
            Clear();
            for (uint index = 0; ; index++)
            {
                LocalLibPathItem item = new LocalLibPathItem();
                if (LocalLibPathInvoke.LocalLibGetPath(index, item) != 0)
                {
                    return;
                }
                AddPathItem(item);
            }
        }

        public void AddFunItem()
        {
            Add(new LocalLibPathItemBind(new LocalLibPathItem(), false));
        }

        public void AddPathItem(LocalLibPathItem item)
        {
            Add(new LocalLibPathItemBind(item, true));
        }

        /// <summary>
        /// Adds the folder before the row that adds one.
        /// </summary>
        public LocalLibPathItemBind InsertPathItem(LocalLibPathItem item)
        {
            LocalLibPathItemBind bind = new LocalLibPathItemBind(item, true);
            int funItemIndex = Items.TakeWhile(i => i.IsPathItem).Count();
            Insert(funItemIndex, bind);
            return bind;
        }

        /// <summary>
        /// Removes the row of the folder; new folders have ids of their own, apart from the
        /// native ones, so bNew tells which the id is.
        /// </summary>
        public void DeletePathItem(ulong id, bool bNew)
        {
            LocalLibPathItemBind bind = Items.FirstOrDefault(i => i.IsPathItem && i._item.id == id && i.bNew == bNew);
            if (bind != null)
            {
                Remove(bind);
            }
        }
    }
}
