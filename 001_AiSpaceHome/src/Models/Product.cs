/*
 * Holds one installable app for data binding. The constructor stores its catalog data and parses
 * optional system-requirement JSON. It then checks device support through GpuHelper, detects
 * installation from the registry and files on disk, and derives a call-to-action State and a
 * background style. Setters raise PropertyChanged, and the IsInstalled and AppInstalling setters
 * feed back into UpdateCTAState, which checks installation again and recomputes State. Localized
 * texts are chosen from per-language dictionaries using the saved display language. Images come
 * from a per-user cache folder.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Windows.Media.Imaging;
using AiSpaceHome.Properties;
using AiSpaceHome.Utilities;
using static AiSpaceHome.Utilities.SystemRequirementHelper;

namespace AiSpaceHome.Models
{
    public class Product : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so a bare OnPropertyChanged()
        /// inside a setter reports that property. Subtitle and Description pass names explicitly so
        /// they can also notify their derived Localized properties.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stays null only when the JSON text is the literal null. CheckDeviceSupport then treats
        /// the product as supported.
        /// </summary>
        public SystemRequirementHelper.SystemRequirement systemRequirement;
        public string Uuid { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The default holds a single empty "en-us" entry, so LocalizedSubtitle resolves to an
        /// empty string rather than having no key at all.
        /// </summary>
        private Dictionary<string, string> _subtitle = new Dictionary<string, string> { { "en-us", "" } };

        public Dictionary<string, string> Subtitle
        {
            get => _subtitle;
            set
            {
                _subtitle = value;
                // LocalizedSubtitle has no backing field and is computed on every read, so it is
                // notified here whenever the dictionary it reads from is replaced.
                OnPropertyChanged(nameof(Subtitle));
                OnPropertyChanged(nameof(LocalizedSubtitle));
            }
        }

        public string LocalizedSubtitle
        {
            get
            {
                // Both sides are lowercased before comparing, so a saved "EN-US" finds a key
                // "en-us". The dictionary's own comparer is not used.
                string languageInAppSettings = GetSavedLanguage().ToLowerInvariant();
                if (Subtitle != null)
                {
                    // The key is searched for rather than indexed directly, because dictionary
                    // lookups would be case-sensitive. The first matching key in enumeration order
                    // wins.
                    var key = Subtitle.Keys.FirstOrDefault(k => k.ToLowerInvariant() == languageInAppSettings);
                    if (key != null)
                    {
                        return Subtitle[key];
                    }

                    // Falls back to the "en-us" entry. For example, a saved "fr-fr" with keys
                    // {"en-us","zh-tw"} returns the "en-us" text, and with neither key present the
                    // result is an empty string.
                    var defaultKey = Subtitle.Keys.FirstOrDefault(k => k.ToLowerInvariant() == "en-us");
                    if (defaultKey != null)
                    {
                        return Subtitle[defaultKey];
                    }
                }
                return string.Empty;
            }
        }

        private Dictionary<string, string> _description = new Dictionary<string, string> { { "en-us", "" } };

        public Dictionary<string, string> Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(LocalizedDescription));
            }
        }

        public string LocalizedDescription
        {
            get
            {
                // Resolves the same way as LocalizedSubtitle: first the saved language, then
                // "en-us", then an empty string.
                string languageInAppSettings = GetSavedLanguage().ToLowerInvariant();
                if (Description != null)
                {
                    var key = Description.Keys.FirstOrDefault(k => k.ToLowerInvariant() == languageInAppSettings);
                    if (key != null)
                    {
                        return Description[key];
                    }

                    var defaultKey = Description.Keys.FirstOrDefault(k => k.ToLowerInvariant() == "en-us");
                    if (defaultKey != null)
                    {
                        return Description[defaultKey];
                    }
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Set only by CheckDeviceSupport, and only when the requirement has a GPU section;
        /// otherwise it keeps its default of false.
        /// </summary>
        public bool IsGPUValid { get; private set; }
        /// <summary>
        /// Set only when the whitelist is non-empty; otherwise it keeps its default of false.
        /// </summary>
        public bool IsWhiteListValid { get; private set; }
        public string GPUMinimum { get; private set; } 
        public string WhiteListInValidTxt { get; private set; }
        public string Path { get; set; }

        public string InstallUrl { get; set; }

        /// <summary>
        /// Get-only, assigned once in the constructor. CheckRegularInstalled uses it as the lookup
        /// name for the install path.
        /// </summary>
        public string RegistryKey { get; }
        public string InstallerSubFolder { get; set; }
        public string InstallerFileName { get; set; }
        public string Launcher { get; set; }
        public int FocusSequence { get; set; }

        public List<string> Images { get; private set; }

        /// <summary>
        /// Replaced as a whole list, never changed in place, so the setter's notification is the
        /// only change signal bindings receive.
        /// </summary>
        private List<BitmapImage> _cacheImages;

        public List<BitmapImage> CacheImages
        {
            get => _cacheImages;
            set
            {
                _cacheImages = value;
                OnPropertyChanged(nameof(CacheImages));
            }
        }


        public int Style { get; set; }

        /// <summary>
        /// Read only by CalculateStyleSet, where any non-empty value selects ColorStyle when Style
        /// is 1.
        /// </summary>
        public string Style1BgColor { get; }

        public string SkinImage { get; }

        public string Thumbnail { get; set; }


        private bool _isInstalled;
        /// <summary>
        /// A plain field rather than a property, so assigning it raises no PropertyChanged.
        /// CalculateState reads it each time State is recomputed.
        /// </summary>
        public bool IsSupport;
        private bool _appInstalling;
        private CTAState _state;
        private BgStyle _bgStyle;

        private int _downloadProgressPercent;
        private DownloadStatus _downloadStatus;

        public bool IsInstalled
        {
            get => _isInstalled;
            set
            {
                // The equality guard is what stops UpdateCTAState from recursing forever.
                // UpdateCTAState assigns IsInstalled, and the nested call finds the same value and
                // returns without re-entering.
                if (_isInstalled != value)
                {
                    _isInstalled = value;
                    OnPropertyChanged(nameof(IsInstalled));
                    // Any change in installation re-derives the CTA State. For example, false to
                    // true while AppInstalling is false moves State to Launch, provided the device
                    // is supported.
                    UpdateCTAState();
                }
            }
        }

        public bool AppInstalling
        {
            get => _appInstalling;
            set
            {
                if (_appInstalling != value)
                {
                    _appInstalling = value;
                    OnPropertyChanged(nameof(AppInstalling));
                    // Toggling this flag recomputes State: true gives Installing on a supported
                    // device, and false falls back to Launch or Install.
                    UpdateCTAState();
                }
            }
        }

        public CTAState State
        {
            get => _state;
            set
            {
                if (_state != value)
                {
                    _state = value;
                    OnPropertyChanged(nameof(State));
                }
            }
        }

        public BgStyle BgStyle
        {
            get => _bgStyle;
            // Private setter: only CalculateStyleSet decides the background style, from Style,
            // Style1BgColor and SkinImage.
            private set
            {
                if (_bgStyle != value)
                {
                    _bgStyle = value;
                    OnPropertyChanged(nameof(BgStyle));
                }
            }
        }

        public int DownloadProgressPercent
        {
            get => _downloadProgressPercent;
            set
            {
                if (_downloadProgressPercent != value)
                {
                    _downloadProgressPercent = value;
                    OnPropertyChanged(nameof(DownloadProgressPercent));
                }
            }
        }

        public DownloadStatus DownloadStatus
        {
            get => _downloadStatus;
            set
            {
                if (_downloadStatus != value)
                {
                    _downloadStatus = value;
                    OnPropertyChanged(nameof(DownloadStatus));
                }
            }
        }


        public Product(string uuid, string name, string thumbnail, string installUrl, string registryKey,
           Dictionary<string, string> subtitle, Dictionary<string, string> description,
           List<string> images, int focusSequence, int style,
           string style1BgColor, string skinImage, CTAState initialState, string systemRequirementJsonText = "",
           int downloadProgressPercent = 0, DownloadStatus downloadStatus = DownloadStatus.NotStarted, bool appInstalling = false, string installerSubFolder = "",
           string installerFileName = "", string launcher = "")
        {
            Uuid = uuid;
            Name = name;
            Thumbnail = thumbnail;

            InstallUrl = installUrl;
            RegistryKey = registryKey;
            InstallerSubFolder = installerSubFolder;
            InstallerFileName = installerFileName;
            Launcher = launcher;
            // A null dictionary is replaced by the single empty "en-us" entry, so the Localized
            // getters always have a dictionary to search.
            Subtitle = subtitle ?? new Dictionary<string, string> { { "en-us", "" } };
            Description = description ?? new Dictionary<string, string> { { "en-us", "" } };
            FocusSequence = focusSequence;
            Style = style;
            Style1BgColor = style1BgColor;
            SkinImage = skinImage;
            Images = images;
            // Needs Uuid to be set first, because the cache file names are built from it.
            CacheImages = GetLocalImages();

            if (!string.IsNullOrEmpty(systemRequirementJsonText))
            {
                try
                {
                    // Ignoring missing members and null values lets partial JSON load, with absent
                    // sections left at their defaults. For example, JSON with only a GPU section
                    // leaves Whitelist unset, and the whitelist check is skipped.
                    systemRequirement = JsonConvert.DeserializeObject<SystemRequirementHelper.SystemRequirement>(systemRequirementJsonText,
                        new JsonSerializerSettings
                        { 
                            NullValueHandling = NullValueHandling.Ignore,
                            MissingMemberHandling = MissingMemberHandling.Ignore
                        }
                        ); 
                    

                    if (systemRequirement != null)
                    {
                        Console.WriteLine($"==== {Uuid} System requirement ====");
                        Console.WriteLine($"GPU: {JsonConvert.SerializeObject(systemRequirement.GPU, Formatting.Indented)}");
                        Console.WriteLine($"Whitelist: {JsonConvert.SerializeObject(systemRequirement.Whitelist, Formatting.Indented)}");
                        Console.WriteLine("==== System requirement end ====");
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogError("", "Error parsing SystemRequirement JSON for " + Uuid + ": " + ex.Message);
                    systemRequirement = new SystemRequirementHelper.SystemRequirement();
                }
            }
            else
            {
                systemRequirement = new SystemRequirementHelper.SystemRequirement();
            }

            

            // IsSupport has to be known before IsInstalled is set, because its setter can run
            // CalculateState, which reads it. AppInstalling goes straight to its field: its setter
            // would run UpdateCTAState before State is set below.
            IsSupport = CheckDeviceSupport();
            _appInstalling = appInstalling;
            DownloadStatus = downloadStatus;
            DownloadProgressPercent = downloadProgressPercent;
            // Only a starting value: UpdateCTAState at the end of the constructor replaces it with
            // CalculateState's result.
            State = initialState;
            // _isInstalled starts as false, so when the product is found installed this setter
            // already runs UpdateCTAState once. The final call below runs it again with the style
            // now set.
            IsInstalled = CheckIsInstalled();
            CalculateStyleSet();
            UpdateCTAState();
        }

        /// <summary>
        /// The flags and texts set here are only stored. The returned support decision comes solely
        /// from GpuHelper.CheckSystemRequirement.
        /// </summary>
        private bool CheckDeviceSupport()
        {
            if (this.systemRequirement == null)
                return true;

            // An absent or empty whitelist clears the message text but leaves IsWhiteListValid at
            // its previous value.
            if (this.systemRequirement.Whitelist != null && this.systemRequirement.Whitelist.Count > 0)
            {
                string errorMessage;
                this.IsWhiteListValid = GpuHelper.CheckWhiteListIsValid(this.systemRequirement, out errorMessage);
                this.WhiteListInValidTxt = errorMessage;
            }
            else
            {
                this.WhiteListInValidTxt = string.Empty;
            }

            if (this.systemRequirement.GPU != null)
            {
                string GPUMinimum;
                // GpuHelper reports the minimum GPU text through the out parameter, and it is
                // stored for GPUMinimum whether the check passes or fails.
                this.IsGPUValid = GpuHelper.CheckGPUIsValid(this.systemRequirement.GPU, out GPUMinimum);
                this.GPUMinimum = GPUMinimum;
            }
            else
            {
                this.GPUMinimum = string.Empty;
            }

            return GpuHelper.CheckSystemRequirement(this.systemRequirement);
        }

        /// <summary>
        /// The branch depends only on Uuid, compared case-insensitively. The exact ProCam Uuid goes
        /// to the file check, any other Uuid containing the vendor name goes to the registry status
        /// check, and everything else goes to the launcher path check.
        /// </summary>
        public bool CheckIsInstalled()
        {
            // Any Uuid containing "Alririo" uses the InstallStatus registry value, except "Alririo
            // ProCam", which is detected by its launcher file. All other products use the registry
            // install path plus Launcher.
            if (Uuid.IndexOf("Alririo", StringComparison.OrdinalIgnoreCase) >= 0 && !Uuid.Equals("Alririo ProCam", StringComparison.OrdinalIgnoreCase))
            {
                return CheckIsInstalledByInstallStatus();
            }
            else if (Uuid.Equals("Alririo ProCam", StringComparison.OrdinalIgnoreCase))
            {
                return CheckProCamInstalled();
            }
            else
            {
                return CheckRegularInstalled();
            }
        }

        /// <summary>
        /// Checks the 64-bit registry view first, then the 32-bit one. A launcher file found under
        /// either install path counts as installed.
        /// </summary>
        private bool CheckRegularInstalled()
        {
            // check registry value "InstallPath"
            string installPath64 = RegistryManager.GetRegistryValue(RegistryKey).Item2;  // {64bit registry value}
            string installPath32 = RegistryManager.Get32RegistryValue(RegistryKey).Item2;  // {32bit registry value}

            string launcherPath64 = System.IO.Path.Combine(installPath64, Launcher);  // 2.use install path and file name to get the pathName of the installed file
            string launcherPath32 = System.IO.Path.Combine(installPath32, Launcher);  // 2.use install path and file name to get the pathName of the installed file

            if (System.IO.File.Exists(launcherPath64))
            {
                Console.WriteLine("[Product.cs],CheckRegularInstalled(): " + Name + " => " + Launcher + " EXIST in 64!");
                return true;
            }
            else if (System.IO.File.Exists(launcherPath32))
            {
                Console.WriteLine("[Product.cs],CheckRegularInstalled(): " + Name + " =>" + Launcher + " EXIST in 32!");
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// When the launcher is not found, any file at Path is deleted before returning false.
        /// </summary>
        private bool CheckProCamInstalled()
        {
            bool isInstalled = CheckProCamIn32bitPath();

            if (isInstalled)
            {
                Logger.LogInfo(Uuid ?? "", "is installed.");
                return true;
            }

            if (File.Exists(Path))
            {
                File.Delete(Path);
            }
            Logger.LogInfo(Uuid ?? "", $"is not installed => Check procam installed? :{isInstalled}");
            return false;
        }

        /// <summary>
        /// Reads InstallStatus under the current user's per-app key. Only the value 1 means
        /// installed.
        /// </summary>
        private bool CheckIsInstalledByInstallStatus()
        {
            string registryPath = @"Software\Alririo\DormeRex\APPs\" + Uuid;

            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(registryPath))
            {
                if (key != null)
                {
                    string installStatus = key.GetValue("InstallStatus")?.ToString();
                    // Convert.ToInt32 turns a missing value (a null string) into 0, so a key
                    // without InstallStatus counts as not installed.
                    int installStatusInt = Convert.ToInt32(installStatus);
                    if (installStatusInt == 1)
                    {
                        Logger.LogInfo(Uuid ?? "", "is installed.");
                        return true;
                    }
                }
            }

            // Every not-installed outcome, including a missing key, deletes the file at Path if
            // one exists.
            if (File.Exists(Path)) { File.Delete(Path); }
            return false;
        }

        private bool CheckProCamIn32bitPath()
        {
            // Item2 of the returned tuple is the install directory. Only the 32-bit registry view
            // is checked, and the result depends only on whether the launcher file exists there.
            string installPath = RegistryManager.Get32RegistryValue("Overwolf").Item2; // c:\Program Files (x86)\Overwolf
            string launcherPath = System.IO.Path.Combine(installPath, "OverwolfLauncher.exe");

            if (System.IO.File.Exists(launcherPath))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Used by the constructor, the IsInstalled and AppInstalling setters, and outside callers.
        /// It re-detects installation, may delete stale registry data, and then recomputes State.
        /// </summary>
        public void UpdateCTAState()
        {
            bool isAlririoProduct = Uuid.IndexOf("Alririo", StringComparison.OrdinalIgnoreCase) >= 0;
            // This assignment can re-enter UpdateCTAState through the setter. The nested call sees
            // no change, sets State, and returns, and this outer call then sets State again with
            // the same inputs.
            IsInstalled = CheckIsInstalled();
            // For vendor products other than ProCam, a not-installed result removes the app's
            // registry key. While State is Downloading the key is left in place.
            if (isAlririoProduct && Uuid != "Alririo ProCam" && !IsInstalled && State != CTAState.Downloading)
            {
                ClearRegistryKey();
            }
            State = CalculateState();
            Logger.LogInfo("", $"Update {Name}'s CTAState to {State}");
        }

        /// <summary>
        /// Opens the parent key writable and deletes only this Uuid's subkey. Every failure is
        /// logged instead of being thrown, so callers such as UpdateCTAState continue.
        /// </summary>
        private void ClearRegistryKey()
        {
            // Define the full path to the registry key for your program's registry entry
            string registryKeyPath = @"Software\Alririo\DormeRex\APPs";

            try
            {
                using (RegistryKey alririoSettingsKey = Registry.CurrentUser.OpenSubKey(registryKeyPath, true))
                {
                    if (alririoSettingsKey == null)
                        return; // Key does not exist, exit the method

                    using (RegistryKey appKey = alririoSettingsKey.OpenSubKey(Uuid, true))
                    {
                        if (appKey != null)
                        {
                            // Delete the key if it exists
                            alririoSettingsKey.DeleteSubKey(Uuid);
                            Logger.LogInfo("", $"{Uuid} registry deleted...");
                        }
                        else
                        {
                            Logger.LogInfo("Attempting to clear", $"{Uuid} registry key not found.");
                        }
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                Logger.LogException("Unauthorized access when clear registry", ex);
            }
            catch (Exception ex)
            {
                Logger.LogException("Error clearing registry:", ex);
            }
        }

        /// <summary>
        /// Order matters. A product that is not installed and has no InstallUrl is ComingSoon even
        /// if unsupported. An installed but unsupported one is NotSupport. Supported, installed and
        /// not installing gives Launch. Supported and installing gives Installing, even when
        /// already installed. Anything else is Install. Downloading is never returned from here.
        /// </summary>
        private CTAState CalculateState()
        {
            Console.WriteLine($"Calculate {Uuid} CTAState, by IsInstalled? {IsInstalled}, IsSupport? {IsSupport}");
            if (!IsInstalled && string.IsNullOrEmpty(InstallUrl))
            {
                return CTAState.ComingSoon;
            }
            if (!IsSupport)
            {
                return CTAState.NotSupport;
            }

            if (IsSupport && IsInstalled && !AppInstalling)
            {
                return CTAState.Launch;
            }

            if (IsSupport && AppInstalling)
            {
                return CTAState.Installing;
            }

            return CTAState.Install;
        }

        // thumbnail and images
        private List<BitmapImage> GetLocalImages()
        {
            // Cache file names drop spaces from the Uuid: "Alririo ProCam" looks for
            // "AlririoProCam_image*" and "AlririoProCam_thumbnail.png".
            var NoSpaceUuid = Uuid.Replace(" ", "");
            string folderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alririo", "ai-space-home", "Cache");
            List<string> localImagePaths = new List<string>();
            List<BitmapImage> localImages = new List<BitmapImage>();

            // A missing cache folder yields an empty list, never null, so bindings to CacheImages
            // always get a list.
            if (System.IO.Directory.Exists(folderPath))
            {
                // Matches every file whose name starts with the space-free Uuid plus "_image". The
                // list follows the order Directory.GetFiles returns, which is not sorted by this
                // code.
                var files = System.IO.Directory.GetFiles(folderPath, $"{NoSpaceUuid}_image*");

                localImagePaths.AddRange(files);

                foreach (var path in localImagePaths)
                {
                    localImages.Add(LoadImage(path));
                    Console.WriteLine($"[{NoSpaceUuid} IMG path] " + path);
                }
            }
            return localImages;
        }

        //thumbnail ONLY
        public BitmapImage GetThumbnailBitmap()
        {
            BitmapImage thumbnailBitmap = new BitmapImage();
            var NoSpaceUuid = Uuid.Replace(" ", "");
            string folderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "alririo", "ai-space-home", "Cache");

            if (System.IO.Directory.Exists(folderPath))
            {
                var fileName = $"{NoSpaceUuid}_thumbnail.png";
                var fullPath = System.IO.Path.Combine(folderPath, fileName);

                if (System.IO.File.Exists(fullPath))
                {
                    thumbnailBitmap = LoadImage(fullPath);
                }
            }
            return thumbnailBitmap;
        }

        /// <summary>
        /// The file is opened read-only with FileShare.Read, so other readers of the cache file are
        /// not blocked while it loads.
        /// </summary>
        private BitmapImage LoadImage(string path)
        {
            BitmapImage image = new BitmapImage();

            using (var fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                image.BeginInit();
                // With OnLoad, EndInit reads the whole stream into memory. That is what lets the
                // using block close the file right away; with lazy loading the image would later
                // read from a closed stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = fs;
                image.EndInit();
            }

            return image;
        }

        private BitmapImage CreateEmptyBitmapImage()
        {
            return System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                return new BitmapImage();
            });
        }

        /// <summary>
        /// Maps Style to BgStyle. 0 gives DefaultStyle. 1 gives ColorStyle when Style1BgColor is
        /// non-empty, else DefaultStyle. 2 gives SkinStyle when SkinImage is non-empty, else
        /// DefaultSkinStyle. Any other number, such as 3 or -1, falls through to DefaultStyle.
        /// </summary>
        private void CalculateStyleSet()
        {
            if (this.Style == 0)
            {
                this.BgStyle = BgStyle.DefaultStyle;
                return;
            }

            if (this.Style == 1)
            {
                if (string.IsNullOrEmpty(this.Style1BgColor))
                {
                    this.BgStyle = BgStyle.DefaultStyle;
                    return;
                }
                else
                {
                    this.BgStyle = BgStyle.ColorStyle;
                    return;
                }
            }

            if (this.Style == 2)
            {
                // skinImage
                if (string.IsNullOrEmpty(this.SkinImage))
                {
                    this.BgStyle = BgStyle.DefaultSkinStyle;
                    return;
                }
                else
                {
                    this.BgStyle = BgStyle.SkinStyle;
                    return;
                }
            }

            this.BgStyle = BgStyle.DefaultStyle;
        }

        /// <summary>
        /// Re-scans the cache folder and replaces the list, so images added to the cache after
        /// construction show up.
        /// </summary>
        public void UpdateCacheImages()
        {
            CacheImages = GetLocalImages();
            OnPropertyChanged(nameof(CacheImages));
        }

        /// <summary>
        /// Any exception while reading the DisplayLanguage setting yields "en-us", which the
        /// Localized getters then match against the dictionary keys.
        /// </summary>
        private static string GetSavedLanguage()
        {
            try
            {
                return (string)Settings.Default["DisplayLanguage"];
            }
            catch (Exception)
            {
                return "en-us";
            }
        }
    }
}
