/*
 * Process, registry, file and system-information helpers for the desktop app. LaunchUpdater chains
 * the others: it ends running processes of one executable name, copies that executable and its
 * config from the base directory into a folder under local app data, and starts the copy elevated
 * with a URL argument. CheckDevEnvironment reads an optional per-user registry string and returns
 * it only when IsValidAutoUpdaterXMLUrl accepts it. FindInstallPath searches the machine's
 * uninstall registry entries for an installed executable. Most methods catch their own exceptions
 * and return an empty, null or default result instead of throwing.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

using Microsoft.Win32;

using System.Management;

namespace AiSpaceHome.Utilities
{
    public sealed class ApplicationManager
    {
        /// <summary>
        /// Source copies live beside the running assembly; the matching s_updater paths below are
        /// the destinations under local app data that CopyUpdater fills.
        /// </summary>
        private static readonly string s_origUpdaterPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NortaLin.exe");
        private static readonly string s_origUpdaterConfigPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NortaLin.exe.config");
        private static readonly string s_localappdataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alririo", "ai-intelligence-space");
        private static readonly string s_updaterPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alririo", "ai-intelligence-space", "NortaLin.exe");
        private static readonly string s_updaterConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alririo", "ai-intelligence-space", "NortaLin.exe.config");

        public static string GetAppVersion()
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;
            return $"{version.Major}.{version.Minor:D2}.{version.Build}";
        }

        public static void LaunchUpdater(string downloadUrl)
        {
            try
            {
                // Running instances are ended first so the copies in local app data can be deleted
                // and replaced by CopyUpdater.
                KillAllProcessesByName("NortaLin");
                CopyUpdater();
                // Double quotes inside the URL become %22 so the value cannot close the quoted
                // --url argument early; a null URL yields --url="".
                string args = $"--url=\"{downloadUrl?.Replace("\"", "%22")}\" --showUI";
                // Verb "runas" with shell execute asks Windows for elevation; any failure here,
                // including a declined prompt, is swallowed by the catch below.
                Process.Start(new ProcessStartInfo { FileName = s_updaterPath, Arguments = args, Verb = "runas", UseShellExecute = true });
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Kills every process with the given name (no ".exe") and waits for each to exit; the
        /// using block releases each process handle, and the first exception ends the loop, leaving
        /// any later processes running.
        /// </summary>
        public static void KillAllProcessesByName(string processName)
        {
            try
            {
                var processes = Process.GetProcessesByName(processName);
                foreach (var process in processes)
                {
                    using (process)
                    {
                        process.Kill();
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// The directory is created first because File.Copy does not create missing folders; the
        /// executable and its config are copied as a pair.
        /// </summary>
        public static void CopyUpdater()
        {
            if (!Directory.Exists(s_localappdataPath))
            {
                Directory.CreateDirectory(s_localappdataPath);
            }
            CopyFileWithOverwrite(s_origUpdaterPath, s_updaterPath);
            CopyFileWithOverwrite(s_origUpdaterConfigPath, s_updaterConfigPath);
        }

        /// <summary>
        /// The destination is deleted before copying, so if the copy then fails (for example, the
        /// source is missing) the old destination file is already gone; errors are swallowed.
        /// </summary>
        public static void CopyFileWithOverwrite(string sourceFile, string destFile)
        {
            try
            {
                if (File.Exists(destFile))
                {
                    File.Delete(destFile);
                }
                File.Copy(sourceFile, destFile);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// Returns the registry value only when it exists, is of string kind and passes the URL
        /// check; every other case returns an empty string, including a missing key.
        /// </summary>
        public static string CheckDevEnvironment()
        {
            string res = "";
            string rKeyPath = @"SOFTWARE\Alririo\DormeRex\dev";
            string rKeyName = "autoupdater";

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(rKeyPath))
            {
                if (key != null)
                {
                    object keyValue = key.GetValue(rKeyName);

                    if (keyValue != null && key.GetValueKind(rKeyName) == RegistryValueKind.String)
                    {
                        string value = keyValue.ToString();
                        if (!string.IsNullOrEmpty(value) && IsValidAutoUpdaterXMLUrl(value))
                        {
                            res = value;
                        }
                    }
                    else
                    {
                        res = "";
                    }
                }
            }
            return res;
        }

        public static bool IsValidAutoUpdaterXMLUrl(string url)
        {
            if (string.IsNullOrEmpty(url))
            { return false; }
            string pattern = @"^(http|https)://.+\.xml$";
            return Regex.IsMatch(url, pattern);
        }

        public static string FindInstallPath(string folderName, string executableName)
        {
            string installPath = null;
            // Both the native and the 32-bit (WOW6432Node) uninstall hives under HKLM are
            // searched, in that order.
            string[] registryRoots = {
            "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall",
            "SOFTWARE\\WOW6432Node\\Microsoft\\Windows\\CurrentVersion\\Uninstall"
        };

            foreach (var root in registryRoots)
            {
                try
                {
                    using (var rootKey = Registry.LocalMachine.OpenSubKey(root))
                    {
                        if (rootKey != null)
                        {
                            foreach (var subKeyName in rootKey.GetSubKeyNames())
                            {
                                try
                                {
                                    using (var subKey = rootKey.OpenSubKey(subKeyName))
                                    {
                                        if (subKey != null)
                                        {
                                            var displayName = subKey.GetValue("DisplayName") as string;
                                            var installLocation = subKey.GetValue("InstallLocation") as string;
                                            // Match rule: DisplayName contains folderName
                                            // (case-sensitive), InstallLocation is set, and
                                            // executableName actually exists in that folder.
                                            if (!string.IsNullOrEmpty(displayName) &&
                                                displayName.Contains(folderName) &&
                                                !string.IsNullOrEmpty(installLocation))
                                            {
                                                var possiblePath = Path.Combine(installLocation, executableName);
                                                if (File.Exists(possiblePath))
                                                {
                                                    installPath = possiblePath;
                                                    // This break only leaves the subkey loop; the check
                                                    // after the inner try stops the outer loop, so the
                                                    // first hit wins.
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }

                // Returns null when no entry in either hive matches; a failure reading one subkey
                // or root is ignored and the scan continues.
                if (!string.IsNullOrEmpty(installPath))
                    break;
            }

            return installPath;
        }

        /// <summary>
        /// Splits at the first ".exe " (case-sensitive): "C:\Tools\app.exe -a -b" gives
        /// ("C:\Tools\app.exe", "-a -b"); without that marker the whole trimmed command is the file
        /// with empty args, and a null command returns null.
        /// </summary>
        public static (string file, string args)? SplitCommand(string command)
        {
            try
            {
                command = command.Trim();
                int exeIndex = command.IndexOf(".exe ");
                if (exeIndex != -1)
                {
                    string file = command.Substring(0, exeIndex + 4).Trim(); // 包含.exe
                    string args = command.Substring(exeIndex + 5).Trim();    // 從.exe後一位開始取
                    return (file, args);
                }
                else
                {
                    return (command.Trim(), string.Empty);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Takes only the first Win32_ComputerSystem row; yields "Unknown" if its Model is null,
        /// and an empty string if the WMI query fails or returns nothing.
        /// </summary>
        public static string GetSystemModel()
        {
            string model = string.Empty;
            try
            {
                using (var systemSearcher = new ManagementObjectSearcher("SELECT * FROM Win32_ComputerSystem"))
                {
                    foreach (var system in systemSearcher.Get())
                    {
                        model = system["Model"]?.ToString() ?? "Unknown";
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return model;
        }

        /// <summary>
        /// Ordinal, case-insensitive match; either argument null gives false, and an empty
        /// searchString gives true because IndexOf returns 0.
        /// </summary>
        public static bool ContainsIgnoreCase(string source, string searchString)
        {
            if (source == null || searchString == null)
                return false;

            return source.IndexOf(searchString, StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
