/*
 * Carries download progress to event handlers as a status plus a DownloadInfo holding byte counts,
 * a percentage and error text. Each static factory pairs a status with the matching DownloadInfo
 * factory, so OnDownloading, OnError and OnCompleted keep status and payload consistent, while Of
 * lets a caller combine any pair. Both constructors are private, so instances come only from these
 * factories.
 */
using System;

namespace AiSpaceHome.Models
{
    public class DownloadFileEventArgs : EventArgs
    {
        /// <summary>
        /// None is the initial value of Status, but the private constructor always overwrites it,
        /// so None appears only when a caller passes it through Of or assigns Status later.
        /// </summary>
        public enum DownloadStatus
        {
            Completed,
            Downloading,
            Error,
            None
        }

        public DownloadStatus Status { get; set; } = DownloadStatus.None;

        /// <summary>
        /// This initializer is replaced by the constructor with whatever info the factory passes,
        /// which can be null through Of.
        /// </summary>
        public DownloadInfo Info { get; set; } = DownloadInfo.Empty();

        private DownloadFileEventArgs(DownloadStatus status, DownloadInfo info)
        {
            Status = status;
            Info = info;
        }

        public bool IsDownloading => Status == DownloadStatus.Downloading;

        public bool IsDownloadError => Status == DownloadStatus.Error;

        public bool IsDownloadCompleted => Status == DownloadStatus.Completed;

        public class DownloadInfo
        {
            public long TotalBytes { get; set; } = -1;

            public long ReadBytes { get; set; } = 1;

            public string ErrorMessage { get; set; } = "";

            private DownloadInfo()
            {
            }

            /// <summary>
            /// OnError sets this to -1 and OnCompleted sets it to 100, and both leave the byte
            /// counts at their defaults of -1 total and 1 read.
            /// </summary>
            public int ProgressPercentage { get; set; }

            public override string ToString()
            {
                // For example, OnDownloading(50, 2000, 1000) renders as "1000/2000 50%".
                return $"{ReadBytes}/{TotalBytes} {ProgressPercentage}%";
            }

            public static DownloadInfo OnError(string errorMessage)
            {
                return new DownloadInfo
                {
                    ErrorMessage = errorMessage,
                    ProgressPercentage = -1
                };
            }

            public static DownloadInfo OnDownloading(int percentage, long totalBytes, long readBytes)
            {
                return new DownloadInfo
                {
                    ProgressPercentage = percentage,
                    TotalBytes = totalBytes,
                    ReadBytes = readBytes
                };
            }

            public static DownloadInfo OnCompleted()
            {
                return new DownloadInfo
                {
                    ProgressPercentage = 100
                };
            }

            public static DownloadInfo Empty()
            {
                return new DownloadInfo();
            }
        }

        public static DownloadFileEventArgs Of(DownloadStatus status, DownloadInfo info)
        {
            return new DownloadFileEventArgs(status, info);
        }

        public static DownloadFileEventArgs OnDownloading(int percentage, long totalBytes, long readBytes)
        {
            return new DownloadFileEventArgs(DownloadStatus.Downloading,
                DownloadInfo.OnDownloading(percentage, totalBytes, readBytes));
        }

        public static DownloadFileEventArgs OnError(string errorMessage)
        {
            return new DownloadFileEventArgs(DownloadStatus.Error, DownloadInfo.OnError(errorMessage));
        }

        public static DownloadFileEventArgs OnCompleted()
        {
            return new DownloadFileEventArgs(DownloadStatus.Completed, DownloadInfo.OnCompleted());
        }
    }
}
