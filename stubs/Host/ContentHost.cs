// Stand-in for the content server that the app downloads scenes, sounds and stories from: serves
// the files of one folder over HTTP on this machine, with Content-Length, optionally at a limited
// rate as a phone's network would.
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Host
{
    public class ContentHost : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string folder;
        readonly int bytesPerSecond;

        public ContentHost(string folder, int port, int bytesPerSecond = 0)
        {
            this.folder = folder;
            this.bytesPerSecond = bytesPerSecond;
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        async Task Answer(HttpListenerContext context)
        {
            var path = Path.Combine(folder, Path.GetFileName(context.Request.Url.AbsolutePath));
            try
            {
                if (!File.Exists(path))
                {
                    context.Response.StatusCode = 404;
                    return;
                }
                var data = File.ReadAllBytes(path);
                context.Response.ContentLength64 = data.Length;
                var chunk = bytesPerSecond > 0 ? Math.Max(1, bytesPerSecond / 10) : data.Length;
                for (var sent = 0; sent < data.Length; sent += chunk)
                {
                    await context.Response.OutputStream.WriteAsync(data, sent, Math.Min(chunk, data.Length - sent));
                    if (bytesPerSecond > 0)
                    {
                        await Task.Delay(100);
                    }
                }
            }
            catch (Exception)
            {
                // The client went away, as a cancelled download does.
            }
            finally
            {
                context.Response.Abort();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
