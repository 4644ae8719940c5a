using System.Windows;
using AiSpaceHome.Utilities;
using Langs = AiSpaceHome.Properties.Langs.Resources;

namespace AiSpaceHome.Views.Components
{
    /// <summary>
    /// Interaction logic for CheckUpdateMask.xaml
    /// </summary>
    public partial class CheckUpdateMask : Window
    {
        private const string TAG = "[CheckUpdateMask]";

        private readonly string _downloadUrl;

        /// <summary>
        /// A forced update offers no way to put it off. The main window owns the notice, so it
        /// closes with the launcher.
        /// </summary>
        public CheckUpdateMask(string downloadUrl, bool isForce)
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            _downloadUrl = downloadUrl;
            Title = Langs.APP_TITLE;
            MessageText.Text = Langs.NEW_VERSION_AVAILABLE;
            UpdateNowButton.Content = Langs.UPDATE_NOW;
            RemindLaterButton.Content = Langs.REMIND_ME_LATER;
            RemindLaterButton.Visibility = isForce ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// The updater closes this app once its download is done, so the notice stays until then.
        /// </summary>
        private void UpdateNowButton_Click(object sender, RoutedEventArgs e)
        {
            Logger.LogInfo(TAG, $"UpdateNowButton_Click(), url: {_downloadUrl}");
            ApplicationManager.LaunchUpdater(_downloadUrl);
            MessageText.Text = Langs.DOWNLOADING_NOTIFY;
            ButtonPanel.Visibility = Visibility.Collapsed;
        }

        private void RemindLaterButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
