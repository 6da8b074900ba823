/*
 * Drives the duplicates view model end to end on a fixture phone. It checks that two copies of a
 * song are found and that the checked copy is deleted from disk and from the library. It also
 * checks that a check cancelled at once ends as cancelled. Run makes the test thread act as the
 * window's thread, so the completion the worker posts back is run and seen here.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.ViewModel;
using Xunit;

namespace DrateVan.PhonTunes.Tests
{
    [Collection("Device layer")]
    public class DuplicatesTests
    {
        private readonly DeviceRootFixture _devices;

        public DuplicatesTests(DeviceRootFixture devices)
        {
            _devices = devices;
        }

        [Fact]
        public void CopiesOfASongAreFoundAndTheCheckedCopyIsDeleted()
        {
            // The two files named Song.mp3 in different album folders are the duplicates;
            // Other.mp3 is unique.
            _devices.AddPhone("Eve iPhone", "Ann/One/Song.mp3", "Ann/Two/Song.mp3", "Ann/One/Other.mp3");
            string phone = Path.Combine(_devices.PhonesFolder, "Eve iPhone");
            DisplayDuplicatesViewModel viewModel = new DisplayDuplicatesViewModel("Eve iPhone", LibraryType.iOSiTunes);

            CheckDuplicatesCompletedEventArgs checkResult = Run<CheckDuplicatesCompletedEventArgs>(h => viewModel.CheckDuplicatesCompleted += h, viewModel.StartCheckingDuplicates);

            Assert.True(checkResult.Succeed && checkResult.HasDuplicates);
            Assert.Equal(2, viewModel.Duplicates.Count);
            // Of the two copies, only the one under Two is checked for deletion.
            Assert.Equal(Path.Combine(phone, "Ann", "Two", "Song.mp3"), viewModel.Duplicates.Single(d => d.IsCheck).FilePath);

            DeleteDuplicatesCompletedEventArgs deleteResult = Run<DeleteDuplicatesCompletedEventArgs>(h => viewModel.DeleteDuplicatesCompleted += h, viewModel.StartDeletingDuplicates);

            Assert.True(deleteResult.Succeed);
            Assert.Equal(1, viewModel.DuplcateDeletedCount);
            Assert.False(File.Exists(Path.Combine(phone, "Ann", "Two", "Song.mp3")));
            Assert.True(File.Exists(Path.Combine(phone, "Ann", "One", "Song.mp3")));
            // Two of the three songs remain on the device after the delete.
            Assert.Equal(2u, _devices.Controller.GetMusicCountOfDevice("Eve iPhone"));
        }

        [Fact]
        public void CancelledCheckEndsAsCancelled()
        {
            _devices.AddPhone("Gus iPhone", "Ann/One/Song.mp3", "Ann/Two/Song.mp3");
            DisplayDuplicatesViewModel viewModel = new DisplayDuplicatesViewModel("Gus iPhone", LibraryType.iOSiTunes);

            CheckDuplicatesCompletedEventArgs result = Run<CheckDuplicatesCompletedEventArgs>(h => viewModel.CheckDuplicatesCompleted += h, () =>
            {
                viewModel.StartCheckingDuplicates();
                // Cancelling right after start must end the check as cancelled rather than
                // succeeded, and must clear CheckingDuplicates.
                viewModel.RequestCancelChecking();
            });

            Assert.True(result.UserCancelled);
            Assert.False(result.Succeed);
            Assert.False(viewModel.CheckingDuplicates);
        }

        /// <summary>
        /// Starts the work with the test's thread standing for the window's, and runs there the
        /// completion the view model's worker posts back.
        /// </summary>
        private static T Run<T>(Action<EventHandler<T>> subscribe, Action start) where T : EventArgs
        {
            PostedWork windowThread = new PostedWork();
            // Installed before start, so work posted to the current context during the run lands
            // in this queue.
            SynchronizationContext.SetSynchronizationContext(windowThread);
            T result = null;
            subscribe((s, e) => result = e);
            start();
            // Runs exactly one posted callback, the completion that sets result; any later posts
            // are not run.
            windowThread.RunNext();
            Assert.NotNull(result);
            return result;
        }

        private class PostedWork : SynchronizationContext
        {
            /// <summary>
            /// A blocking collection, because posts come from the worker thread and are taken on
            /// the test thread.
            /// </summary>
            private readonly BlockingCollection<Tuple<SendOrPostCallback, object>> _posted = new BlockingCollection<Tuple<SendOrPostCallback, object>>();

            public override void Post(SendOrPostCallback callback, object state)
            {
                _posted.Add(Tuple.Create(callback, state));
            }

            public void RunNext()
            {
                Tuple<SendOrPostCallback, object> work;
                // Waits up to 10 s for a post; if none comes, the test fails with this message.
                Assert.True(_posted.TryTake(out work, TimeSpan.FromSeconds(10)), "nothing was posted");
                work.Item1(work.Item2);
            }
        }
    }
}
