/*
 * Tests TransferDialogViewModel copying disk files into simulated libraries: a phone library and
 * its playlist, the computer's iTunes library, and a local folder. NewFileTransfer builds each
 * transfer from a file list. Run starts it and blocks until TransferCompleted fires. MakeFiles
 * writes the sources under the fixture's disk folder with a per-test prefix, so each test finds
 * its own copies in the targets. Other cases retry only a partly failed transfer's failures,
 * cancel from a progress notification, check the export folder, and count the trial limits under a
 * separate device root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DrateVan.PhonTunes.DataModel;
using DrateVan.PhonTunes.PInvoke;
using DrateVan.PhonTunes.ViewModel;
using Xunit;

namespace DrateVan.PhonTunes.Tests
{
    /// <summary>
    /// Transfers of music files from the disk and their results. Transfers from a library's
    /// selection read the songs the library loaded as MusicDataModel, which can't load outside
    /// WPF.
    /// </summary>
    [Collection("Device layer")]
    public class TransferTests
    {
        private readonly DeviceRootFixture _devices;

        public TransferTests(DeviceRootFixture devices)
        {
            _devices = devices;
        }

        [Fact]
        public void MusicFilesGoIntoAPhoneLibraryAndItsPlaylist()
        {
            _devices.AddPhone("Hal iPhone", ".playlists");
            // The playlists file is given one tab-separated line, id 4 named New. The refresh then
            // makes playlist 4 available as the destination.
            File.WriteAllText(Path.Combine(_devices.PhonesFolder, "Hal iPhone", ".playlists"), "4\tNew\n");
            _devices.Controller.RefreshLibrary("Hal iPhone", LibraryType.iOSiTunes);
            List<string> files = MakeFiles("eve", "one.mp3", "two.mp3");

            TransferDialogViewModel transfer = NewFileTransfer(Library("Hal iPhone", LibraryType.iOSiTunes), 4, files);
            TransferCompletedEventArgs result = Run(transfer);

            Assert.Equal(TransferResult.AllSucceed, result.Result);
            Assert.Equal(2, transfer.TransferredMusicCount);
            // The copy keeps the prefixed name MakeFiles gave it.
            Assert.True(File.Exists(Path.Combine(_devices.PhonesFolder, "Hal iPhone", "eve-two.mp3")));
            Assert.Equal(2, _devices.Controller.GetLibraryPlaylistMediaSongs("Hal iPhone", LibraryType.iOSiTunes, 4, 0).Count);
        }

        [Fact]
        public void MusicFilesGoIntoTheITunesLibraryOnceEach()
        {
            List<string> files = MakeFiles("itunes", "Fay - Song.mp3");
            LibraryDataModel iTunes = Library("Computer", LibraryType.LocaliTunes);

            // The second transfer of the same file still reports success, yet only one matching
            // file ends up in the iTunes folder; the trailing wildcard would also catch a renamed
            // duplicate.
            Assert.Equal(TransferResult.AllSucceed, Run(NewFileTransfer(iTunes, 0, files)).Result);
            TransferDialogViewModel again = NewFileTransfer(iTunes, 0, files);
            Assert.Equal(TransferResult.AllSucceed, Run(again).Result);

            Assert.Single(Directory.GetFiles(Path.Combine(_devices.Root, "Computer", "iTunes"), "itunes-Fay - Song*.mp3"));
        }

        [Fact]
        public void FailedSongIsReportedAndOnlyItIsRetried()
        {
            List<string> files = MakeFiles("retry", "here.mp3");
            // Two of the three paths name files that don't exist yet, in the same folder as the
            // real one, so the first run fails on exactly those two.
            string[] missing = new[] { "later.mp3", "last.mp3" }.Select(n => Path.Combine(Path.GetDirectoryName(files[0]), n)).ToArray();
            files.AddRange(missing);
            TransferDialogViewModel transfer = NewFileTransfer(Library("Computer", LibraryType.LocalFolder), 0, files);

            TransferCompletedEventArgs first = Run(transfer);

            Assert.Equal(TransferResult.PartlySucceed, first.Result);
            Assert.Equal(2u, transfer._transferSongsState.CountFailNum());
            // BuildUIData is called before GetAllCheck copies the failed songs into the list.
            // Sorting by path descending puts later.mp3 before last.mp3, since 't' follows 's' at
            // the third letter, which matches the order of missing.
            transfer._transferSongsState.BuildUIData();
            TransferResultSongs failed = new TransferResultSongs();
            transfer._transferSongsState.GetAllCheck(failed);
            Assert.Equal(missing, failed.Select(s => s.FilePath).OrderByDescending(f => f));
            Assert.Equal(missing.Select(Path.GetFileName), failed.OrderByDescending(s => s.FilePath).Select(s => s.Name));

            // The missing files are created, then ClearNotCheckItem keeps only the failed songs,
            // so the second run of the same view model transfers just those two.
            foreach (string file in missing)
            {
                File.WriteAllText(file, "now here");
            }
            transfer.ClearNotCheckItem(failed);
            TransferCompletedEventArgs retry = Run(transfer);

            Assert.Equal(TransferResult.AllSucceed, retry.Result);
            // TotalCount covers only the two retried songs, while TransferredMusicCount adds the
            // first run's one song, giving 3.
            Assert.Equal(2, retry.TotalCount);
            Assert.Equal(3, transfer.TransferredMusicCount);
        }

        [Fact]
        public void CancelledTransferCopiesNothingMore()
        {
            List<string> files = MakeFiles("cancel", "a.mp3", "b.mp3");
            TransferDialogViewModel transfer = NewFileTransfer(Library("Computer", LibraryType.LocalFolder), 0, files);
            // Cancels at the first TransferProgressHint change; the test expects nothing to be
            // counted or copied after that.
            transfer.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "TransferProgressHint")
                {
                    transfer.CancelTransferProgress();
                }
            };

            TransferCompletedEventArgs result = Run(transfer);

            Assert.Equal(TransferResult.Failed, result.Result);
            Assert.Equal(0, transfer.TransferredMusicCount);
            Assert.Empty(Directory.GetFiles(Path.Combine(_devices.Root, "Computer", "Music"), "cancel-*"));
        }

        [Fact]
        public void ExportNeedsAFolderThatExists()
        {
            TransferDialogViewModel transfer = new TransferDialogViewModel(null);

            // False for a folder that doesn't exist; for an existing folder the target becomes a
            // Simulated library.
            Assert.False(transfer.PrepareTransferToComputer(Path.Combine(_devices.Root, "no such folder")));
            Assert.True(transfer.PrepareTransferToComputer(_devices.Root));
            Assert.Equal(LibraryType.Simulated, transfer.TargetLibrary.LibraryType);
        }

        [Fact]
        public void TrialCopyRunsOutOfTransfers()
        {
            // PHONTUNES_DEVICE_ROOT is pointed at a fresh root holding only a Computer folder for
            // the trial counts; finally restores the fixture's root.
            string trialRoot = Path.Combine(_devices.Root, "trial");
            Directory.CreateDirectory(Path.Combine(trialRoot, "Computer"));
            Environment.SetEnvironmentVariable("PHONTUNES_DEVICE_ROOT", trialRoot);
            try
            {
                VersionFunctionController trial = VersionFunctionController.GetController();
                LibraryDataModel target = Library("Computer", LibraryType.LocalFolder);
                // batchLeft is the trial's batch allowance. A transfer of that many files is
                // refused with IsBatchLimitReached and never starts, while one file fewer runs;
                // with 10 left, 10 files are refused and 9 are copied.
                int batchLeft = (int)trial.AvailableMaxBatchTransferCount;

                TransferDialogViewModel tooMany = NewFileTransfer(target, 0, Names(batchLeft));
                tooMany.StartTransfering();
                Assert.True(tooMany.IsBatchLimitReached);
                Assert.False(tooMany.IsTransferring);
                string[] batch = Enumerable.Range(0, batchLeft - 1).Select(i => i + ".mp3").ToArray();
                Assert.Equal(TransferResult.AllSucceed, Run(NewFileTransfer(target, 0, MakeFiles("batch", batch))).Result);

                // More files than MaxFileCountPerTime already sets IsDailyLimitReached at
                // preparation. Then MaxTimePerDay single-file transfers succeed, and the next one
                // is refused.
                Assert.True(NewFileTransfer(target, 0, Names((int)trial.MaxFileCountPerTime + 1)).IsDailyLimitReached);
                List<string> one = MakeFiles("day", "one.mp3");
                for (int i = 0; i < trial.MaxTimePerDay; i++)
                {
                    Assert.Equal(TransferResult.AllSucceed, Run(NewFileTransfer(target, 0, one)).Result);
                }
                Assert.True(NewFileTransfer(target, 0, one).IsDailyLimitReached);
            }
            finally
            {
                Environment.SetEnvironmentVariable("PHONTUNES_DEVICE_ROOT", _devices.Root);
            }
        }

        /// <summary>
        /// Builds paths only and writes no files, which is enough for transfers that are refused
        /// before any copy.
        /// </summary>
        private static List<string> Names(int count)
        {
            return Enumerable.Range(0, count).Select(i => Path.Combine(Path.GetTempPath(), i + ".mp3")).ToList();
        }

        private LibraryDataModel Library(string deviceId, LibraryType libType)
        {
            return _devices.Controller.GetLibraries(deviceId).Single(l => l.LibraryType == libType);
        }

        /// <summary>
        /// Writes each file as disk/prefix/prefix-name with the name as its content; prefix eve and
        /// two.mp3 give disk/eve/eve-two.mp3.
        /// </summary>
        private List<string> MakeFiles(string prefix, params string[] names)
        {
            string folder = Path.Combine(_devices.Root, "disk", prefix);
            return names.Select(n =>
            {
                string file = Path.Combine(folder, prefix + "-" + n);
                DeviceRootFixture.WriteFile(file, n);
                return file;
            }).ToList();
        }

        private static TransferDialogViewModel NewFileTransfer(LibraryDataModel target, ulong playlistId, List<string> files)
        {
            TransferDialogViewModel transfer = new TransferDialogViewModel(null);
            // The source folder is taken from the first file, so the list must not be empty and
            // all its files share one folder.
            transfer.LocalFolderSourcePath = Path.GetDirectoryName(files[0]);
            transfer.TargetDevice = target;
            transfer.DestinationPlaylistId = playlistId;
            transfer.PrepareLocalFolderSourceTransfer(files);
            return transfer;
        }

        internal static TransferCompletedEventArgs Run(TransferDialogViewModel transfer)
        {
            TransferCompletedEventArgs completed = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                // The handler is attached before StartTransfering so an early completion isn't
                // missed. Wait fails the test after 20 seconds. The handler is removed so a later
                // run of the same view model, as in the retry test, doesn't touch a disposed
                // event.
                EventHandler<TransferCompletedEventArgs> handler = (s, e) => { completed = e; done.Set(); };
                transfer.TransferCompleted += handler;
                transfer.StartTransfering();
                Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "the transfer did not end");
                transfer.TransferCompleted -= handler;
            }
            return completed;
        }
    }
}
