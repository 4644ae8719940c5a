/*
 * Singleton that queues download tasks and starts them from a BackgroundWorker. Each worker run
 * dequeues one task and calls StartDownload, an async void method, so the run ends at the
 * download's first await. The completion handler then starts another run while tasks remain, so
 * downloads start in queue order but may be in flight together. Handlers registered under a task
 * name wait in a list until that task is dequeued, then join the shared FileDownloadEventHandler
 * event. The queue's lock guards both the queue and that list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Threading.Tasks;
using AiSpaceHome.Models;
using AiSpaceHome.Utilities;

namespace AiSpaceHome.APIs
{
    public sealed class HttpFastFileDownloader
    {
        private const string TAG = "[HttpFastFileDownloader]";

        /// <summary>
        /// Lazy&lt;T&gt; uses its thread-safe mode by default, so only one instance is created even
        /// if Instance is first read on several threads at once.
        /// </summary>
        private static readonly Lazy<HttpFastFileDownloader> LazyInstance = new Lazy<HttpFastFileDownloader>(() =>
        {
            return new HttpFastFileDownloader();
        });

        /// <summary>
        /// Keeps AddTask from attaching DoWork twice; ForceStop detaches it, and the next AddTask
        /// attaches it again.
        /// </summary>
        private bool IsDoWorkEventHandlerAdded = false;
        /// <summary>
        /// Each entry pairs a task name with a handler. It stays here until a task with that exact
        /// name (ordinal, case-sensitive match) is dequeued, and then it moves into
        /// FileDownloadEventHandler.
        /// </summary>
        private readonly List<Tuple<string, DownloadFileEventHandler>> DownloadTaskHandlerTupleList = new List<Tuple<string, DownloadFileEventHandler>>();
        private readonly Queue<DownloadTask> DownloadTaskQueue = new Queue<DownloadTask>();
        private readonly BackgroundWorker DownloadFileWorker = new BackgroundWorker
        {
            WorkerReportsProgress = true,
            WorkerSupportsCancellation = true
        };

        private HttpFastFileDownloader()
        {
            // A task queued while the worker was busy starts once that run has ended.
            DownloadFileWorker.RunWorkerCompleted += (sender, e) =>
            {
                lock (DownloadTaskQueue)
                {
                    if (DownloadTaskQueue.Count > 0 && !DownloadFileWorker.IsBusy) DownloadFileWorker.RunWorkerAsync();
                }
            };
        }

        public static HttpFastFileDownloader Instance => LazyInstance.Value;

        /// <summary>
        /// Handlers accumulate here and are not removed when their own task finishes, so one
        /// handler can receive events from later downloads too; the task name passed with each
        /// event tells the downloads apart.
        /// </summary>
        public event DownloadFileEventHandler FileDownloadEventHandler;

        public static DownloadTask CreateDownloadTask(string name, string url, string path)
        {
            return new DownloadTask
            {
                Name = name,
                Url = url,
                Path = path
            };
        }

        public class DownloadTask
        {
            public string Name { get; set; }
            public string Url { get; set; }
            public string Path { get; set; }
            /// <summary>
            /// Used in log lines; each field starts on a new line.
            /// </summary>
            public override string ToString()
            {
                return "\nTaskName:" + Name +
                       "\nUrl:" + Url +
                       "\nPath:" + Path;
            }
        }

        /// <summary>
        /// Runs synchronously only until the first await inside FastDownloadFile, and then returns
        /// to DoWork. Errors are caught here because the caller of an async void method cannot
        /// observe its exceptions.
        /// </summary>
        private async void StartDownload(DownloadTask task)
        {
            try
            {
                Logger.LogInfo("Start Downloading...", $"{task}");
                // The event's current delegate is passed by value, so handlers added or removed
                // after this point do not change which handlers this download calls.
                await HttpTask.FastDownloadFile(task.Name, task.Url, task.Path, FileDownloadEventHandler);
            }
            catch (Exception e)
            {
                Logger.LogError("StartDownload", e.Message);
            }
        }

        /// <summary>
        /// Moves every handler registered under this task's name into the event and drops those
        /// entries, so each registration is attached once. With no match, the event is unchanged.
        /// The caller holds the queue lock.
        /// </summary>
        private void CheckHandlerList(DownloadTask task)
        {
            DownloadTaskHandlerTupleList.RemoveAll(tuple =>
            {
                if (tuple.Item1.Equals(task.Name))
                {
                    FileDownloadEventHandler += tuple.Item2;
                    return true;
                }
                return false;
            });
        }

        /// <summary>
        /// Each worker run dequeues at most one task. An empty queue just logs and returns. The
        /// queue and the handler list are shared with the caller's thread, so both are used under
        /// the queue's lock.
        /// </summary>
        private void OnDownloadFileWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                DownloadTask task;
                lock (DownloadTaskQueue)
                {
                    if (DownloadTaskQueue.Count <= 0)
                    {
                        Logger.LogInfo(TAG, "OnDownloadFileWorkerDoWork(), Stop download, there is no more Task.");
                        return;
                    }
                    task = DownloadTaskQueue.Dequeue();
                    CheckHandlerList(task);
                }
                // Called outside the lock, so the lock is not held while the download is being set
                // up.
                StartDownload(task);
            }
            catch (Exception exception)
            {
                Logger.LogError("OnDownloadFileWorkerDoWork(), Failed", $"{exception}");
            }
        }

        private void UnregisterWorkerEvents()
        {
            DownloadFileWorker.DoWork -= OnDownloadFileWorkerDoWork;
            IsDoWorkEventHandlerAdded = false;
        }

        private void RegisterWorkerEvent()
        {
            DownloadFileWorker.DoWork += OnDownloadFileWorkerDoWork;
            IsDoWorkEventHandlerAdded = true;
        }

        public void AddTask(string name, string url, string path)
        {
            AddTask(CreateDownloadTask(name, url, path));
        }

        public void AddTask(DownloadTask task)
        {
            try
            {
                Logger.LogInfo(TAG, "AddTask(), " + task);
                lock (DownloadTaskQueue)
                {
                    DownloadTaskQueue.Enqueue(task);
                    Logger.LogInfo(TAG, $"AddTask(), Task Size: {DownloadTaskQueue.Count}");
                    // DoWork has to be attached before RunWorkerAsync; without it a run would
                    // dequeue nothing.
                    if (!IsDoWorkEventHandlerAdded)
                    {
                        RegisterWorkerEvent();
                    }
                    // RunWorkerAsync throws InvalidOperationException on a busy worker. In that case
                    // the task stays queued until the run ends.
                    if (DownloadFileWorker.IsBusy)
                    {
                        Logger.LogInfo(TAG, "StartDownload(), DownloadFileWorker is Busy.");
                        return;
                    }
                    DownloadFileWorker.RunWorkerAsync();
                }
            }
            catch (Exception e)
            {
                Logger.LogError(TAG, $"StartDownload(), Failed, Error:{e}");
            }
        }

        /// <summary>
        /// A registration that arrives after its task has been dequeued waits for a later task with
        /// the same name. Registering the same name twice attaches both handlers.
        /// </summary>
        public void RegisterFileDownloadProgressChanged(string taskName, DownloadFileEventHandler handler)
        {
            try
            {
                lock (DownloadTaskQueue) DownloadTaskHandlerTupleList.Add(Tuple.Create(taskName, handler));
                Logger.LogInfo(TAG, "RegisterProductDownloadEvent(), Register: " + taskName + " finish.");
            }
            catch (Exception e)
            {
                Logger.LogError(TAG, $"RegisterProductDownloadEvent(), failed, Error: {e}");
            }
        }

        /// <summary>
        /// Only removes the handler from the event. Entries still waiting in the name list stay
        /// there, and a download already started keeps the delegate it was handed.
        /// </summary>
        public void UnregisterFileDownloadProgressChanged(DownloadFileEventHandler handler)
        {
            try
            {
                FileDownloadEventHandler -= handler;
                Logger.LogInfo(TAG, "UnregisterFileDownloadProgressChaned(), finish.");
            }
            catch (Exception e)
            {
                Logger.LogError(TAG, $"UnregisterFileDownloadProgressChaned(), failed, Error: {e}");
            }
        }

        /// <summary>
        /// Cancels, detaches DoWork and then empties the queue. Because the queue is empty, the
        /// completion handler starts no further run. A later AddTask attaches DoWork again.
        /// </summary>
        public void ForceStop()
        {
            try
            {
                DownloadFileWorker.CancelAsync();
                UnregisterWorkerEvents();
                ClearAllTask();
            }
            catch (Exception e)
            {
                Logger.LogError(TAG, $"ForceStop(), Error: {e}");
            }
        }

        public void ClearAllTask()
        {
            try
            {
                lock (DownloadTaskQueue) DownloadTaskQueue.Clear();
            }
            catch (Exception e)
            {
                Logger.LogError(TAG, $"ClearAllTask(), {e}");
            }
        }

        /// <summary>
        /// Logs the queued task names in dequeue order as a bracketed list.
        /// </summary>
        public void PeekAll()
        {
            try
            {
                if (DownloadTaskQueue.Count <= 0)
                {
                    Logger.LogInfo(TAG, "PeekAll(), There is no task.");
                    return;
                }
                var stringBuilder = new StringBuilder();
                stringBuilder.Append("[\n");
                foreach (DownloadTask task in DownloadTaskQueue)
                {
                    stringBuilder.Append(task.Name);
                    stringBuilder.Append(",\n");
                }
                stringBuilder.Append(']');
                Logger.LogInfo(TAG, $"PeekAll(), ${stringBuilder}");
            }
            catch (Exception e)
            {
                Logger.LogError(TAG, $"PeekAll(), Failed, Error: {e}");
            }
        }
    }
}
