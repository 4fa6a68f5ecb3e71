/*
 * Receives WebClient download events: FileDownloader forwards each progress change and the final
 * completion to these two methods.
 */
using System.ComponentModel;
using System.Net;

namespace RelaxMeDude2.Interfaces
{
    internal interface IFileDownloader
    {
        void File_DownloadProgress_Changed(DownloadProgressChangedEventArgs e);
        void File_Download_Completed(AsyncCompletedEventArgs e);
    }
}
