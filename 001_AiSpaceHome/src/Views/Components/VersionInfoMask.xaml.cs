using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace AiSpaceHome.Views.Components
{
    public partial class VersionInfoMask : UserControl
    {
        private Window _mainWindow;

        public VersionInfoMask()
        {
            InitializeComponent();
            _mainWindow = Application.Current.MainWindow;
            // Shown as the VERSION resource, two spaces, then the version string.
            txtVersion.Text =Properties.Langs.Resources.VERSION + "  " + GetAppVersion();
            UpdateSize();
            _mainWindow.SizeChanged += MainWindow_SizeChanged;
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSize();
        }

        private void UpdateSize()
        {
            VersionInfoBlock.Width = _mainWindow.ActualWidth;
            VersionInfoBlock.Height = _mainWindow.ActualHeight;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.SizeChanged -= MainWindow_SizeChanged;
            ContentDialogService.CloseDialog();
        }
        private string GetAppVersion()
        {
            // 获取程序集版本号（对应 <Version> 字段）
            Version version = Assembly.GetExecutingAssembly().GetName().Version;

            // 将版本号格式化为 x.y.z 去掉最后一位修订号
            return $"{version.Major}.{version.Minor:D2}.{version.Build}";
        }
    }
}
