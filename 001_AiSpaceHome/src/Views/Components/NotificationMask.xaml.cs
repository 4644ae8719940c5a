using System.Windows;
using System.Windows.Controls;

namespace AiSpaceHome.Views.Components
{
    /// <summary>
    /// Interaction logic for NotificationMask.xaml
    /// </summary>
    public partial class NotificationMask : UserControl
    {
        public NotificationMask(string title, string message)
        {
            InitializeComponent();
            TitleText.Text = title;
            MessageText.Text = message;
            OkButton.Content = Properties.Langs.Resources.OK;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            ContentDialogService.CloseDialog();
        }
    }
}
