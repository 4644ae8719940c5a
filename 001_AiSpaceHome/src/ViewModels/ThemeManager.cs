using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Win32;

namespace AiSpaceHome.ViewModels
{
    public static class ThemeManager
    {
        // Registry path and value for Windows theme
        private const string RegistryKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";
        private const string RegistryValueName = "AppsUseLightTheme";

        // Set app theme based on system preference
        public static void SetAppTheme()
        {
            // Determine theme using system preference
            var themeUri = new Uri(IsDarkTheme() ? "Styles/DarkTheme.xaml" : "Styles/LightTheme.xaml", UriKind.Relative);
            ChangeTheme(themeUri);
        }




        // Check if the system is in dark theme by reading the registry
        public static bool IsDarkTheme()
        {
            try
            {
                using (var key = Registry.CurrentUser.OpenSubKey(RegistryKeyPath))
                {
                    if (key == null)
                        return false; // Default to light theme if registry key is missing

                    var value = key.GetValue(RegistryValueName);
                    if (value == null)
                        return false; // Default to light theme if value is missing

                    return (int)value == 0; // 0 means dark theme in this context
                }
            }
            catch (Exception)
            {
                return true; // Default to dark theme on exception
            }
        }

        // Change the application theme by replacing merged dictionaries
        public static void ChangeTheme(Uri themeUri)
        {
            if (themeUri == null)
            {
                throw new ArgumentNullException(nameof(themeUri));
            }

            var newTheme = new ResourceDictionary { Source = themeUri };
            Application.Current.Resources.Clear(); // Clear all current resources
            Application.Current.Resources.MergedDictionaries.Add(newTheme); // Add the new theme

        }

       
        // 更新背景渐变色
        public static void UpdateBgGradientBrush(FrameworkElement element, string resourceKey, string borderName, Color startColor)
        {
            try
            {
                // 获取 #212121 颜色并转换为 Color 类型
                Color endColor = (Color)ColorConverter.ConvertFromString("#212121");

                // 查找名为 borderName 的 Border 控件
                if (!(element.FindName(borderName) is Border border))
                {
                    throw new ArgumentException($"Border with name '{borderName}' not found.");
                }

                // 创建一个 LinearGradientBrush
                var gradientBrush = new LinearGradientBrush
                {
                    StartPoint = new System.Windows.Point(0, 1),
                    EndPoint = new System.Windows.Point(1, 0)
                };

                // 定义渐变颜色和偏移量
                gradientBrush.GradientStops.Add(new GradientStop(startColor, 0.0));
                gradientBrush.GradientStops.Add(new GradientStop(endColor, 1.0));

                // 更新 Border 控件的背景
                border.Background = gradientBrush;

                // 如果有 resourceKey，也更新资源
                if (!string.IsNullOrEmpty(resourceKey))
                {
                    element.Resources[resourceKey] = gradientBrush;
                }
            }
            catch (Exception)
            {
            }
        }

        public static void SetBgImage(FrameworkElement element, string borderName, String imgURI)
        {
            if (element == null) return;

            // 获取 Border 控件
            if (!(element.FindName(borderName) is Border border))
            {
                return;
            }

            if(String.IsNullOrEmpty(imgURI))
            {
                border.Background = null;
                return;

            }

            try
            {
                //1. 加载图片
                var imageSource = new BitmapImage();
                imageSource.BeginInit();
                imageSource.UriSource = new Uri(imgURI, UriKind.RelativeOrAbsolute);
                imageSource.CacheOption = BitmapCacheOption.OnLoad;
                imageSource.EndInit();

                //2. 创建透明背景的ImageBrush
                var imageBrush = new ImageBrush
                {
                    ImageSource = imageSource,
                    Stretch = Stretch.UniformToFill // 保持比例并填充
                };

                // 设置Border背景为带透明度的ImageBrush
                border.Background = imageBrush;

                //3. 设置圆角剪辑
                UpdateBorderClip(border);
            }
            catch (Exception)
            {
                
            }
        }

         private static void UpdateBorderClip(Border border)
        {
            // 创建圆角剪辑几何形状
            var clipGeometry = new RectangleGeometry
            {
                RadiusX = border.CornerRadius.TopLeft,
                RadiusY = border.CornerRadius.TopLeft,
                Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight)
            };

            border.Clip = clipGeometry;

            // 监听Border大小变化
            border.SizeChanged -= Border_SizeChanged;
            border.SizeChanged += Border_SizeChanged;
        }

        private static void Border_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (sender is Border border && border.Clip is RectangleGeometry clipGeometry)
            {
                // 更新剪辑几何形状的大小
                clipGeometry.Rect = new Rect(0, 0, border.ActualWidth, border.ActualHeight);
            }
        }

    }
}
