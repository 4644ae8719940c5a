/*
 * A card control shows one product and switches its overlays, call-to-action button and badge to
 * match the product's CTAState. It keeps that state in step with install status taken from the
 * registry or from a launcher file. The constructor binds the product, draws its style and applies
 * the current state. It then picks one of three status sources by UUID: a per-user registry
 * monitor, a 32-bit machine-wide registry monitor that checks for a launcher executable, or the
 * shared RegistryManager event. Each source, and UpdateIPCState, passes an integer status to
 * UpdateRegiValueToProduct, which sets product.State so OnProductStateChanged can redraw the card.
 * Dispose stops the monitors and removes both subscriptions.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using AiSpaceHome.Models;
using AiSpaceHome.Utilities;
using AiSpaceHome.ViewModels;
using Microsoft.Win32;
using RegistryUtils;

namespace AiSpaceHome.Views.Components
{
    /// <summary>
    /// Card.xaml 的互動邏輯
    /// </summary>
    public partial class Card : UserControl, IDisposable
    {
        private const string TAG = "[CardView]";
        /// <summary>
        /// Set in the constructor when the UUID contains the vendor substring anywhere, ignoring
        /// case; together with the exact-UUID check it chooses the card's status source.
        /// </summary>
        private readonly bool isCustomApps;
        /// <summary>
        /// Created only on the custom-apps branch of the constructor and null otherwise, which is
        /// why Dispose uses null-conditional calls.
        /// </summary>
        private RegistryMonitor registryMonitor;
        /// <summary>
        /// Created only for the single exact-UUID product; null for every other card.
        /// </summary>
        private RegistryMonitor _nativeRegistryMonitorWow;
        private Product product;
        private ProductSliderMask slider;
        /// <summary>
        /// At most one attention button exists at a time: it is added only in the NotSupport state
        /// and cleared on every UI reset.
        /// </summary>
        private AttentionButton _attentionBtn;
        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        // 若在 xaml 绑定 {Binding ProductManager.SyncState}
        //要一直让 ProductManager.SyncState 程式无时无刻通知 Card 这边，初始值是否并不重要
        //要把它改成一个常驻的生命周期，只是暂时先不追求更大的重构，全部改为常驻的，单例的 ex:App.xaml.cs 或 ProductManager
        private readonly ProductManager ProductManager = ProductManager.Instance;

        #region string type var
        private static readonly System.Resources.ResourceManager _stringResourceManager =
            new System.Resources.ResourceManager(typeof(AiSpaceHome.Properties.Langs.Resources));
        private static readonly string installingTxt = _stringResourceManager.GetString("CTA_BTN_CONTENT_0");
        private static readonly string downloadingTxt = _stringResourceManager.GetString("CTA_BTN_CONTENT_3");
        private static readonly string incompatibleTxt = _stringResourceManager.GetString("CTA_BTN_CONTENT_4");
        private static readonly string comingSoonBadgeTxt = _stringResourceManager.GetString("BADGE_COMING_SOON");
        #endregion


        public Card(Product product)
        {
            InitializeComponent();
            DataContext = product;
            this.product = product;
            // Subscribing before the registry checks below means any state they set is drawn
            // straight away.
            product.PropertyChanged += OnProductStateChanged;

            isCustomApps = product.Uuid.IndexOf("Alririo", StringComparison.OrdinalIgnoreCase) >= 0;

            SetupTextAndBackground(product);

            // The card draws the product's current state first so it is never blank; the registry
            // checks that follow may change State, which redraws it again.
            UpdateUIbyState(product.State);
            // The exact UUID also contains the vendor substring, so it must be excluded here or it
            // would take the custom-apps branch instead of the launcher-file branch.
            if (isCustomApps && !product.Uuid.Equals("Alririo ProCam", StringComparison.OrdinalIgnoreCase))
            {
                SetupCustomAppsRegistryMonitor();
                CheckCustomAppsRegistryState();
            }
            else if (product.Uuid.Equals("Alririo ProCam", StringComparison.OrdinalIgnoreCase))
            {
                SetupOverwolfRegistryMonitor();
                CheckOverwolfExist();
            }
            else
            {
                // Every other product relies on the shared RegistryManager event, which is raised
                // for all products and filtered by UUID in OnRegistryChangedInCard.
                RegistryManager.Instance.RegistryChanged += OnRegistryChangedInCard;
            }
        }

        //Style checking
        private void SetupTextAndBackground(Product p)
        {
            Console.WriteLine($"{TAG} {p.Name} card style :{p.BgStyle}!");
            CardName.Text = p?.Name ?? "";
            ThumbnailImg.Source = p?.GetThumbnailBitmap();
            CardSubtitle.Text = p?.LocalizedSubtitle ?? "";
            CardBadge.Text = comingSoonBadgeTxt;

            // 檢查 product 是否為 null，並設置背景
            switch (p?.BgStyle)
            {
                //gradient color mask
                case BgStyle.ColorStyle:
                    // ConvertFromString throws on a string it cannot parse, so Style1BgColor must
                    // be a valid colour string such as "#FF336699".
                    Color color = (Color)System.Windows.Media.ColorConverter.ConvertFromString(p.Style1BgColor);
                    ThemeManager.UpdateBgGradientBrush(this, "CardBackground", "MainBorder", color);
                    break;
                //custom skin/ product specific mask image
                case BgStyle.SkinStyle:
                    ThemeManager.SetBgImage(this, "MainBorder", p.SkinImage);
                    break;
                //default skin image
                case BgStyle.DefaultSkinStyle:
                    string defaultUri = "pack://application:,,,/AiSpaceHome;component/../../Assets/Mask Group 9.png";
                    ThemeManager.SetBgImage(this, "MainBorder", defaultUri);
                    break;
            }
        }

        private void OnProductStateChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The two checks are independent, and any other property name is ignored.
            if (e.PropertyName == nameof(Product.State))
            {
                UpdateUIbyState(product.State);
            }

            if (e.PropertyName == nameof(Product.DownloadProgressPercent))
            {
                UpdateProgressBar(product.DownloadProgressPercent);
            }
        }

        private void UpdateProgressBar(int progressValue)
        {
            // Invoke runs synchronously on the UI thread, so this can be called from any thread
            // and the caller waits until the bar is updated.
            this.Dispatcher.Invoke(() =>
            {
                ProductDownloadProgressBar.Value = progressValue;
            });
        }

        private void UpdateUIbyState(CTAState state)
        {
            this.Dispatcher.Invoke(() =>
            {
                // Resetting first removes the hover handlers of the previous state; removing a
                // handler that is not attached does nothing, so each Setup call leaves at most one
                // copy of each handler.
                ResetCardUIElements();

                switch (state)
                {
                    case CTAState.Installing:
                    case CTAState.Downloading:
                        SetupDownloadingOrInstallingUI(state);
                        break;
                    case CTAState.Install:
                    case CTAState.Launch:
                        SetupInstallOrLaunchUI();
                        break;
                    case CTAState.NotSupport:
                        SetupNotSupportUI();
                        break;
                    case CTAState.ComingSoon:
                        SetupComingSoonUI();
                        break;
                    // Any other state keeps the plain reset look with no button, overlay or badge.
                    default:
                        Console.WriteLine($"{TAG},{product.Name} UpdateUIbyState default: {state}");
                        break;
                }
            });
        }

        private void ResetCardUIElements()
        {
            MainBorder.MouseEnter -= ShowCtaBtn;
            MainBorder.MouseEnter -= ShowIncompatibleOverlay;
            MainBorder.MouseLeave -= HideIncompatibleOverlay;
            OverlayStatusText.Text = "";
            // Hidden keeps the overlay's layout space, while the other elements are collapsed.
            ActionOverlay.Visibility = Visibility.Hidden;
            CtaBtn.Visibility = Visibility.Collapsed;
            CardOverlay.Visibility = Visibility.Collapsed;
            CardBadge.Visibility = Visibility.Collapsed;
            RemoveAttentionBtn();
        }

        private void SetupDownloadingOrInstallingUI(CTAState state)
        {
            if (state == CTAState.Installing)
            {
                // UI 重置時直接更新 ProductDownloadProgressBar.Value 屬性至最小值
                // 避免因為數值未重置，導致不必要的動畫效果
                ProductDownloadProgressBar.Value = ProductDownloadProgressBar.Minimum;
            }
            OverlayStatusText.Text = state == CTAState.Installing ? installingTxt : downloadingTxt;
            ActionOverlay.Visibility = Visibility.Visible;
        }

        private void SetupInstallOrLaunchUI()
        {
            // The CTA button and dim overlay appear on the first hover and stay until the next
            // reset or until HideCtaBtn runs.
            MainBorder.MouseEnter += ShowCtaBtn;
        }

        private void SetupNotSupportUI()
        {
            MainBorder.MouseEnter += ShowIncompatibleOverlay;
            MainBorder.MouseLeave += HideIncompatibleOverlay;
            AddAttentionBtn();
        }

        private void SetupComingSoonUI()
        {
            CardBadge.Visibility = Visibility.Visible;
        }

        private void CardImg_Click(object sender, MouseButtonEventArgs e)
        {
            ContentDialogService.ShowDialog(new ProductSliderMask(product));
        }
        private void ShowCtaBtn(object sender, MouseEventArgs e)
        {
            CtaBtn.Visibility = Visibility.Visible;
            CardOverlay.Visibility = Visibility.Visible;
        }

        private void HideCtaBtn(object sender, MouseEventArgs e)
        {
            CtaBtn.Visibility = Visibility.Collapsed;
            CardOverlay.Visibility = Visibility.Collapsed;
        }

        private void AddAttentionBtn()
        {
            if (_attentionBtn == null && product != null)
            {
                _attentionBtn = new AttentionButton(product);
                _attentionBtn.VerticalAlignment = VerticalAlignment.Top;
                _attentionBtn.HorizontalAlignment = HorizontalAlignment.Right;
                _attentionBtn.Margin = new Thickness(0, 10, 10, 0);
                // Z-index 2 lifts the button above lower-indexed siblings in the same grid.
                Panel.SetZIndex(_attentionBtn, 2);

                // 確保不重複新增到 UI 上
                if (MainBorder.Child is Grid grid && grid.Children[2] is Grid g && !g.Children.Contains(_attentionBtn))
                {
                    // The target is the third child of the border's root Grid, and it must itself
                    // be a Grid; with any other layout the button object is kept in _attentionBtn
                    // but never shown.
                    g.Children.Add(_attentionBtn);
                }
            }
        }

        private void RemoveAttentionBtn()
        {
            if (_attentionBtn != null)
            {
                if (MainBorder.Child is Grid grid && grid.Children[2] is Grid g && g.Children.Contains(_attentionBtn))
                {
                    g.Children.Remove(_attentionBtn);
                }
                // The field is cleared even when the button was not found in the tree, so the next
                // AddAttentionBtn builds a fresh one.
                _attentionBtn = null;
            }
        }

        private void ShowIncompatibleOverlay(object sender, MouseEventArgs e)
        {
            // In the NotSupport state the incompatible text shows only while the pointer is over
            // the card.
            ActionOverlay.Visibility = Visibility.Visible;
            OverlayStatusText.Text = incompatibleTxt;
        }

        private void HideIncompatibleOverlay(object sender, MouseEventArgs e)
        {
            ActionOverlay.Visibility = Visibility.Collapsed;
            OverlayStatusText.Text = "";
        }

        private void SetupCustomAppsRegistryMonitor()
        {
            var hive = RegistryHive.CurrentUser;
            string keyPath = @"Software\Alririo\DormeRex\APPs";

            // The monitor watches the shared parent key, so a change to any app's subkey makes
            // this card re-read its own subkey.
            registryMonitor = new RegistryMonitor(hive, keyPath);
            registryMonitor.RegChanged += OnCustomAppsRegChanged;
            registryMonitor.Start();
        }

        private void OnRegistryChangedInCard(object sender, ProductStatusChangedArgs e)
        {
            // The shared event fires for every product, so the card acts only when the UUIDs
            // match.
            if (product.Uuid == e.Product.Uuid)
            {
                this.Dispatcher.Invoke(() =>
                {
                    if (e.IsInstalled)
                    {
                        // Status 1 keeps the current product.Path; status 2 falls into the default
                        // branch and gives Install or NotSupport.
                        UpdateRegiValueToProduct(1, product.Path);
                    }
                    else
                    {
                        UpdateRegiValueToProduct(2);
                    }
                });
            }
        }

        private void OnCustomAppsRegChanged(object? sender, EventArgs? e)
        {
            // The check touches CtaBtn and the product's state, so it is marshalled onto the UI
            // thread.
            this.Dispatcher.Invoke(CheckCustomAppsRegistryState);
        }

        private void OnOverwolfRegChanged(object? sender, EventArgs? e)
        {
            this.Dispatcher.Invoke(CheckOverwolfExist);
        }

        private void CheckCustomAppsRegistryState()
        {
            // A download in progress keeps its state; otherwise the registry value would replace
            // the Downloading view mid-download.
            if (product.State == CTAState.Downloading)
            {
                Console.WriteLine("[CardView] Checking registry, skip state Downloading");
                return;
            }
            string productKeyPath = $@"Software\Alririo\DormeRex\APPs\{product.Uuid}";
            using (RegistryKey? key = Registry.CurrentUser.OpenSubKey(productKeyPath))
            {
                if (key != null)
                {
                    object? statusObj = key.GetValue("InstallStatus");
                    object? pathObj = key.GetValue("InstallPath");
                    // If either value is missing, the state is left unchanged rather than treated
                    // as not installed.
                    if (statusObj == null || pathObj == null)
                    {
                        Console.WriteLine($"{TAG} [On registry change] {product.Uuid} registry statusObj or pathObj null.");
                        return;
                    }

                    // 解析registry狀態
                    try
                    {
                        // Convert.ToInt32 accepts a DWORD or a numeric string, but a non-numeric
                        // string throws and is caught below, leaving the state unchanged; a
                        // non-string path becomes null, so the existing Path is kept.
                        int status = Convert.ToInt32(statusObj);
                        string? statusPath = pathObj as string;

                        // 更新card和ProductSliderMask的textBtn透過product.ContentName
                        // 就是 card CTAState對應的 content //CTA_BTN_CONTENT_2 = "開啟"//CTA_BTN_CONTENT_1 = "安裝"
                        UpdateRegiValueToProduct(status, statusPath);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException($"{product.Uuid}[On registry change] parse status int false.", ex);
                    }
                }
                else
                {
                    // A missing subkey counts as not installed.
                    UpdateRegiValueToProduct(2);
                    Logger.LogInfo("[On registry change]", product.Uuid + " registry key is null");
                }
            }
        }

        private void SetupOverwolfRegistryMonitor()
        {
            var hive = RegistryHive.LocalMachine;
            string keyPath = @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion";

            _nativeRegistryMonitorWow = new RegistryMonitor(hive, keyPath);
            _nativeRegistryMonitorWow.RegChanged += OnOverwolfRegChanged;
            _nativeRegistryMonitorWow.Start();
        }

        private void CheckOverwolfExist()
        {
            // Only the second element of the returned pair is used, and it is taken as the install
            // folder.
            var (_, programFilesPath) = RegistryManager.Get32RegistryValue("Overwolf");
            string filePath = Path.Combine(programFilesPath, "OverwolfLauncher.exe");

            if (File.Exists(filePath))
            {
                var launchAppPath = filePath + " -launchapp YOUR_OVERWOLF_APP_ID";
                // The stored path carries a launch argument after the file name, so product.Path
                // is a command line here rather than a bare file path.
                UpdateRegiValueToProduct(1, launchAppPath);
            }
            else
            {
                UpdateRegiValueToProduct(2);
            }
        }

        /// <summary>
        /// Card Action 更新UI前會透過desiredState &
        /// </summary>
        /// <param name="installStatus">0 is instlling,1 is installed</param>
        /// <param name="installPath"></param>
        private void UpdateRegiValueToProduct(int installStatus, string? installPath = "")
        {
            // Products without an InstallUrl are never changed by status updates from any source.
            if (product == null || string.IsNullOrEmpty(product.InstallUrl))
            {
                return;
            }

            Logger.LogInfo("", $"{product.Name} update {installStatus} to CTAState");
            CTAState state;
            // Mapping: 0 gives Installing; 1 gives Launch, or NotSupport when IsSupport is false,
            // and also records a non-empty path; any other value, such as 2 or -1, gives Install
            // or NotSupport. For example, status 1 with IsSupport false gives NotSupport, but the
            // path is still saved.
            switch (installStatus)
            {
                case 0://install
                    state = CTAState.Installing;
                    break;
                case 1:
                    state = product.IsSupport ? CTAState.Launch : CTAState.NotSupport;
                    if (!string.IsNullOrEmpty(installPath))
                    {
                        product.Path = installPath;
                    }
                    break;
                default:
                    state = product.IsSupport ? CTAState.Install : CTAState.NotSupport;
                    break;
            }

            // An unchanged state does nothing. Assigning State is what redraws the card through
            // OnProductStateChanged, and UpdateButtonState refreshes the button for the new state.
            if (product.State != state)
            {
                product.State = state;
                CtaBtn.UpdateButtonState();
            }
        }

        public Product GetProduct()
        {
            return this.product;
        }

        /// <summary>
        /// This is an entry point for outside callers and uses the same status mapping as the
        /// registry sources.
        /// </summary>
        public void UpdateIPCState(int installStatus, string installPath) {
            UpdateRegiValueToProduct(installStatus, installPath);
        }

        /// <summary>
        /// This must run when the card is discarded: the singleton RegistryManager and the product
        /// hold references to this card through their events until the handlers are removed.
        /// Removing a handler that was never added has no effect.
        /// </summary>
        public void Dispose()
        {
            // 停止並釋放 registry 監聽事件
            registryMonitor?.Stop();
            registryMonitor?.Dispose();
            _nativeRegistryMonitorWow?.Stop();
            _nativeRegistryMonitorWow?.Dispose();

            // 取消事件訂閱
            product.PropertyChanged -= OnProductStateChanged;
            RegistryManager.Instance.RegistryChanged -= OnRegistryChangedInCard;
        }
    }
}
