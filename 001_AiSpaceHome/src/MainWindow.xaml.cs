/*
 * Main window that shows a product list and reacts to network changes. The constructor reads the
 * locally stored product list and announces it through EventHandlers.NotifyProductFetched so views
 * have data at once. When the window loads, and a network is present, the list is downloaded again
 * and an update check starts. In both cases the list is then cached and announced a second time.
 * Network events and the static offline mask share ContentDialogService, and closing the window
 * stops any update check that was started.
 */
using AiSpaceHome.Models;
using AiSpaceHome.Services;
using AiSpaceHome.Utilities;
using AiSpaceHome.ViewModels;
using AiSpaceHome.Properties.Langs;
using AiSpaceHome.Views.Components;
using System;
using System.Collections.Generic;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using Wpf.Ui.Controls;

namespace AiSpaceHome
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static, so the resources and the notice title are loaded once for all windows and can be
        /// used by the static ShowNoConnectionMask.
        /// </summary>
        private static readonly ResourceManager _stringResourceManager = new ResourceManager(typeof(Resources));
        private static readonly string _systemNotifyTitle = _stringResourceManager.GetString("SYSTEM_NOTICE");

        private CheckForUpdateService _checkForUpdateService;
        private NamedPipeService _namedPipeService;
        private ProductManager _productManager;
        private HomePage _homePage;
        private DeviceInfoPage _deviceInfoPage;

        private List<Product> _productList;

        public MainWindow()
        {
            InitializeComponent();
            Loaded += MainWindow_Loaded;
            // Caps the height at the primary screen's maximized height so the window does not grow
            // beyond it; MaximizeButton_Click applies the same cap again.
            MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;

            // The manager is held only in this local variable; the window depends on its
            // NetworkStatusChanged event for later connect and disconnect handling.
            NetworkManager networkManager = new NetworkManager();
            networkManager.NetworkStatusChanged += NetworkManager_NetworkStatusChanged;

            _homePage = new HomePage();
            _deviceInfoPage = new DeviceInfoPage();

            _namedPipeService = new NamedPipeService();
            _namedPipeService.Start();

            _productManager = ProductManager.Instance;
            // Read synchronously so listeners have a product list before the download in
            // MainWindow_Loaded finishes.
            _productList = _productManager.ReadLocalAppList();

            // 通知已获取Product List，执行对应显示逻辑
            EventHandlers.NotifyProductFetched(_productList);
            DataContext = this;
        }

        private void MainWindow_Init(object sender, EventArgs e)
        {
            string version = ApplicationManager.GetAppVersion();
            string systemModel = ApplicationManager.GetSystemModel();
            string systemLanguage = System.Globalization.CultureInfo.CurrentUICulture.Name;
            bool isDarkTheme = ThemeManager.IsDarkTheme();

            Logger.LogInfo("", "=====================================================");
            Logger.LogInfo("App version:", version);
            Logger.LogInfo("Device Model:", systemModel);
            Logger.LogInfo("Device Display Language:", systemLanguage);
            Logger.LogInfo("Device Theme:", isDarkTheme ? "Dark Theme" : "Light Theme");
            Logger.LogInfo("", "=====================================================");
        }

        private async void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // When offline, _productList keeps the local copy from the constructor, and that copy
            // is cached and announced below.
            if (NetworkManager.IsNetworkConnected)
            {
                // 重新下载Product信息
                _productList = await System.Threading.Tasks.Task.Run(() =>
                {
                    // Runs on the thread pool so the download does not block the UI thread, which
                    // resumes after the await.
                    return _productManager.DownloadLatestProductList();
                });

                Logger.LogInfo("", "Start checking udpate...");
                // 检查更新
                _checkForUpdateService = new CheckForUpdateService();
                _checkForUpdateService.Start();
            }
            else
            {
                Logger.LogInfo("", "No network so that skip check for udpate");
            }

            // Reached online or offline, so the cache write, the finished flag and the second
            // notification always happen once loading is done.
            CacheFileManager.SaveFile(_productList);
            ProductManager.IsDownloadedProductListFinished = true;

            // 通知已获取Product List，执行对应显示逻辑
            EventHandlers.NotifyProductFetched(_productList);
        }

        private void TestShowBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TestHideBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            NavigateTabContent();
        }

        private void NavigateTabContent()
        {
            if (HomeTab.IsSelected)
            {
                MainFrame.Navigate(_homePage);
            }
            else
            {
                MainFrame.Navigate(_deviceInfoPage);
            }
        }

        /// <summary>
        /// 监听网络状态变化
        /// </summary>
        private void NetworkManager_NetworkStatusChanged(object sender, NetworkStatusChangedEventArgs e)
        {
            if (e.IsNetworkAvailable)
            {
                Logger.LogInfo("", "Network connected");

                // Closes the shared dialog on reconnect; ShowNoConnectionMask shows its offline
                // notice through this same service.
                ContentDialogService.CloseDialog();
                // 之前无网络现有网路，需要手动check update
                if (_checkForUpdateService == null)
                {
                    _checkForUpdateService = new CheckForUpdateService();
                    _checkForUpdateService.Start();
                }
            }
            else
            {
                Logger.LogInfo("", "Network disconnected");
            }
        }

        /// <summary>
        /// 显示无网遮罩
        /// </summary>
        public static void ShowNoConnectionMask()
        {
            try
            {
                // Invoke moves the dialog work onto the UI thread, so this static method can be
                // called from any thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    string content = _stringResourceManager.GetString("OFFLINE_MSG");
                    ContentDialogService.ShowDialog(new NotificationMask(_systemNotifyTitle, content));
                });
            }
            catch(Exception ex)
            {
                // On failure any half-shown dialog is closed and the error is logged instead of
                // rethrown.
                ContentDialogService.CloseDialog();
                Logger.LogError("Failed to show NoConnectionMask", ex.ToString());
            }
        }

        /// <summary>
        /// 版本信息按钮点击响应
        /// </summary>
        private void InfoButton_Click(object sender, RoutedEventArgs e)
        {
            ContentDialogService.ShowDialog(new VersionInfoMask());
        }

        /// <summary>
        /// 窗口最小化
        /// </summary>
        private void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// 窗口最大化/还原
        /// </summary>
        private void MaximizeButton_Click(object sender, RoutedEventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                // The icon shows the action the next click will perform: a single square to
                // maximize, overlapping squares to restore.
                MaxSymbol.Symbol = SymbolRegular.Square48;
                WindowState = WindowState.Normal;
            }
            else
            {
                MaxSymbol.Symbol = SymbolRegular.SquareMultiple48;
                // Width is capped at 1920, so a 3840-wide virtual screen gives 1920 and a
                // 1366-wide screen keeps 1366.
                MaxWidth = (SystemParameters.VirtualScreenWidth > 1920) ? 1920 : SystemParameters.VirtualScreenWidth;
                MaxHeight = SystemParameters.MaximizedPrimaryScreenHeight;
                WindowState = WindowState.Maximized;
            }
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// 可通过穿透Title栏实现窗口拖动
        /// </summary>
        private void TitleBar_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // WPF's DragMove works only while the left mouse button is pressed, so other buttons
            // are ignored.
            if (e.ChangedButton == System.Windows.Input.MouseButton.Left)
            {
                DragMove();
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // The null-conditional call is needed because no update service exists if the network
            // never came up.
            _checkForUpdateService?.Stop();
        }
    }
}
