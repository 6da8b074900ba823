/*
 * Raises a bubbling Search routed event on every text change, or, in Delayed mode, once typing
 * pauses for 500 ms, and always on Enter; a single dispatcher timer holds the pending delayed
 * search.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace DrateVan.PhonTunes.UIControls
{
    /// <summary>
    /// A text box that raises Search when its text changes (at once, or after a pause in Delayed
    /// mode) and when Enter is pressed.
    /// </summary>
    public class SearchTextBox : TextBox
    {
        public static readonly RoutedEvent SearchEvent = EventManager.RegisterRoutedEvent(
            "Search", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SearchTextBox));

        private readonly DispatcherTimer _searchDelayTimer;

        public SearchTextBox()
        {
            SearchMode = SearchMode.Instant;
            // A tick runs the search, which also stops the timer, so each pause yields exactly one
            // search.
            _searchDelayTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
            _searchDelayTimer.Tick += (d, e) => RaiseSearchEvent();
        }

        public event RoutedEventHandler Search
        {
            add { AddHandler(SearchEvent, value); }
            remove { RemoveHandler(SearchEvent, value); }
        }

        public SearchMode SearchMode { get; set; }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (SearchMode == SearchMode.Instant)
            {
                RaiseSearchEvent();
            }
            else
            {
                // Stopping and then starting restarts the 500 ms wait, so four letters typed 100
                // ms apart raise one search 500 ms after the last.
                _searchDelayTimer.Stop();
                _searchDelayTimer.Start();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.Enter)
            {
                RaiseSearchEvent();
            }
        }

        private void RaiseSearchEvent()
        {
            // Stopping here keeps a pending delayed search from firing again after Enter has
            // already run it.
            _searchDelayTimer.Stop();
            RaiseEvent(new RoutedEventArgs(SearchEvent));
        }
    }
}
