namespace DrateVan.PhonTunes.LocalLibMgr
{
    /// <summary>
    /// One row of the synced folder list: a folder (_item), or the row that adds one. Renaming
    /// writes the name through to _item; the b* flags tell what OK must apply.
    /// </summary>
    public class LocalLibPathItemBind : NotifyObject
    {
        public LocalLibPathItem _item;

        private string _editName;
        private bool _isEdit;

        public LocalLibPathItemBind(LocalLibPathItem item, bool isPathItem)
        {
            _item = item;
            IsPathItem = isPathItem;
        }

        public bool IsPathItem { get; private set; }

        public bool bNew { get; set; }

        public bool bRename { get; set; }

        public bool bChange { get; set; }

        public string Name
        {
            get { return _item.strName; }
            set
            {
                _item.strName = value;
                UpdateProperty(this, "Name");
            }
        }

        public string EditName
        {
            get { return _editName; }
            set
            {
                _editName = value;
                UpdateProperty(this, "EditName");
            }
        }

        public string strPath
        {
            get { return _item.strPath; }
            set
            {
                _item.strPath = value;
                UpdateProperty(this, "strPath");
            }
        }

        public bool IsEdit
        {
            get { return _isEdit; }
            set
            {
                _isEdit = value;
                UpdateProperty(this, "IsEdit");
            }
        }
    }
}
