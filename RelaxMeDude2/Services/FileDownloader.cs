using RelaxMeDude2.Interfaces;
using System;
using System.Net;

namespace RelaxMeDude2.Services
{
    /// <summary>
    /// Runs one WebClient download and forwards its progress and completion events to the
    /// IFileDownloader.
    /// </summary>
    internal class FileDownloader
    {
        IFileDownloader downloader;
        public  WebClient webClient;
        internal FileDownloader(IFileDownloader d)
        {
            this.downloader = d;
        }

        /// <summary>
        /// Before the first download starts, webClient is null, so this call does nothing.
        /// </summary>
        internal void CancelDownload()
        {
            this.webClient?.CancelAsync();
        }
        /// <summary>
        /// Async void, so callers cannot await the result or observe failures beyond the caught
        /// WebException and cancellation.
        /// </summary>
        internal async void DownloadFileFromURLToPath(string url, string path)
        {
            try
            {
            Console.WriteLine(url);
                // Create a new instance of the WebClient class.
                using (webClient = new WebClient())
                {
                    webClient.DownloadProgressChanged += (s, e) =>
                    {
                        downloader.File_DownloadProgress_Changed(e);
                    };

                    // Completion is also raised when the download is cancelled or fails, and the
                    // event args report which.
                    webClient.DownloadFileCompleted += (s, e) =>
                    {
                        downloader.File_Download_Completed(e);

                    };

                    await webClient.DownloadFileTaskAsync(new Uri(url), path);
                    
                }
            }
            catch (WebException e)
            {
            }
            // A cancelled download that did not fail ends the task as cancelled; completion has
            // reported it already.
            catch (OperationCanceledException)
            {
            }
        }
    }
}
