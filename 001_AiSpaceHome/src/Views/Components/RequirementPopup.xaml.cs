/*
 * Fills a dialog with requirement rows for one product, each row an icon for pass or fail beside
 * wrapped text. The popup matches the main window's size and follows its resizes until the close
 * button detaches the handler and closes the dialog through ContentDialogService.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using AiSpaceHome.Models;
using AiSpaceHome.Utilities;

namespace AiSpaceHome.Views.Components
{
    public partial class RequirementPopup : UserControl
    {
        private static readonly string ValidIconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "Icons", "iconcheck@2x.png");
        private static readonly string InvalidIconPath = Path.Combine(AppContext.BaseDirectory, "Assets", "Icons", "icondismiss@2x.png");
        private Window _mainWindow;

        public RequirementPopup(Product product)
        {
            InitializeComponent();
            _mainWindow = Application.Current.MainWindow;
            UpdateSize();
            // The subscription lets the main window hold a reference to this popup, so
            // CloseBtn_Click removes it before closing.
            _mainWindow.SizeChanged += MainWindow_SizeChanged;

            // A missing or empty whitelist falls back to a single GPU row. Otherwise a row appears
            // only when the whitelist check fails, and a passing check leaves the list empty.
            if(product.systemRequirement.Whitelist == null || product.systemRequirement.Whitelist.Count == 0)
            {
                AddRequirementItem(product.IsGPUValid, product.GPUMinimum + " or above.");
                return;
            }

            if (!product.IsWhiteListValid)
            {
                AddRequirementItem(product.IsWhiteListValid, product.WhiteListInValidTxt ?? "");
            }
        }

        private void AddRequirementItem(bool isValid, string result)
        {
            // 创建Grid容器
            var gridContainer = new Grid
            {
                Width = 272, // 添加固定宽度
                Margin = new Thickness(0, 0, 0, 8)
            };

            // 创建StackPanel
            var stackPanel = new StackPanel { Orientation = Orientation.Horizontal };

            // 创建图标
            var iconImage = new Image
            {
                Width = 20,
                Height = 20,
                Margin = new Thickness(0, 0, 12, 0),
                VerticalAlignment = VerticalAlignment.Top
            };

            // 设置图标图片
            string iconPath = isValid ? ValidIconPath : InvalidIconPath;
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri(iconPath, UriKind.Absolute);
                // OnLoad reads the whole image at EndInit, so the file is not held open. If
                // loading fails, the row is still added without an icon.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();
                iconImage.Source = bitmap;
            }
            catch (Exception ex)
            {
                Logger.LogInfo(": ", "Error loading image: " + ex.Message);
            }

            // 创建文本
            var textBlock = new TextBlock
            {
                Width = 240, // 添加固定宽度
                MaxHeight = 106,
                Text = result ?? "",
                LineHeight = 16,
                FontFamily = FontHelper.GlobalFontFamily,
                Foreground = (System.Windows.Media.Brush)FindResource("Foreground"),
                TextWrapping = TextWrapping.Wrap, // 自动换行
                TextTrimming = TextTrimming.WordEllipsis // 超出文本省略
            };

            // 组合控件
            stackPanel.Children.Add(iconImage);
            // The widths add up: a 20 px icon, a 12 px margin and 240 px of text make the 272 px
            // container. A MaxHeight of 106 with a LineHeight of 16 allows six full lines before
            // word ellipsis.
            stackPanel.Children.Add(textBlock);
            gridContainer.Children.Add(stackPanel);
            RequirementsStackPanel.Children.Add(gridContainer);
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateSize();
        }

        private void UpdateSize()
        {
            RequirementPopupSec.Width = _mainWindow.ActualWidth;
            RequirementPopupSec.Height = _mainWindow.ActualHeight;
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            _mainWindow.SizeChanged -= MainWindow_SizeChanged;
            ContentDialogService.CloseDialog();
        }
    }
}
