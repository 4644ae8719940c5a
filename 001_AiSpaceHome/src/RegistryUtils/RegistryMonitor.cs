using System;
using System.Runtime.InteropServices;
using System.Threading;
using AiSpaceHome.Utilities;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace RegistryUtils
{
    /// <summary>
    /// Watches a registry key and its subtree on a thread of its own, and raises RegChanged on
    /// that thread after each change.
    /// </summary>
    public class RegistryMonitor : IDisposable
    {
        private const string TAG = "[RegistryMonitor]";
        private const RegChangeNotifyFilter NOTIFY_FILTER = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Value;

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern int RegNotifyChangeKeyValue(SafeRegistryHandle hKey, bool bWatchSubtree,
            RegChangeNotifyFilter dwNotifyFilter, SafeWaitHandle hEvent, bool fAsynchronous);

        private readonly RegistryHive _hive;
        private readonly string _keyPath;
        private readonly ManualResetEvent _terminateEvent = new ManualResetEvent(false);
        private Thread _thread;

        public event EventHandler RegChanged;

        public RegistryMonitor(RegistryHive hive, string keyPath)
        {
            _hive = hive;
            _keyPath = keyPath;
        }

        public void Start()
        {
            if (_thread != null && _thread.IsAlive) return;
            _terminateEvent.Reset();
            _thread = new Thread(MonitorThread) { IsBackground = true, Name = "RegistryMonitor " + _keyPath };
            _thread.Start();
        }

        public void Stop()
        {
            _terminateEvent.Set();
            if (_thread != null && _thread != Thread.CurrentThread)
            {
                _thread.Join();
            }
            _thread = null;
        }

        /// <summary>
        /// An asynchronous notification belongs to the thread that asked for it, so the request
        /// is renewed on this thread after every change.
        /// </summary>
        private void MonitorThread()
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(_hive, RegistryView.Default))
                using (var key = baseKey.OpenSubKey(_keyPath))
                using (var notifyEvent = new AutoResetEvent(false))
                {
                    if (key == null)
                    {
                        Logger.LogError(TAG, $"MonitorThread(), key not found: {_hive}\\{_keyPath}");
                        return;
                    }
                    var waitHandles = new WaitHandle[] { notifyEvent, _terminateEvent };
                    while (!_terminateEvent.WaitOne(0))
                    {
                        int result = RegNotifyChangeKeyValue(key.Handle, true, NOTIFY_FILTER, notifyEvent.SafeWaitHandle, true);
                        if (result != 0)
                        {
                            Logger.LogError(TAG, $"MonitorThread(), RegNotifyChangeKeyValue failed: {result}");
                            return;
                        }
                        if (WaitHandle.WaitAny(waitHandles) == 0)
                        {
                            RegChanged?.Invoke(this, EventArgs.Empty);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogException($"{TAG} MonitorThread(), {_keyPath}", e);
            }
        }

        public void Dispose()
        {
            Stop();
            _terminateEvent.Dispose();
        }
    }
}
