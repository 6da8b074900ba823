/*
 * Tests the download view models, the download queue, the link finder and the download history
 * cache against the site the MusicSite fixture serves. PausedTask builds a suspended task whose
 * partial ".ptdownload" file already holds the first bytes of MusicSite.Song. Resume hands tasks
 * to a new MusicDownloadQueue and starts its worker, and WaitUntil polls a state with a ten second
 * limit.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using DrateVan.PhonTunes.ViewModel;
using Xunit;

namespace DrateVan.PhonTunes.Tests
{
    /// <summary>
    /// Music downloads from the site the tests serve. A new download is named under
    /// App.DownloadFilePath, and an ended one is recorded by DownloadInfoCache.AddToCache through
    /// the WPF dispatcher; neither runs outside WPF, so the downloads here resume paused ones,
    /// whose files are named already, and are paused again before they end.
    /// </summary>
    public class DownloadTests : IClassFixture<MusicSite>
    {
        private readonly MusicSite _site;

        public DownloadTests(MusicSite site)
        {
            _site = site;
        }

        [Fact]
        public void PausedDownloadGoesOnFromWhereItStopped()
        {
            MusicDownloadViewModel task = PausedTask("resume.mp3", 1000);
            // PausedTask writes the partial file under this same name, so its length shows how
            // many bytes have been written so far.
            string tempFile = task.DownloadFilePath + ".ptdownload";
            Resume(task);
            WaitUntil(() => task.DownloadedProgress == 50);

            task.OnUserPausingDownloading();
            Assert.Equal(DownloadStatus.Suspended, task.DownloadStatus);
            // Pausing at 50 should leave exactly half the song on disk.
            WaitUntil(() => new FileInfo(tempFile).Length == MusicSite.Song.Length / 2);
            task.OnUserResumingDownloading();
            WaitUntil(() => task.DownloadedProgress == 75);
            task.OnUserPausingDownloading();
            WaitUntil(() => new FileInfo(tempFile).Length == MusicSite.Song.Length * 3 / 4);

            // Each resume asks the site for the rest, starting at the partial file's length: 1000
            // bytes from PausedTask, then half the song after the first pause.
            Assert.Equal(new[] { "bytes=1000-", "bytes=" + MusicSite.Song.Length / 2 + "-" }, _site.Ranges("resume.mp3"));
            // The resumed bytes are appended in order, so the file equals the song's first three
            // quarters with no gap or repeat.
            Assert.Equal(MusicSite.Song.Take(MusicSite.Song.Length * 3 / 4), File.ReadAllBytes(tempFile));
        }

        [Fact]
        public void NoMoreThanTenDownloadsRunAtOnce()
        {
            // Twelve tasks against a limit of ten leave two waiting in Resuming.
            MusicDownloadViewModel[] tasks = Enumerable.Range(1, 12).Select(i => PausedTask("limit" + i + ".mp3", 10)).ToArray();
            Resume(tasks);
            WaitUntil(() => tasks.Count(t => t.IsDownloading) == 10);
            // The pause lets a wrongly started eleventh task show up before the count is checked.
            Thread.Sleep(1000);
            Assert.Equal(2, tasks.Count(t => t.DownloadStatus == DownloadStatus.Resuming));

            tasks.First(t => t.IsDownloading).OnUserPausingDownloading();
            // Pausing one running task lets exactly one waiting task start, so ten run again.
            WaitUntil(() => tasks.Count(t => t.DownloadStatus == DownloadStatus.Resuming) == 1);
            Thread.Sleep(1000);
            Assert.Equal(10, tasks.Count(t => t.IsDownloading));

            // The worker drops the task still queued, and the running ones stop waiting on the site.
            foreach (MusicDownloadViewModel task in tasks)
            {
                task.IsRemovedFromQueue = true;
            }
            // ToList fixes the set before pausing, since each pause changes IsDownloading while
            // the Where is read.
            foreach (MusicDownloadViewModel task in tasks.Where(t => t.IsDownloading).ToList())
            {
                task.OnUserPausingDownloading();
            }
        }

        [Fact]
        public void TasksPauseAfterTheQueueIsCancelled()
        {
            new MusicDownloadQueue().CancellAll();
            MusicDownloadViewModel task = PausedTask("cancel.mp3", 10);
            MusicDownloadQueue queue = Resume(task);
            WaitUntil(() => task.IsDownloading);
            queue.CancellAll();
            // The queue reports no work once cancelled, yet a task it held can still be paused and
            // ends in Suspended.
            WaitUntil(() => !queue.IsDownloading);

            task.OnUserPausingDownloading();
            Assert.Equal(DownloadStatus.Suspended, task.DownloadStatus);
        }

        [Fact]
        public void EqualTasksHashAlike()
        {
            DownloadedTaskViewModel[] tasks =
            {
                new DownloadedTaskViewModel { Url = _site.Address + "a.mp3", DownloadFilePath = "a.mp3" },
                new DownloadedTaskViewModel { Url = _site.Address + "A.mp3", DownloadFilePath = "a (1).mp3" },
                new DownloadedTaskViewModel { Url = _site.Address + "b.mp3" }
            };

            // The comparer takes URLs that differ only in case as equal even when their file paths
            // differ, and hashes them alike so Distinct merges them; default equality keeps all
            // three.
            Assert.Equal(2, tasks.Distinct(new MusicDownloadEqualityComparer()).Count());
            Assert.Equal(3, tasks.Distinct().Count());
        }

        [Fact]
        public void FoundMusicGetsItsLengthFromTheSite()
        {
            MusicDownloadViewModel found = new MusicDownloadViewModel { Url = _site.Address + "found.mp3", Name = "found.mp3" };
            MusicDownloadViewModel missing = new MusicDownloadViewModel { Url = _site.Address + "missing.mp3", Name = "missing.mp3" };
            // GetFileLength works in the background and raises GetFileLenghtFinished, so both
            // tasks must signal before the sizes are read.
            using (CountdownEvent finished = new CountdownEvent(2))
            {
                found.GetFileLenghtFinished += (s, e) => finished.Signal();
                missing.GetFileLenghtFinished += (s, e) => finished.Signal();
                found.GetFileLength();
                missing.GetFileLength();
                Assert.True(finished.Wait(TimeSpan.FromSeconds(10)));
            }

            Assert.Equal(MusicSite.Song.Length, found.FileSize);
            // A file the site lacks gets -1 as its size.
            Assert.Equal(-1, missing.FileSize);
            Assert.False(found.IsGettingLength || missing.IsGettingLength);
        }

        [Fact]
        public void PageLinksAreFound()
        {
            string page = "<a href=\"/music/one.mp3\">One</a> <a HREF = two.mp3 >Two</a> <a href=\"" + _site.Address + "list.html\">";

            // Links are found in the order they appear, with quoted or unquoted values, with HREF
            // in any case and with spaces around the equals sign; relative links come back as
            // written.
            Assert.Equal(new[] { "/music/one.mp3", "two.mp3", _site.Address + "list.html" }, WebBrowserMonitor.GetUrls(page));
        }

        /// <summary>
        /// DownloadInfoCache reads its file once per run, at its first use, so this is the one test
        /// that uses it: the history a run saved comes back in the next, and is saved unchanged.
        /// </summary>
        [Fact]
        public void DownloadHistoryComesBackFromTheCacheFile()
        {
            string dataFolder = Path.Combine(_site.Folder, "data");
            // The cache file is looked for under the folder this variable names, in the app's
            // folder there.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataFolder);
            string kept = Path.Combine(_site.Folder, "kept.mp3");
            File.WriteAllBytes(kept, MusicSite.Song);
            // One record for each DownloadResult, plus the folder new downloads go to.
            XElement saved = new XElement("DownloadCaches",
                new DownloadInfo(_site.Address + "waiting.mp3", _site.Address, "waiting.mp3", Path.Combine(_site.Folder, "waiting.mp3"), 1234, DownloadResult.Undownloaded).SaveToXElement(),
                new DownloadInfo(_site.Address + "kept.mp3", _site.Address, "kept.mp3", kept, MusicSite.Song.Length, DownloadResult.Downloaded).SaveToXElement(),
                new DownloadInfo(_site.Address + "failed.mp3", _site.Address, "failed.mp3", Path.Combine(_site.Folder, "failed.mp3"), -1, DownloadResult.DownloadFailed).SaveToXElement(),
                new XElement("DownloadFilePath", _site.Folder));
            Directory.CreateDirectory(Path.Combine(dataFolder, "ZenlaTix", "PhonTunes"));
            saved.Save(Path.Combine(dataFolder, "ZenlaTix", "PhonTunes", "ptdownload.xml"));

            DownloadInfoCache cache = DownloadInfoCache.GetCache();
            // Of the three records, only the Undownloaded one returns as a task to download, with
            // its URL, name, site and size.
            MusicDownloadViewModel waiting = Assert.Single(cache.GetUndownloadedTasks());
            Assert.Equal(new object[] { _site.Address + "waiting.mp3", "waiting.mp3", _site.Address, 1234 },
                new object[] { waiting.Url, waiting.Name, waiting.OriginalSite, waiting.FileSize });
            // The Downloaded record, whose file exists, is the single downloaded task.
            Assert.Equal(kept, Assert.Single(cache.DownloadedTasks).DownloadFilePath);

            cache.Save();
            // The whole root is compared as text, so Save must write the same elements, in the
            // same order, with the same values.
            Assert.Equal(saved.ToString(), XDocument.Load(cache.CacheFileFullName).Root.ToString());
        }

        /// <summary>
        /// A task paused after its first bytes, as the download list keeps it.
        /// </summary>
        private MusicDownloadViewModel PausedTask(string name, int received)
        {
            // The status is set directly, as the list holds a paused task, without starting
            // anything.
            MusicDownloadViewModel task = new MusicDownloadViewModel
            {
                Url = _site.Address + name,
                Name = name,
                DownloadFilePath = Path.Combine(_site.Folder, name),
                DownloadStatus = DownloadStatus.Suspended
            };
            // The partial file holds the first received bytes of the song, as a download paused at
            // that point would have left it.
            File.WriteAllBytes(task.DownloadFilePath + ".ptdownload", MusicSite.Song.Take(received).ToArray());
            return task;
        }

        /// <summary>
        /// What the Start button does with paused tasks.
        /// </summary>
        private static MusicDownloadQueue Resume(params MusicDownloadViewModel[] tasks)
        {
            MusicDownloadQueue queue = new MusicDownloadQueue();
            foreach (MusicDownloadViewModel task in tasks)
            {
                // This sets the status to Resuming, the state a task keeps while it waits for a
                // free slot.
                task.OnUserResumingDownloading();
                queue.UrlsViewModel.Add(task);
                queue.EnqueueDownloadMusic(task);
            }
            // The queue's worker runs for good, and xunit waits for the work a test starts on its
            // synchronization context, so the worker is started from a thread of its own.
            Thread starter = new Thread(queue.StartDownloadingFiles);
            starter.Start();
            // Join returns once StartDownloadingFiles has returned; the downloads go on after it,
            // so callers wait on task state instead.
            starter.Join();
            return queue;
        }

        private static void WaitUntil(Func<bool> condition)
        {
            // SpinUntil gives false after ten seconds, so a stalled download fails the test rather
            // than hanging it.
            Assert.True(SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10)));
        }
    }
}
