/*
 * Downloads an installer package, checks its signature, installs it with msiexec and restarts the
 * installed app, logging to files in a per-user local app data folder. InitializeWithUrl deletes
 * any earlier package, and DownloadUpdate then fetches the new one on a background task. Its
 * completion handler verifies the package with WinVerifyTrust, ends the app's running processes
 * and calls RunMsiExec. RunMsiExec waits for msiexec and, on success, hides the window, launches
 * the app and shuts the updater down. A failed download, signature check or install goes to
 * ShowError instead, which leaves a translated message and a Close button.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Interop;

namespace NortaLin
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        //Fields
        private bool _isShowInstaller = false;
        /// <summary>
        /// Per-user folder that holds the downloaded package and the three log files. The
        /// constructor creates it before the log listener is opened inside it.
        /// </summary>
        private readonly string _workDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alririo", "ai-intelligence-space");
        /// <summary>
        /// Receives every WriteLog line as well as the Trace output from App's argument parsing,
        /// through the listener set up in the constructor.
        /// </summary>
        private readonly string _logPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alririo", "ai-intelligence-space", "updater.log");
        /// <summary>
        /// Passed to msiexec with /L*V, so msiexec itself writes a verbose install log here,
        /// separate from updater.log.
        /// </summary>
        private readonly string _installerLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alririo", "ai-intelligence-space", "installer.log");
        private readonly string _uninstallerLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alririo", "ai-intelligence-space", "uninstaller.log");
        /// <summary>
        /// Fixed download target. The file at this path is deleted before each download,
        /// signature-checked after it and then installed, so all three steps must use this same
        /// path.
        /// </summary>
        private readonly string _installerPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alririo", "ai-intelligence-space", "aishSetup.msi");

        /// <summary>
        /// Sets up logging and localized text before any other method runs; App constructs the
        /// window before reading arguments so this setup is already in place when they are logged.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            // The native handle that the Loaded handler needs exists only once the window has been
            // shown, so the style change cannot be made in the constructor.
            this.Loaded += MainWindow_Loaded;
            DownloadProgressBar.Value = 0;

            // Created before the listener below writes updater.log inside this folder;
            // CreateDirectory also creates any missing parent folder.
            if (!Directory.Exists(_workDirectory))
            {
                Directory.CreateDirectory(_workDirectory);
            }

            // Removes the default listeners so trace output goes only to updater.log. AutoFlush
            // writes each line to disk at once, which keeps the log complete when Shutdown ends
            // the updater.
            Trace.Listeners.Clear();
            Trace.Listeners.Add(new TextWriterTraceListener(_logPath));
            Trace.AutoFlush = true;
            // Closes the file listener on exit; index 0 is the listener added just above, since
            // the collection was cleared first.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                if (Trace.Listeners.Count > 0)
                {
                    Trace.Listeners[0].Close();
                }
            };

            System.Globalization.CultureInfo currentCulture = System.Globalization.CultureInfo.CurrentCulture;

            // Output culture information
            WriteLog($"Current Culture: {currentCulture.Name}");
            // Must come before the two lookups below, which would otherwise use Lang's default
            // "en". The culture name is used as-is, so a culture such as "de-AT" that has no table
            // entry shows the English keys.
            Lang.currentLanguage = currentCulture.Name;
            btnClose.Content = Lang.GetTranslation("Close");
            lblStatus.Content = Lang.GetTranslation("Download progressing...");
        }

        /// <summary>
        /// Clears the WS_SYSMENU bit of the native window style. This removes the system menu and
        /// the caption buttons, so the title bar offers no way to close the window mid-update. Only
        /// that bit changes: a style of 0x00CF0000 becomes 0x00C70000.
        /// </summary>
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var hwnd = new WindowInteropHelper(this).Handle;

            var oldStyle = GetWindowLong(hwnd, GWL_STYLE);

            SetWindowLong(hwnd, GWL_STYLE, oldStyle & ~WS_SYSMENU);
        }

        /// <summary>
        /// Entry point, called once by App after argument parsing. An empty URL ends the
        /// application without any download. Otherwise the installer flag is stored for RunMsiExec
        /// and the download is queued, and the method returns while the download runs.
        /// </summary>
        public void InitializeWithUrl(string downloadUrl, bool showInstaller)
        {
            WriteLog("========== Start Updater ==========");
            if (!string.IsNullOrEmpty(downloadUrl))
            {
                _isShowInstaller = showInstaller;
                WriteLog($"downloadUrl = {downloadUrl}, showInstaller={showInstaller}");

                // Clears any package left from an earlier run, so the file later checked and
                // installed comes from this download. A failed delete is only logged, and the
                // download still starts.
                RemoveFileIfExists(_installerPath);
                DownloadUpdate(downloadUrl);
            }
            else
            {
                WriteLog("downloadUrl is invalid, exit updater");
                Application.Current.Shutdown();
            }
        }


        /// <summary>
        /// Kills every process with the given name, which is the executable name without ".exe",
        /// and waits for each to exit so its files are released before msiexec replaces them. An
        /// exception stops the loop at that process and is only logged, so the caller goes on to
        /// the install either way.
        /// </summary>
        private void KillAllProcessesByName(string processName)
        {
            try
            {
                Process[] processes = Process.GetProcessesByName(processName);
                foreach (Process process in processes)
                {
                    process.Kill();
                    process.WaitForExit();
                    WriteLog($"Killed process {process.ProcessName} with ID {process.Id}");
                }

                if (processes.Length == 0)
                {
                    WriteLog("No processes with the name '" + processName + "' were found.");
                }
            }
            catch (Exception ex)
            {
                WriteLog("An error occurred while trying to kill processes: " + ex.Message);
            }
        }

        /// <summary>
        /// Deletes filePath if it is present. Any failure, such as a locked file, is logged and
        /// swallowed so the caller continues.
        /// </summary>
        private void RemoveFileIfExists(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                    WriteLog($"File '{filePath}' has been deleted.");
                }
                else
                {
                    WriteLog($"File '{filePath}' does not exist.");
                }
            }
            catch (Exception ex)
            {
                WriteLog("An error occurred while trying to delete the file: " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the download from a thread-pool task so the UI thread stays free to repaint the
        /// progress bar. WebClient events therefore arrive off the UI thread, which is why each
        /// handler reaches the window through a dispatcher. The outcome is reported only through
        /// the DownloadFileCompleted handler below.
        /// </summary>
        private void DownloadUpdate(string downloadUrl)
        {
            if (!string.IsNullOrEmpty(downloadUrl))
            {
                Task.Run(() =>
                {
                    using (var client = new WebClient())
                    {
                        client.DownloadProgressChanged += (s, e) =>
                        {
                            UpdateProgress(e.ProgressPercentage);
                        };

                        // Picks one of three outcomes. A transport error shows "Unable to download
                        // update". A package that fails WinVerifyTrust shows "Update failed". A
                        // verified package leads to the install. The signature is checked before
                        // any process is killed, so a rejected package leaves the running app
                        // untouched.
                        client.DownloadFileCompleted += (s, e) =>
                        {
                            if (e.Error != null)
                            {
                                WriteLog("Download failed. " + e.Error.Message);
                                WriteLog("Exit updater when error");
                                ShowError("Unable to download update");
                            }
                            else if (!IsTrustedPackage(_installerPath))
                            {
                                WriteLog("Download finish, but the installer has no trusted signature. Exit updater when error");
                                ShowError("Update failed");
                            }
                            else
                            {
                                WriteLog("Download finish.");
                                Application.Current.Dispatcher.Invoke(() =>
                                {
                                    lblStatus.Content = Lang.GetTranslation("Download completed, application will update");
                                });
                                // Runs before the install so the app's files are not in use when
                                // msiexec replaces them. This call and RunMsiExec run on the
                                // completion handler's thread, so waiting for msiexec does not
                                // freeze the window.
                                KillAllProcessesByName("AlririoIntelligenceSpace");
                                RunMsiExec();
                            }
                        };
                        WriteLog("Start download...");
                        client.DownloadFileAsync(new Uri(downloadUrl), _installerPath);
                    }
                });
            }
        }

        /// <summary>
        /// Marshals a percentage from 0 to 100 onto the UI thread; Invoke blocks the download
        /// thread until the bar has been set.
        /// </summary>
        private void UpdateProgress(int progress)
        {
            this.Dispatcher.Invoke(() =>
            {
                DownloadProgressBar.Value = progress;
            });
        }
        /// <summary>
        /// Finds an installed product through WMI's Win32_Product class and returns its
        /// IdentifyingNumber, which is the MSI product code, or null when nothing matches.
        /// Backslashes and single quotes are escaped so the name can sit inside the quoted WQL LIKE
        /// pattern, which matches it anywhere in a product name. The ordinal, case-sensitive
        /// Contains check then repeats that match, and the first product that passes wins.
        /// </summary>
        private string GetProductCodeByName(string productName)
        {
            string escapedName = productName.Replace("\\", "\\\\").Replace("'", "\\'");
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Product WHERE Name LIKE '%" + escapedName + "%'"))
            {
                foreach (var obj in searcher.Get())
                {
                    if (obj["Name"].ToString().Contains(productName))
                    {
                        return obj["IdentifyingNumber"].ToString();
                    }
                }
            }
            return null; // No matching product found
        }

        /// <summary>
        /// Looks up the old product's code and runs msiexec /x on it quietly without restart,
        /// elevated through the "runas" verb, with a verbose log at the uninstaller log path. It
        /// waits until msiexec exits. A missing product code ends the method after logging, and a
        /// declined elevation prompt surfaces as the Win32Exception caught below.
        /// </summary>
        private void UninstallOldVersion()
        {
            string productCode = GetProductCodeByName("Alririo Intelligence Space");
            if (string.IsNullOrEmpty(productCode))
            {
                WriteLog("Cannot find product code");
                return;
            }
            WriteLog("Start uninstalling old version...");
            string arguments = "/quiet /norestart";

            var startInfo = new ProcessStartInfo
            {
                FileName = "msiexec",
                Arguments = "/x  " + productCode + " " + arguments + " /L*V \"" + _uninstallerLogPath + "\"",
                Verb = "runas",
                UseShellExecute = true // Required for using the "runas" verb
            };

            try
            {
                WriteLog("Uninstalling: " + "\"" + startInfo.FileName + "\" " + startInfo.Arguments);
                Process.Start(startInfo).WaitForExit();
                WriteLog("Uninstall finish");
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                WriteLog("ErrorUninstalling: " + ex.Message);
            }
        }

        /// <summary>
        /// Installs the downloaded package and ends the updater. A typical command line is /i
        /// "&lt;package&gt;" /quiet /norestart /L*V "&lt;installer log&gt;"; with --showInstaller
        /// the two switches are left out, so the installer shows its own dialogs. Exit codes 0,
        /// 3010 and 1641 count as success. Any other code, a Win32Exception at launch or a missing
        /// package shows "Update failed".
        /// </summary>
        private void RunMsiExec()
        {
            if (!string.IsNullOrEmpty(_installerPath) && File.Exists(_installerPath))
            {
                WriteLog("installerPath=" + _installerPath);
                WriteLog("Installer file exists.");

                if (Path.GetExtension(_installerPath).Equals(".msi", StringComparison.OrdinalIgnoreCase))
                {
                    WriteLog("Start installing new version...");
                    string arguments = "/quiet /norestart";
                    if (_isShowInstaller)
                    {
                        arguments = "";
                    }
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = "msiexec",
                        Arguments = "/i " + "\"" + _installerPath + "\" " + arguments + " /L*V \"" + _installerLogPath + "\"",
                        Verb = "runas",
                        UseShellExecute = true // Required for using the "runas" verb
                    };              
                    // Starts false, so a launch failure caught below, where no exit code is ever
                    // read, counts as a failed install.
                    bool installed = false;

                    try
                    {
                        WriteLog("Launching installer: " + "\"" + startInfo.FileName + "\" " + startInfo.Arguments);
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            lblStatus.Content = Lang.GetTranslation("Installing");
                        });
                        using (Process process = Process.Start(startInfo))
                        {   
                            // Blocks this background thread, not the UI thread, until msiexec
                            // finishes; elevation happens inside Process.Start through the runas
                            // verb.
                            process.WaitForExit();
                            int exitCode = process.ExitCode;
                            WriteLog($"Process finished with exit code: {exitCode}");
                            // 3010 and 1641 are successes that ask for or start a restart.
                            installed = exitCode == 0 || exitCode == 3010 || exitCode == 1641;
                        }
                    }
                    catch (System.ComponentModel.Win32Exception ex)
                    {
                        WriteLog("Error launching installer: " + ex.Message);
                    }

                    // A declined elevation or a failed install keeps the window with the error
                    // and Close.
                    if (!installed)
                    {
                        ShowError("Update failed");
                        return;
                    }

                    // Invoke takes the async lambda as a plain delegate and returns at its first
                    // await, so this background thread finishes while the rest runs later on the
                    // UI thread. The one-second delay keeps "Update successful" on screen before
                    // the window hides.
                    Application.Current.Dispatcher.Invoke(async () =>
                    {
                        lblStatus.Content = Lang.GetTranslation("Update successful");
                        await Task.Delay(1000);

                        Hide();
                        var appPath = GetAppPath();
                        if (!string.IsNullOrEmpty(appPath) && File.Exists(appPath))
                        {
                            WriteLog("ready to launch " + appPath);
                            LaunchApp(appPath);
                        }
                        else
                        {
                            // When no executable is found the updater still shuts down, only
                            // without starting the app.
                            WriteLog("appPath " + appPath + " invalid or file not exist.");
                        }
                        WriteLog("Exit updater");
                        Application.Current.Shutdown();

                    });
                }
            }
            else
            { 
                WriteLog("Installer file does not exist.");
                ShowError("Update failed");
            }
        }

        /// <summary>
        /// Shows the translated message with Close, which ends the updater.
        /// </summary>
        private void ShowError(string message)
        {
            // Callers run on the download or install thread, so the label and button are changed
            // on the UI thread. The message is a Lang key that is translated here, so callers pass
            // the English text.
            Application.Current.Dispatcher.Invoke(() =>
            {
                lblStatus.Content = Lang.GetTranslation(message);
                btnClose.Visibility = Visibility.Visible;
            });
        }

        /// <summary>
        /// True only when the file carries a valid Authenticode signature that chains to a trusted
        /// root, so an altered or unsigned package is not installed with elevated rights.
        /// </summary>
        private bool IsTrustedPackage(string filePath)
        {
            // WINTRUST_FILE_INFO holds the path as a raw pointer, so the string is copied to
            // unmanaged memory. The structure itself is then copied into a second block that
            // WINTRUST_DATA points to, and the finally block frees both after WinVerifyTrust
            // returns.
            IntPtr path = Marshal.StringToHGlobalUni(filePath);
            var fileInfo = new WINTRUST_FILE_INFO { cbStruct = Marshal.SizeOf(typeof(WINTRUST_FILE_INFO)), pcwszFilePath = path };
            IntPtr pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
            try
            {
                Marshal.StructureToPtr(fileInfo, pFile, false);
                // No dialogs are shown and certificate revocation is not checked. dwStateAction
                // stays 0, so WinVerifyTrust keeps no state that a second call would have to
                // release.
                var data = new WINTRUST_DATA
                {
                    cbStruct = Marshal.SizeOf(typeof(WINTRUST_DATA)),
                    dwUIChoice = WTD_UI_NONE,
                    fdwRevocationChecks = WTD_REVOKE_NONE,
                    dwUnionChoice = WTD_CHOICE_FILE,
                    pFile = pFile
                };
                int result = WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data);
                WriteLog($"Signature check of {filePath}: 0x{result:X8}");
                // Zero means the signature verified; any other value fails the check. The result
                // is logged as eight hex digits, for example 0x00000000 on success.
                return result == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(pFile);
                Marshal.FreeHGlobal(path);
            }
        }

        /// <summary>
        /// Starts the app through the shell and brings its main window to the front, since the
        /// updater's window is hidden by then. Process.Start can return null when no new process is
        /// started. WaitForInputIdle waits for the new process's message loop, so MainWindowHandle
        /// is likely set, and a zero handle skips the focus step. Every exception is logged and
        /// swallowed, including the one WaitForInputIdle throws for a process without a graphical
        /// interface.
        /// </summary>
        private void LaunchApp(string filePath)
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    WriteLog(filePath + " not exist");
                    return;
                }
                WriteLog("Start to launch " + filePath);
                var proc = Process.Start(new ProcessStartInfo
                {
                    FileName = filePath,
                    Arguments = "",
                    UseShellExecute = true
                });
                if (proc != null)
                {
                    proc.WaitForInputIdle();

                    var hWnd = proc.MainWindowHandle;

                    if (hWnd != IntPtr.Zero)
                    {
                        SetForegroundWindow(hWnd);
                        WriteLog("bring app to the foreground");
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog($"Launch {filePath} failed, Error: {ex}");
            }
        }

        /// <summary>
        /// Returns the first existing copy of the app executable among three install folders, or
        /// null. In a 64-bit process the first two candidates are the same folder. In a 32-bit
        /// process on 64-bit Windows, ProgramFiles resolves to the x86 folder, so only ProgramW6432
        /// reaches the 64-bit one.
        /// </summary>
        private string GetAppPath()
        {
            // 32-bit Windows has no ProgramW6432, so the Program Files folder stands in for it.
            string programW6432 = Path.Combine(Environment.GetEnvironmentVariable("ProgramW6432") ?? Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Alririo Intelligence Space", "AlririoIntelligenceSpace.exe");
            if (File.Exists(programW6432))
            {
                return programW6432;
            }

            string programFiles = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Alririo Intelligence Space", "AlririoIntelligenceSpace.exe");
            if (File.Exists(programFiles))
            {
                return programFiles;
            }

            string programFilesX86 = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Alririo Intelligence Space", "AlririoIntelligenceSpace.exe");
            if (File.Exists(programFilesX86))
            {
                return programFilesX86;
            }

            return null;

        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Call the Close method on the current window
            this.Close();
        }
        /// <summary>
        /// Prefixes each line with the local time in the current culture's default format; null or
        /// empty text writes nothing. Output goes to every Trace listener, which the constructor
        /// limits to updater.log.
        /// </summary>
        private void WriteLog(string text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                Trace.WriteLine(string.Format("[{0}] {1}", DateTime.Now, text));
            }
        }

        #region Remove Close button
        // Import the Win32 API functions
        [System.Runtime.InteropServices.DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        // Window style constants
        private const int GWL_STYLE = -16;
        /// <summary>
        /// Style bit for the system menu; clearing it also removes the minimize, maximize and close
        /// caption buttons.
        /// </summary>
        private const int WS_SYSMENU = 0x80000;
        #endregion

        #region Signature check
        [DllImport("wintrust.dll")]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WINTRUST_DATA pWVTData);

        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
        private const int WTD_UI_NONE = 2;
        private const int WTD_REVOKE_NONE = 0;
        /// <summary>
        /// The file choice makes WinVerifyTrust read pFile as a pointer to WINTRUST_FILE_INFO.
        /// </summary>
        private const int WTD_CHOICE_FILE = 1;

        /// <summary>
        /// Field order must match the native WINTRUST_FILE_INFO. hFile and pgKnownSubject stay
        /// zero, so the file is opened by its path.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_FILE_INFO
        {
            public int cbStruct;
            public IntPtr pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        /// <summary>
        /// Mirrors the native WINTRUST_DATA field by field with sequential layout. pFile stands in
        /// the place of the native union and is read as the file member because dwUnionChoice is
        /// the file choice. Fields left unset stay zero, and cbStruct tells WinVerifyTrust the
        /// structure's size.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct WINTRUST_DATA
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
            public IntPtr pSignatureSettings;
        }
        #endregion
    }
}
