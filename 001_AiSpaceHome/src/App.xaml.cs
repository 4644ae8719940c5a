using System.Windows;
using AiSpaceHome.ViewModels;

namespace DormeRex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The theme is loaded before StartupUri creates the main window, so the window's
        /// resource lookups find it.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ThemeManager.SetAppTheme();
        }
    }
}
