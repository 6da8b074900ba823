/*
 * Base for bindable objects: UpdateProperty raises PropertyChanged with the given sender and
 * property name, and does nothing when no handler is attached.
 */
using System.ComponentModel;

namespace DrateVan.PhonTunes.LocalLibMgr
{
    public class NotifyObject : INotityObject, INotifyPropertyChanged
    {
        
        public event PropertyChangedEventHandler PropertyChanged;

        //#LOCOK 多线程会造成调用 PropertyChanged 开始判空，然后 调用时为空造成 BUG ，保存成临时变量解决 

        //操作系统默认的回调函数，使用事件的方式进行回调通知
        public void UpdateProperty(object sender, string PropertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(sender, new PropertyChangedEventArgs(PropertyName));
            }
        }
        
    }
}
