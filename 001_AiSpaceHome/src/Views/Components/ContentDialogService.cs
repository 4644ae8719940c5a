using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AiSpaceHome.Utilities;

namespace AiSpaceHome.Views.Components
{
    /// <summary>
    /// Shows one mask at a time over the main window's content. Both calls marshal to the UI
    /// thread, so they can be made from any thread.
    /// </summary>
    public static class ContentDialogService
    {
        private const string TAG = "[ContentDialogService]";

        private static Grid s_dialogHost;

        /// <summary>
        /// A mask already shown is replaced by the new one.
        /// </summary>
        public static void ShowDialog(UIElement mask)
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                CloseDialog();
                if (!(Application.Current.MainWindow?.Content is Grid rootGrid))
                {
                    Logger.LogError(TAG, "ShowDialog(), the main window has no root grid.");
                    return;
                }

                s_dialogHost = new Grid { Background = new SolidColorBrush(Color.FromArgb(0xCC, 0, 0, 0)) };
                Grid.SetRowSpan(s_dialogHost, Math.Max(1, rootGrid.RowDefinitions.Count));
                Grid.SetColumnSpan(s_dialogHost, Math.Max(1, rootGrid.ColumnDefinitions.Count));
                Panel.SetZIndex(s_dialogHost, int.MaxValue);
                s_dialogHost.Children.Add(mask);
                rootGrid.Children.Add(s_dialogHost);
            });
        }

        public static void CloseDialog()
        {
            Application.Current?.Dispatcher.Invoke(() =>
            {
                if (s_dialogHost == null) return;
                (s_dialogHost.Parent as Panel)?.Children.Remove(s_dialogHost);
                s_dialogHost.Children.Clear();
                s_dialogHost = null;
            });
        }
    }
}
