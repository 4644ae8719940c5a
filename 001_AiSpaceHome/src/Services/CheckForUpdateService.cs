/*
 * Polls an AutoUpdater.NET feed hourly on a background task and, when the feed reports an update,
 * shows a CheckUpdateMask on the UI thread with the download URL and a forced flag. The
 * constructor sets up the static AutoUpdater and hooks its check event, Start runs the polling
 * loop, and Stop cancels the shared token to end it. The update is forced when the feed marks it
 * mandatory or the installed version is below the feed's minimum version.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using AutoUpdaterDotNET;
using System.Windows;
using AiSpaceHome.Utilities;
using AiSpaceHome.Views.Components;

namespace AiSpaceHome.Services
{
    /// <summary>
    /// 功能：和版本管理服务器通讯的服务
    /// </summary>
    internal class CheckForUpdateService
    {
        /// <summary>
        /// Shared by Start and Stop, and nothing here recreates it, so once Stop has cancelled it,
        /// a later Start never runs a check.
        /// </summary>
        public CancellationTokenSource cancellationTokenSource;

        // 检查更新蒙版
        private CheckUpdateMask _checkUpdateMask;

        /// <summary>
        /// A non-empty development URL from ApplicationManager replaces this default on a loop pass
        /// and then stays for every later pass.
        /// </summary>
        private string _autoUpdaterConfigURL = @"https://updates.example/files/support/AiSpace/prod/autoUpdater.xml";

        private string versionStr = "";

        public CheckForUpdateService()
        {
            cancellationTokenSource = new CancellationTokenSource();

            versionStr = ApplicationManager.GetAppVersion();
            // new Version throws on a string it cannot parse, so a malformed app version stops
            // construction here.
            AutoUpdater.InstalledVersion = new Version(versionStr);
            AutoUpdater.ReportErrors = true;
            AutoUpdater.RunUpdateAsAdmin = true;

            // AutoUpdater's settings and this event are static and apply process-wide, and with a
            // handler attached the library leaves the update prompt to that handler.
            AutoUpdater.CheckForUpdateEvent += AutoUpdaterOnCheckForUpdateEvent;
        }

        public void Start()
        {
            StartCheckForUpdateTask();
        }

        public void Stop()
        {
            // Cancel the task
            cancellationTokenSource?.Cancel();
        }

        private void AutoUpdaterOnCheckForUpdateEvent(UpdateInfoEventArgs args)
        {
            if (args.Error != null)
            {
                Logger.LogError("", "check for update：" + args.Error.Message);
                return;
            }

            if (!args.IsUpdateAvailable)
            {
                Logger.LogInfo("", "No update available");
                return;
            }

            // Runs on the WPF dispatcher thread because the mask is a UI object, and the
            // visibility check keeps an hourly check from opening a second mask while one is still
            // shown.
            Application.Current.Dispatcher.Invoke(() =>
            {
                if (_checkUpdateMask == null || !_checkUpdateMask.IsVisible)
                {
                    // 使用 autoUpdater.xml 定义的 isForce 作为初始值
                    bool isForce = args.Mandatory.Value;
                    Logger.LogInfo("", $"Mandatory isForce={isForce}");
                    
                    // 获取 minVersion 并与服务器版本对比
                    string minVersion = args.Mandatory.MinimumVersion;
                    // The minimum version is consulted only when the feed did not already force
                    // the update, and it can turn an optional update into a forced one but never
                    // the reverse.
                    if (!isForce && !string.IsNullOrEmpty(minVersion))
                    {
                        var compareResult = CompareVersions(versionStr, minVersion);
                        Logger.LogInfo("", $"Compare currentVersion:{versionStr} and minVersion:{minVersion}, result = {compareResult}");
                        
                        if (compareResult > 0)
                        {
                            Logger.LogInfo("", $"currentVersion is newer than minVersion, follow Mandatory isForce");
                        }
                        else if (compareResult < 0)
                        {
                            Logger.LogInfo("", $"currentVersion is older than minVersion, Set isForce = true");
                            isForce = true;
                        }
                        else
                        {
                            // compareResult == 0 表示版本相同
                            Logger.LogInfo("", $"currentVersion is same as minVersion, follow Mandatory isForce");
                        }
                    }

                    _checkUpdateMask = new CheckUpdateMask(args.DownloadURL, isForce);
                    _checkUpdateMask.Show();
                }
            });
        }

        /// <summary>
        /// Returns -1, 1 or 0. Zero means equal, but it is also returned after logging for empty
        /// input, a version that converts to 0, or any exception, so those cases keep the feed's
        /// flag.
        /// </summary>
        private int CompareVersions(string currentVersion, string serverVersion)
        {
            try
            {
                if (!string.IsNullOrEmpty(currentVersion) && !string.IsNullOrEmpty(serverVersion))
                {
                    // 将版本号转换为可以进行比较的数值
                    long currentVersionNumber = ConvertVersionToNumber(currentVersion);
                    long serverVersionNumber = ConvertVersionToNumber(serverVersion);

                    if (currentVersionNumber > 0 && serverVersionNumber > 0)
                    {
                        // 按照版本号来判断
                        if (currentVersionNumber < serverVersionNumber)
                        {
                            return -1;
                        }
                        else if (currentVersionNumber > serverVersionNumber)
                        {
                            return 1;
                        }
                    }
                    else
                    {
                        Logger.LogError("", "invalid currentVersionNumber or serverVersionNumber");
                    }
                }
                else
                {
                    Logger.LogError("", "invalid currentVersion or serverVersion");
                }
            }
            catch (Exception e)
            {
                Logger.LogError("", "Exception: " + e.Message);
            }
            return 0;
        }

        /// <summary>
        /// Packs up to four dot-separated parts, each 0 to 9999, as base-10000 digits; missing
        /// parts count as 0 and parts after the fourth are ignored. For example "1.2.3" steps
        /// through 1, 10002, 100020003, then 1000200030000. A non-numeric or out-of-range part
        /// returns 0, which the caller treats as invalid.
        /// </summary>
        private long ConvertVersionToNumber(string version)
        {
            long versionNumber = 0;
            var parts = version.Split('.');
            for (int i = 0; i < 4; i++)
            {
                long part = 0;
                if (i < parts.Length && (!long.TryParse(parts[i], out part) || part < 0 || part > 9999))
                {
                    return 0;
                }
                versionNumber = versionNumber * 10000 + part;
            }

            return versionNumber;
        }

        /// <summary>
        /// Each pass checks the feed, logging and swallowing any exception so the loop keeps going,
        /// then waits an hour. Stop cancels that delay, and the resulting TaskCanceledException
        /// breaks the loop.
        /// </summary>
        private void StartCheckForUpdateTask()
        {
            var token = cancellationTokenSource.Token;
            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        var devAutoUpdaterUrl = ApplicationManager.CheckDevEnvironment();
                        if (!string.IsNullOrEmpty(devAutoUpdaterUrl))
                        {
                            _autoUpdaterConfigURL = devAutoUpdaterUrl;
                        }

                        Logger.LogInfo("", $"autoUpdater.xml URL = {_autoUpdaterConfigURL}");

                        AutoUpdater.Start(_autoUpdaterConfigURL);
                    }
                    catch (Exception e)
                    {
                        Logger.LogException("Call CheckForUpdate Error", e);
                    }

                    try
                    {
                        await Task.Delay(TimeSpan.FromHours(1), token);
                    }
                    catch (TaskCanceledException)
                    {
                        break;
                    }
                }
            }, token);
        }
    }
}
