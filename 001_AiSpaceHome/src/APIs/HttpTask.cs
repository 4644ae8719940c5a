/*
 * HTTP helpers that fetch the product list as a string, fetch image bytes, save a product file
 * into the user's Downloads folder, and stream a download to disk while reporting progress through
 * a DownloadFileEventHandler. GetProductsAsync and GetImageAsync catch every exception and return
 * empty results. GetProductAsync lets network and parsing errors reach its caller.
 * FastDownloadFile reports failures through its handler and does not throw. The class holds no
 * instance state.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using AiSpaceHome.Models;
using AiSpaceHome.Utilities;
using static System.Environment;

namespace AiSpaceHome.APIs
{
    public class HttpTask : IDisposable
    {
        static readonly string TAG = "[HttpTask]";
        /// <summary>
        /// Returns a new client on every call, each with a 15-second timeout; the caller disposes it.
        /// </summary>
        static readonly Func<HttpClient> HttpClientBuilder = () => new HttpClient
        {
            Timeout = TimeSpan.FromSeconds(15)
        };

        /// <summary>
        /// Returns the body from EnvUrls.ProductListUrl, or an empty string on any failure.
        /// GetStringAsync throws on a non-success status, so that case also returns an empty
        /// string.
        /// </summary>
        public static async Task<string> GetProductsAsync()
        {
            try
            {
                using (var client = HttpClientBuilder())
                    return await client.GetStringAsync(EnvUrls.ProductListUrl);
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns an empty array on any failure, including a timeout or a non-success status.
        /// </summary>
        public static async Task<byte[]> GetImageAsync(string url)
        {
            try
            {
                using (var client = HttpClientBuilder())
                    return await client.GetByteArrayAsync(url);
            }
            catch (Exception)
            {
                return new byte[0];
            }
        }


        /// <summary>
        /// Uses a plain HttpClient with the default timeout instead of the 15-second builder. The
        /// bytes are downloaded before the existence check, so when a file with that name is
        /// already there, its path is returned unchanged and the new bytes are discarded.
        /// </summary>
        public static async Task<string> GetProductAsync(string url)
        {
            if (string.IsNullOrWhiteSpace(url)) return string.Empty;

            var fileName = Path.GetFileName(new Uri(url).LocalPath);
            var downloadsDir = Path.Combine(GetFolderPath(SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(downloadsDir);
            var downloadPath = Path.Combine(downloadsDir, fileName);
            using (var client = new HttpClient())
            {
                var bytes = await client.GetByteArrayAsync(url);
                try
                {
                    if (File.Exists(downloadPath))
                    {
                        return downloadPath;
                    }
                    File.WriteAllBytes(downloadPath, bytes);
                }
                catch (IOException ex)
                {
                    Console.WriteLine("Can't delet file: " + ex.Message);
                    // Rethrown after logging so the caller sees the write failure.
                    throw;
                }
                return downloadPath;
            }
        }

        /// <summary>
        /// Milliseconds between progress samples.
        /// </summary>
        private const long READ_DOWNLOAD_PROGRESS_INTERVAL = 300;
        private const int DOWNLOAD_FILE_BUFFER_SIZE = 8192;
        private const int MIN_PERCENTAGE = 0;
        private const int MAX_PERCENTAGE = 100;
        /// <summary>
        /// Seconds; overrides the builder's 15-second timeout for large downloads.
        /// </summary>
        private const int DOWNLOAD_FILE_TIME_OUT = 600;


        public static async Task FastDownloadFile(string httpTaskName, string url, string output, DownloadFileEventHandler handler)
        {
            using var httpClient = HttpClientBuilder();
            httpClient.Timeout = TimeSpan.FromSeconds(DOWNLOAD_FILE_TIME_OUT);

            try
            {
                // ResponseHeadersRead returns once the headers arrive, so the body is streamed to
                // disk instead of being buffered in memory first.
                using var response = await httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
                // An error status such as 404 goes to the catch below, so no error page is saved.
                response.EnsureSuccessStatusCode();
                var contentHeaders = response.Content.Headers;
                // -1 when the server sends no Content-Length; progress reporting is then skipped.
                var totalFileSize = contentHeaders.ContentLength ?? -1;
                Console.WriteLine($"{TAG} FastDownloadFile(), totalFileSize: {totalFileSize},  handler is null:{handler == null}");

                // A 50,000,000-byte file gives a 5,000,000-byte buffer; an unknown size gives
                // 8192.
                var bufferSize = totalFileSize > 0 ? (int)(totalFileSize / 10) : DOWNLOAD_FILE_BUFFER_SIZE;
                var buffer = new byte[bufferSize];

                using (var stream = await response.Content.ReadAsStreamAsync())
                using (var fileStream = new FileStream(output, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, true))
                {
                    if (totalFileSize > 0)
                    {
                        // 啟動進度回報任務
                        var progressTask = Task.Run(async () =>
                        {
                            Logger.LogInfo(TAG, $"FastDownloadFile(), Start to Write Streaming.");
                            var lastPercentage = MIN_PERCENTAGE;
                            while (true)
                            {
                                await Task.Delay(TimeSpan.FromMilliseconds(READ_DOWNLOAD_PROGRESS_INTERVAL));
                                if (lastPercentage >= MAX_PERCENTAGE) break;
                                var readBytes = fileStream.Position;
                                var percentage = (int)((double)readBytes / totalFileSize * MAX_PERCENTAGE);
                                Console.WriteLine($"{TAG} POSITION: {readBytes}");
                                // A reading lower than the last report is skipped, so reported
                                // percentages never go down.
                                if (lastPercentage > percentage && lastPercentage < MAX_PERCENTAGE) continue;
                                lastPercentage = percentage;
                                Logger.LogInfo(TAG, $"FastDownloadFile(), totalBytes: {totalFileSize}, readBytes:{readBytes}, Progress: {percentage}%");
                                handler?.Invoke(httpTaskName, httpClient, DownloadFileEventArgs.OnDownloading(percentage, totalFileSize, readBytes));
                            }
                        });

                        await stream.CopyToAsync(fileStream);
                        // Awaited after the copy, so OnCompleted is raised only after the progress
                        // loop has finished.
                        await progressTask;
                    }
                    else
                    {
                        await stream.CopyToAsync(fileStream);
                    }
                    // Flushed before the completion event, so handlers see the full file on disk.
                    await fileStream.FlushAsync();
                }
                Logger.LogInfo(TAG, "FastDownloadFile(), OnCompleted.");
                handler?.Invoke(httpTaskName, httpClient, DownloadFileEventArgs.OnCompleted());
            }
            catch (Exception ex)
            {
                Logger.LogError(TAG, $"FastDownloadFile(), Failed, Error: {ex}");
                // Only the exception message is passed to handlers; the full exception goes to the
                // log.
                handler?.Invoke(httpTaskName, httpClient, DownloadFileEventArgs.OnError(ex.Message));
            }
        }

        /// <summary>
        /// Tries up to three times to open the file exclusively, waiting 100 ms between tries and
        /// stopping at the first success. After the third failure it logs and returns without
        /// throwing. A missing file returns at once.
        /// </summary>
        private static async Task ForceReleaseFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                for (var i = 0; i < 3; i++)
                {
                    try
                    {
                        using (File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                        {
                            break;
                        }
                    }
                    catch (IOException)
                    {
                        if (i == 2)
                        {
                            Logger.LogInfo(TAG, $"FastDownloadFile(), Unable to release file lock on {filePath} after {3} attempts");
                        }
                        else
                        {
                            await Task.Delay(100);
                        }
                    }
                }
            }
        }

        public void Dispose()
        {
        }
    }
}
