using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using AiSpaceHome.APIs;
using AiSpaceHome.Models;
using AiSpaceHome.Utilities;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AiSpaceHome.Tests
{
    /// <summary>
    /// Install's download, registered and queued as ProductManager.DownloadProduct does it.
    /// </summary>
    public class DownloadTests
    {
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Answers one request with the status and body.
        /// </summary>
        private static Task ServeOnce(HttpListener server, string prefix, int status, byte[] body)
        {
            server.Prefixes.Add(prefix);
            server.Start();
            return Task.Run(async () =>
            {
                var context = await server.GetContextAsync();
                context.Response.StatusCode = status;
                context.Response.ContentLength64 = body.Length;
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            });
        }

        /// <summary>
        /// Collects this task's events until it completes or fails.
        /// </summary>
        private static async Task<List<DownloadFileEventArgs>> Download(string url, string path)
        {
            var taskName = Guid.NewGuid().ToString();
            var events = new List<DownloadFileEventArgs>();
            var finished = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            HttpFastFileDownloader.Instance.RegisterFileDownloadProgressChanged(taskName, (name, sender, e) =>
            {
                if (name != taskName) return;
                lock (events) events.Add(e);
                if (!e.IsDownloading) finished.TrySetResult(true);
            });
            HttpFastFileDownloader.Instance.AddTask(taskName, url, path);
            await finished.Task.WaitAsync(TimeSpan.FromSeconds(60));
            return events;
        }

        [Fact]
        public async Task DownloadReportsProgressThenCompletesWithTheServedBytes()
        {
            var body = new byte[256 * 1024];
            new Random(7).NextBytes(body);
            var prefix = $"http://127.0.0.1:{FreePort()}/";
            using var server = new HttpListener();
            var serving = ServeOnce(server, prefix, 200, body);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".msi");

            var events = await Download(prefix + "setup.msi", path);
            await serving;

            Assert.True(events.Count >= 2);
            Assert.All(events.Take(events.Count - 1), e => Assert.True(e.IsDownloading));
            Assert.Equal(100, events[^2].Info.ProgressPercentage);
            Assert.True(events[^1].IsDownloadCompleted);
            Assert.Equal(body, File.ReadAllBytes(path));
            File.Delete(path);
        }

        [Fact]
        public async Task DownloadFromAPortNobodyListensOnReportsError()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".msi");

            var events = await Download($"http://127.0.0.1:{FreePort()}/setup.msi", path);

            var error = Assert.Single(events);
            Assert.True(error.IsDownloadError);
            Assert.False(string.IsNullOrEmpty(error.Info.ErrorMessage));
        }

        [Fact]
        public async Task AnErrorStatusReportsErrorAndWritesNoFile()
        {
            var prefix = $"http://127.0.0.1:{FreePort()}/";
            using var server = new HttpListener();
            var serving = ServeOnce(server, prefix, 404, new byte[64]);
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".msi");

            var events = await Download(prefix + "setup.msi", path);
            await serving;

            Assert.True(Assert.Single(events).IsDownloadError);
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task ATaskAddedWhileTheWorkerIsBusyStillRuns()
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".msi");
            var firstName = Guid.NewGuid().ToString();
            var second = new TaskCompletionSource<Task<List<DownloadFileEventArgs>>>();
            // A relative URL fails inside the worker's run, so the second task is added while the
            // worker is still busy with the first.
            HttpFastFileDownloader.Instance.RegisterFileDownloadProgressChanged(firstName, (name, sender, e) =>
            {
                if (name == firstName) second.TrySetResult(Download($"http://127.0.0.1:{FreePort()}/setup.msi", path));
            });
            HttpFastFileDownloader.Instance.AddTask(firstName, "setup.msi", path);

            var events = await await second.Task.WaitAsync(TimeSpan.FromSeconds(60));

            Assert.True(Assert.Single(events).IsDownloadError);
        }

        [Fact]
        public void Bytes2MbKeepsTheFractionOfAMegabyte()
        {
            Assert.Equal(1.5, ASHUtility.Bytes2Mb(3 * 512 * 1024));
        }
    }
}
