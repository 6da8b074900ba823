using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DrateVan.PhonTunes.Tests
{
    /// <summary>
    /// A music site on 127.0.0.1 whose every .mp3 is Song, with a folder for the downloads. A
    /// download gets the bytes up to the middle of the song, or from there up to three quarters,
    /// and then waits: a transfer that ended would be recorded through the WPF dispatcher.
    /// </summary>
    public class MusicSite
    {
        public static readonly byte[] Song = Enumerable.Range(0, 64 * 1024).Select(i => (byte)(i * 7)).ToArray();

        private readonly HttpListener _listener = new HttpListener();
        private readonly List<string> _ranges = new List<string>();

        public MusicSite()
        {
            TcpListener freePort = new TcpListener(IPAddress.Loopback, 0);
            freePort.Start();
            Address = "http://127.0.0.1:" + ((IPEndPoint)freePort.LocalEndpoint).Port + "/";
            freePort.Stop();
            _listener.Prefixes.Add(Address);
            _listener.Start();
            new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext context = _listener.GetContext();
                    new Thread(() => Answer(context)) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            Folder = Path.Combine(Path.GetTempPath(), "PhonTunesDownloads-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
        }

        public string Address { get; private set; }

        public string Folder { get; private set; }

        /// <summary>
        /// The Range headers of the downloads of one file, in order.
        /// </summary>
        public string[] Ranges(string file)
        {
            lock (_ranges)
            {
                return _ranges.Where(r => r.StartsWith(file + " ")).Select(r => r.Substring(file.Length + 1)).ToArray();
            }
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerResponse response = context.Response;
            string file = context.Request.Url.AbsolutePath.TrimStart('/');
            string range = context.Request.Headers["Range"];
            if (file.StartsWith("missing"))
            {
                response.StatusCode = 404;
                response.Close();
                return;
            }
            int from = range == null ? 0 : int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
            if (from > 0)
            {
                response.StatusCode = 206;
                response.AddHeader("Content-Range", string.Format("bytes {0}-{1}/{2}", from, Song.Length - 1, Song.Length));
            }
            response.ContentLength64 = Song.Length - from;
            if (context.Request.HttpMethod == "HEAD")
            {
                response.Close();
                return;
            }
            lock (_ranges)
            {
                _ranges.Add(file + " " + range);
            }
            int to = from < Song.Length / 2 ? Song.Length / 2 : Song.Length * 3 / 4;
            try
            {
                response.OutputStream.Write(Song, from, to - from);
                response.OutputStream.Flush();
            }
            catch (Exception)
            {
                // The download was paused meanwhile.
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
