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
    /// that thread after each change. A key that does not exist yet is opened again every few
    /// seconds, and its creation counts as a change.
    /// </summary>
    public class RegistryMonitor : IDisposable
    {
        private const string TAG = "[RegistryMonitor]";
        private const RegChangeNotifyFilter NOTIFY_FILTER = RegChangeNotifyFilter.Key | RegChangeNotifyFilter.Value;
        private const int OPEN_RETRY_INTERVAL_MS = 3000;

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
                using (var key = OpenKeyWhenItExists(baseKey, out bool keyCreated))
                using (var notifyEvent = new AutoResetEvent(false))
                {
                    if (key == null)
                    {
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
                        // Raised once the change request stands, so nothing written after it is missed.
                        if (keyCreated)
                        {
                            keyCreated = false;
                            RegChanged?.Invoke(this, EventArgs.Empty);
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

        /// <summary>
        /// Null when Stop is called before the key exists.
        /// </summary>
        private RegistryKey OpenKeyWhenItExists(RegistryKey baseKey, out bool keyCreated)
        {
            RegistryKey key = baseKey.OpenSubKey(_keyPath);
            keyCreated = key == null;
            if (keyCreated)
            {
                Logger.LogInfo(TAG, $"MonitorThread(), key not found yet: {_hive}\\{_keyPath}");
            }
            while (key == null)
            {
                if (_terminateEvent.WaitOne(OPEN_RETRY_INTERVAL_MS))
                {
                    return null;
                }
                key = baseKey.OpenSubKey(_keyPath);
            }
            return key;
        }

        public void Dispose()
        {
            Stop();
            _terminateEvent.Dispose();
        }
    }
}
