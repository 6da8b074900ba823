using System.Threading;

namespace DrateVan.PhonTunes
{
    public class PTAutoLock
    {
        /// <summary>
        /// The constructor blocks until the event is signalled, and the event resets itself on
        /// release, so only one holder gets through at a time.
        /// </summary>
        public PTAutoLock(ref AutoResetEvent evt)
        {
            _evt = evt;
            _evt.WaitOne();
        }

        /// <summary>
        /// The event is only released when the garbage collector finalizes this object, which
        /// happens at an unpredictable time or not at all, so other waiters can stay blocked long
        /// after the scope ends.
        /// </summary>
        ~PTAutoLock()
        {
            _evt.Set();
        }

        AutoResetEvent _evt;
    }

}
