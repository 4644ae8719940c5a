/*
 * Shows the localized version label and the application version in a mask sized to the main
 * window. The mask follows window resizes until its close button detaches the handler and closes
 * the dialog.
 */
using System.Windows;
using System.Windows.Controls;
using AiSpaceHome.Utilities;

namespace AiSpaceHome.Views.Components
{
    public partial class VersionInfoMask : UserControl
    {
        private Window _mainWindow;

        public VersionInfoMask()
        {
            InitializeComponent();
            _mainWindow = Application.Current.MainWindow;
            txtVersion.Text =Properties.Langs.Resources.VERSION + "  " + ApplicationManager.GetAppVersion();
            UpdateSize();
            // Detached in CloseBtn_Click so the main window stops referencing this mask.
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
    }
}
