/*
 * Shows one product as a banner: title, localized description, a coming-soon badge, and a
 * background picked by the product's BgStyle. The root grid is resized on each SizeChanged to a
 * clamped width and fixed aspect ratio. The close button detaches that handler and closes the
 * dialog through ContentDialogService.
 */
using System;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AiSpaceHome.Models;
using AiSpaceHome.ViewModels;
using Wpf.Ui.Controls;

namespace AiSpaceHome.Views.Components
{
    /// <summary>
    /// Interaction logic for ProductSliderMask.xaml
    /// </summary>
    public partial class ProductSliderMask : UserControl
    {
        private const double MinSliderWidth = 1080;
        /// <summary>
        /// Width divided by height, so 1080 wide gives 330 high.
        /// </summary>
        private const double AspectRatio = 3.272727272727273;

        private static readonly ResourceManager _stringResourceManager = new ResourceManager(typeof(AiSpaceHome.Properties.Langs.Resources));
        private static readonly string comingSoonBadgeTxt = _stringResourceManager.GetString("BADGE_COMING_SOON");

        public ProductSliderMask(Product product)
        {
            InitializeComponent();
            SetupUI(product);
            SizeChanged += Slider_SizeChanged;
        }
        private void Slider_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width is clamped to 1080–1120: a 900-wide control gives 1080 by 330, a 1200-wide one
            // gives 1120 by about 342.2.
            var finalWidth = Math.Min(1120, Math.Max(MinSliderWidth, e.NewSize.Width));
            var finalHeight = finalWidth / AspectRatio;

            RootGrid.Width = finalWidth;
            RootGrid.Height = finalHeight;
        }
        private void SetupUI(Product product)
        {
            var isComingSoon = product.State == CTAState.ComingSoon;
            DataContext = product;
            SliderTitle.Text = product.Name;
            SliderDescription.Text = product.LocalizedDescription;
            // Badge text is always set; only its visibility depends on the ComingSoon state.
            SliderBadge.Text = comingSoonBadgeTxt;
            SliderBadge.Visibility = isComingSoon ? Visibility.Visible : Visibility.Collapsed;
            // Any other BgStyle leaves the background as defined in XAML.
            switch (product.BgStyle)
            {
                case BgStyle.ColorStyle:
                    // Style1BgColor must be a string ColorConverter accepts, such as "#FF0000", or
                    // this throws.
                    Color color = (Color)ColorConverter.ConvertFromString(product.Style1BgColor);
                    ThemeManager.UpdateBgGradientBrush(this, "Background", nameof(SliderBackground), color);
                    break;
                case BgStyle.SkinStyle:
                    ThemeManager.SetBgImage(this, nameof(SliderBackground), product.SkinImage);
                    break;
                case BgStyle.DefaultSkinStyle:
                    string imgPath = "pack://application:,,,/AiSpaceHome;component/../../Assets/Mask Group 9.png";
                    ThemeManager.SetBgImage(this, nameof(SliderBackground), imgPath);
                    break;
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Detached first so resizing stops driving the grid once the dialog is closed.
            SizeChanged -= Slider_SizeChanged;
            ContentDialogService.CloseDialog();
        }

    }
}
