using System;
using System.Threading;

namespace DrateVan.PhonTunes
{
    public class PTAutoLock : IDisposable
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
        /// Releases the event when the guarded scope ends (a using block); the finalizer then
        /// has nothing left to release.
        /// </summary>
        public void Dispose()
        {
            _evt.Set();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A lock that is never disposed is released only when the garbage collector finalizes
        /// this object, which happens at an unpredictable time or not at all.
        /// </summary>
        ~PTAutoLock()
        {
            _evt.Set();
        }

        AutoResetEvent _evt;
    }

}
