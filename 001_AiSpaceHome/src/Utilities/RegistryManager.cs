using System;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using AiSpaceHome.Models;
using AiSpaceHome.ViewModels;
using Microsoft.Win32;
using RegistryUtils;

namespace AiSpaceHome.Utilities
{
    /// <summary>
    /// Reads install information from the registry, and through Instance reports changes of the
    /// Uninstall keys to the products that are detected by them.
    /// </summary>
    public sealed class RegistryManager
    {
        private const string TAG = "[RegistryManager]";
        private const string UNINSTALL_KEY_PATH = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string WOW_UNINSTALL_KEY_PATH = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall";
        private const string CUSTOM_APPS_KEY_PATH = @"Software\Alririo\DormeRex\APPs";

        private static readonly Lazy<RegistryManager> _lazyInstance = new Lazy<RegistryManager>(() => new RegistryManager());

        private readonly RegistryMonitor _uninstallMonitor = new RegistryMonitor(RegistryHive.LocalMachine, UNINSTALL_KEY_PATH);
        private readonly RegistryMonitor _wowUninstallMonitor = new RegistryMonitor(RegistryHive.LocalMachine, WOW_UNINSTALL_KEY_PATH);

        public static RegistryManager Instance => _lazyInstance.Value;

        /// <summary>
        /// Raised on a monitor thread, once for each product whose Uuid does not contain
        /// "Alririo" and that is not downloading, every time either Uninstall key changes.
        /// </summary>
        public event EventHandler<ProductStatusChangedArgs> RegistryChanged;

        private RegistryManager()
        {
            _uninstallMonitor.RegChanged += OnUninstallKeyChanged;
            _wowUninstallMonitor.RegChanged += OnUninstallKeyChanged;
            _uninstallMonitor.Start();
            _wowUninstallMonitor.Start();
        }

        private void OnUninstallKeyChanged(object sender, EventArgs e)
        {
            // A copy, because the product list may be replaced while this runs.
            var products = ProductManager.CurrentProductList.ToList();
            // A downloading product's state is set by its download, not by the registry.
            foreach (var product in products.Where(p => p.State != CTAState.Downloading && !ApplicationManager.ContainsIgnoreCase(p.Uuid, "Alririo")))
            {
                try
                {
                    RegistryChanged?.Invoke(this, new ProductStatusChangedArgs(product, product.CheckIsInstalled()));
                }
                catch (Exception ex)
                {
                    Logger.LogException($"{TAG} OnUninstallKeyChanged(), {product.Uuid}", ex);
                }
            }
        }

        /// <summary>
        /// (DisplayName, InstallLocation) of the product's Uninstall key in the 64-bit registry.
        /// </summary>
        public static (string, string) GetRegistryValue(string name)
        {
            return ReadValues(RegistryHive.LocalMachine, RegistryView.Registry64, $@"{UNINSTALL_KEY_PATH}\{name}", "DisplayName", "InstallLocation");
        }

        /// <summary>
        /// (DisplayName, InstallLocation) of the product's Uninstall key in the 32-bit registry.
        /// </summary>
        public static (string, string) Get32RegistryValue(string name)
        {
            return ReadValues(RegistryHive.LocalMachine, RegistryView.Registry32, $@"{UNINSTALL_KEY_PATH}\{name}", "DisplayName", "InstallLocation");
        }

        /// <summary>
        /// (InstallStatus, InstallPath) that the app's own installer writes.
        /// </summary>
        public static (string, string) GetCustomAppsRegistryValue(string uuid)
        {
            return ReadValues(RegistryHive.CurrentUser, RegistryView.Default, $@"{CUSTOM_APPS_KEY_PATH}\{uuid}", "InstallStatus", "InstallPath");
        }

        /// <summary>
        /// Empty strings stand for a missing key or value, so callers can combine paths at once.
        /// </summary>
        private static (string, string) ReadValues(RegistryHive hive, RegistryView view, string keyPath, string firstName, string secondName)
        {
            try
            {
                using (var baseKey = RegistryKey.OpenBaseKey(hive, view))
                using (var key = baseKey.OpenSubKey(keyPath))
                {
                    if (key == null)
                    {
                        return (string.Empty, string.Empty);
                    }
                    return (key.GetValue(firstName)?.ToString() ?? string.Empty, key.GetValue(secondName)?.ToString() ?? string.Empty);
                }
            }
            catch (Exception e)
            {
                Logger.LogError(TAG, $"ReadValues(), {keyPath}, Error: {e.Message}");
                return (string.Empty, string.Empty);
            }
        }

        /// <summary>
        /// Failures are logged; the install step that follows then finds no installer.
        /// </summary>
        public static async Task ExtractZipAsync(string zipPath, string folder, bool overwrite)
        {
            try
            {
                await Task.Run(() => ZipFile.ExtractToDirectory(zipPath, folder, overwrite));
                Logger.LogInfo(TAG, $"ExtractZipAsync(), {zipPath} extracted to {folder}");
            }
            catch (Exception e)
            {
                Logger.LogException($"{TAG} ExtractZipAsync(), {zipPath}", e);
            }
        }
    }
}
