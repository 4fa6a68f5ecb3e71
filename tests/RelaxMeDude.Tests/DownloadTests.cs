/*
 * Checks a stream wrapper that reports how many bytes have been read, and the downloader that
 * fetches a URL into a file. The test class implements both callback interfaces and passes itself
 * to the code under test, so every report lands in its own fields: `reports` takes the wrapper's
 * running counts, `received` the downloader's byte counts and `completed` the final event. A bag
 * is used for `received` so callbacks can add to it from any thread.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Host;
using RelaxMeDude2.Interfaces;
using RelaxMeDude2.Services;
using Xunit;

namespace RelaxMeDude.Tests
{
    public class DownloadTests : ICallBackService, IFileDownloader
    {
        readonly List<long> reports = new List<long>();
        readonly ConcurrentBag<long> received = new ConcurrentBag<long>();
        AsyncCompletedEventArgs completed;

        public void OnProgressChanged(long p) => reports.Add(p);
        public void File_DownloadProgress_Changed(DownloadProgressChangedEventArgs e) => received.Add(e.BytesReceived);
        public void File_Download_Completed(AsyncCompletedEventArgs e) => completed = e;

        [Fact]
        public void DownLoadProgressCountsBytesAndIgnoresEndOfStream()
        {
            var progress = new DownLoadProgress(new MemoryStream(new byte[] { 1, 2, 3, 4, 5 }), this);
            Assert.Equal(4, progress.Read(new byte[4], 0, 4));
            Assert.Equal(5, progress.ReadByte());
            Assert.Equal(-1, progress.ReadByte());
            Assert.Equal(0, progress.Read(new byte[4], 0, 4));
            // The count is cumulative and does not grow at end of stream: 4 after the block read,
            // 5 after the single byte, then 5 again for the -1 byte read and the 0-byte block
            // read.
            Assert.Equal(new long[] { 4, 5, 5, 5 }, reports);
        }

        [Fact]
        public void FileDownloaderReportsProgressAndCompletion()
        {
            var port = Phone.FreePort();
            var target = Path.Combine(Path.GetTempPath(), "story-" + port + ".mp3");
            var source = Path.Combine(System.AppContext.BaseDirectory, "content", "story1.mp3");
            // Serves the content folder on a free local port only for the duration of the
            // download.
            using (new ContentHost(Path.GetDirectoryName(source), port))
            {
                new FileDownloader(this).DownloadFileFromURLToPath("http://localhost:" + port + "/story1.mp3", target);
                // Waits for completion inside the using block so the host is still serving while
                // the transfer runs.
                Assert.True(SpinWait.SpinUntil(() => completed != null, 10000));
            }
            Assert.Null(completed.Error);
            // A progress report may land after the completion event, so this polls until one
            // carries the full source length.
            Assert.True(SpinWait.SpinUntil(() => received.Contains(new FileInfo(source).Length), 10000));
            Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(target));
        }
    }
}
