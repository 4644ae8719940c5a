/*
 * Runs a rotating product banner. Assigning ProductList filters and sorts the products and passes
 * them to UpdateBannerContent, which rebinds the tab control and the pips list on the UI thread
 * and tries to keep the current selection. A 7-second DispatcherTimer drives AutoChangeTabs, which
 * fades the banner out, moves to the next product with wrap-around, refreshes the background and
 * fades back in. Pointer enter and leave show or hide the button layer and stop or start the
 * timer, and the arrow buttons step manually. Every selection change is copied into the
 * CurrentIndex dependency property, whose callback repaints the pips, while UpdateCurrentItemBg
 * sets the background from the product's BgStyle and updates the badge later at Render priority.
 */
using AiSpaceHome.Models;
using AiSpaceHome.Utilities;
using AiSpaceHome.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace AiSpaceHome.Views.Components
{
    public partial class CarouselView : UserControl, INotifyPropertyChanged
    {
        // global resources
        static readonly private System.Resources.ResourceManager _stringResourceManager = new(typeof(Properties.Langs.Resources));
        /// <summary>
        /// Read once for all instances from the localized string resources, and it is the only text
        /// ever put on the badge.
        /// </summary>
        static readonly private string? comingSoonBadgeTxt = _stringResourceManager.GetString("BADGE_COMING_SOON");

        // products
        private List<Product> _carouselProducts;
        /// <summary>
        /// The getter returns the filtered list, not the list that was assigned.
        /// </summary>
        public List<Product> ProductList
        {
            get => _carouselProducts;
            set
            {
                // For example, sequences {3, 0, 1} keep only 3 and 1, ordered 1 then 3, so
                // products with zero or negative FocusSequence are never shown.
                _carouselProducts = value.Where(p => p.FocusSequence > 0).OrderBy(p => p.FocusSequence).ToList();
                UpdateBannerContent(_carouselProducts);
            }
        }

        /// <summary>
        /// Holds the list last bound to the controls, so that a content-equal list arriving again
        /// can skip rebinding.
        /// </summary>
        private List<Product> _currentBannerProducts;
        private DispatcherTimer timer;

        public void UpdateBannerContent(List<Product> products)
        {
            // The work is queued on the application dispatcher, so the setter may be called from
            // any thread, but binding happens after the setter has returned.
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // SequenceEqual compares items in order with Product's own equality. Because the
                // constructor starts this as an empty list, assigning an empty ProductList is
                // skipped too.
                if (_currentBannerProducts == null || !products.SequenceEqual(_currentBannerProducts))
                {
                    // The selection is read before ItemsSource is replaced so it can be restored
                    // after the rebind.
                    int currentIndex = CarouselTabControl.SelectedIndex;
                    Product currentItem = CarouselTabControl.SelectedItem as Product;

                    _currentBannerProducts = products;
                    CarouselTabControl.ItemsSource = _currentBannerProducts;
                    PipsPaper.ItemsSource = _currentBannerProducts;

                    // Restores the same product if it is still present, otherwise the same
                    // position if it is in range, otherwise the first item. For example, if the
                    // old index was 4 and the new list has 3 items without the old product, the
                    // index becomes 0.
                    if (currentItem != null && _currentBannerProducts.Contains(currentItem))
                    {
                        CarouselTabControl.SelectedItem = currentItem;
                    }
                    else if (currentIndex >= 0 && currentIndex < _currentBannerProducts.Count)
                    {
                        CarouselTabControl.SelectedIndex = currentIndex;
                    }
                    else if (_currentBannerProducts.Count > 0)
                    {
                        CarouselTabControl.SelectedIndex = 0;
                    }

                    // Loaded priority lets the new item containers be generated first, so the pips
                    // and template parts being painted exist.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
                    {
                        UpdateCurrentItemBg();
                        UpdatePipsPaper(CarouselTabControl.SelectedIndex);
                    }));
                    // 通知ProductList屬性已改變
                    OnPropertyChanged(nameof(ProductList));
                }
            });
        }

        /// <summary>
        /// Mirrors the tab selection and is set from TabControl_SelectionChanged. Setting it does
        /// not change the tab selection in this class.
        /// </summary>
        public int CurrentIndex
        {
            get => (int)GetValue(CurrentIndexProperty);
            set => SetValue(CurrentIndexProperty, value);
        }

        public static readonly DependencyProperty CurrentIndexProperty =
            DependencyProperty.Register("CurrentIndex", typeof(int), typeof(CarouselView),
                new PropertyMetadata(0, OnCurrentIndexChanged));

        /// <summary>
        /// Dependency property callbacks fire only when the value actually changes, so the
        /// constructor's assignment of the default 0 does not repaint the pips.
        /// </summary>
        private static void OnCurrentIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CarouselView carousel)
            {
                carousel.UpdatePipsPaper((int)e.NewValue);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The timer is created here but is started only by Loaded, by the fade-in step and by
        /// HideBtnLayer.
        /// </summary>
        public CarouselView()
        {
            InitializeComponent();
            this.SizeChanged += CarouselView_SizeChanged;
            _currentBannerProducts = new List<Product>();

            this.Loaded += CarouselView_Loaded; // 在元件完成載入後才啟動計時器，確保資源已就緒
            // Loaded starts the timer again when the view comes back.
            this.Unloaded += (s, e) => timer.Stop();

            // 初始化计时器
            timer = new DispatcherTimer();
            // Also sets how long each product stays on screen between fades.
            timer.Interval = TimeSpan.FromSeconds(7); // 设置为7秒切换一次
            timer.Tick += AutoChangeTabs;

            CurrentIndex = 0;
            // Selects the first tab before any products are bound.
            CarouselTabControl.SelectedIndex = 0;
        }

        /// <summary>
        /// This can run again when the view is re-attached, which restarts the timer that Unloaded
        /// stopped.
        /// </summary>
        private void CarouselView_Loaded(object sender, RoutedEventArgs e)
        {
            // 初始化時顯示第一個 item bg
            UpdateCurrentItemBg();

            // 初始化時取得 pips paper 分數展示
            UpdatePipsPaper(CurrentIndex);

            // 啟動 timer
            timer.Start();
        }

        /// <summary>
        /// Any exception, for example an unparsable Style1BgColor string in ColorStyle, falls into
        /// the catch, which logs it and applies the same fixed color gradient as DefaultStyle. A
        /// BgStyle value that matches no case leaves the background unchanged.
        /// </summary>
        private void UpdateBackground(Product product)
        {
            try
            {
                switch (product.BgStyle)
                {
                    case BgStyle.ColorStyle:
                        var bgColor = (Color)ColorConverter.ConvertFromString(product.Style1BgColor);
                        ThemeManager.UpdateBgGradientBrush(
                           this.BannerMainBorder,
                           "TabControlBackground",
                           "BannerMainBorder",
                           bgColor);
                        break;
                    case BgStyle.SkinStyle:
                        ThemeManager.SetBgImage(this.BannerMainBorder, "BannerMainBorder", product.SkinImage);
                        break;
                    case BgStyle.DefaultSkinStyle:
                        string defaultImagePath = $"pack://application:,,,/AiSpaceHome;component/../../Assets/Mask Group 9.png";
                        ThemeManager.SetBgImage(this.BannerMainBorder, "BannerMainBorder", defaultImagePath);
                        break;
                    case BgStyle.DefaultStyle:
                        // 暫時統一使用該色碼
                        var bgColor2 = (Color)ColorConverter.ConvertFromString("#747474");
                        ThemeManager.UpdateBgGradientBrush(
                           this.BannerMainBorder,
                           "TabControlBackground",    
                           "BannerMainBorder",
                           bgColor2);
                        break;
                }
            }
            catch (Exception ex)
            {
                Logger.LogException($"Banner set style error:", ex);
                // 當發生任何錯誤時，將 DefaultStyle 背景利用該色碼
                var bgColor2 = (Color)ColorConverter.ConvertFromString("#747474");
                ThemeManager.UpdateBgGradientBrush(
               this.BannerMainBorder,
               "TabControlBackground",
               "BannerMainBorder",
               bgColor2);
            }
        }
        /// <summary>
        /// A ComingSoon product shows the badge and hides the CTA button, and any other state does
        /// the reverse. Nothing changes if the first ContentPresenter found has no template or
        /// either named element is missing.
        /// </summary>
        private void UpdateBannerBadge(Product product)
        {
            if (product != null)
            {
                bool isComingSoon = product.State == CTAState.ComingSoon;
                Visibility badgeVisibility = isComingSoon ? Visibility.Visible : Visibility.Collapsed;
                Visibility ctaBtnVisibility = isComingSoon ? Visibility.Collapsed : Visibility.Visible;
                var container = FindVisualChild<ContentPresenter>(CarouselTabControl);
                if (container?.ContentTemplate != null)
                {
                    var badge = container.ContentTemplate.FindName("BannerBadge", container) as BadgeLabel;
                    var btn = container.ContentTemplate.FindName("CtaBtn", container) as CTAButton;
                    if (badge != null && btn != null)
                    {
                        badge.Text = comingSoonBadgeTxt;
                        badge.Visibility = badgeVisibility;
                        btn.Visibility = ctaBtnVisibility;
                    }
                }
            }
        }

        /// <summary>
        /// The width is clamped to 1128..1900 and the height is kept at width/3.45. For example, a
        /// 1000-wide window gives 1128 × about 327, and a 2400-wide window gives 1900 × about 551.
        /// </summary>
        private void CarouselView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = ContentGrid.ActualWidth;
            double winWidth = e.NewSize.Width;
            winWidth = Math.Max(1128, Math.Min(winWidth, 1900));

            ContentGrid.Width = winWidth;
            ContentGrid.Height = winWidth / 3.45;
        }

        /// <summary>
        /// The timer stops for the whole fade so ticks cannot stack. Removing the handler before
        /// adding it keeps exactly one subscription on the storyboard across ticks.
        /// </summary>
        private void AutoChangeTabs(object sender, EventArgs e)
        {
            if (_carouselProducts == null || _carouselProducts.Count == 0) return;

            Storyboard outStoryboard = (Storyboard)this.FindResource("FadeOutStoryboard");
            outStoryboard.Completed -= OnOutStoryboardCompleted;
            outStoryboard.Completed += OnOutStoryboardCompleted;
            // 停止 timer
            timer.Stop();
            outStoryboard.Begin(this.CarouselTabControl);
        }
        private void OnOutStoryboardCompleted(object sender, EventArgs e)
        {
            if (_carouselProducts == null || _carouselProducts.Count == 0) return;

            Storyboard inStoryboard = (Storyboard)this.FindResource("FadeInStoryboard");

            // Advances with wrap-around. With 3 products, index 2 goes back to 0.
            if (CarouselTabControl.SelectedIndex < _carouselProducts.Count - 1)
            {
                CarouselTabControl.SelectedIndex++;
            }
            else
            {
                CarouselTabControl.SelectedIndex = 0;
            }

            // update current bg
            UpdateCurrentItemBg();

            // The fade-in begins only after the new selection and background are set, so the new
            // product fades in rather than the old one.
            inStoryboard.Begin(this.CarouselTabControl);
            // 啟動 timer, unless the pointer came onto the banner during the fade; leaving it
            // starts the timer then.
            if (ButtonLayer.Visibility != Visibility.Visible) timer.Start();
        }

        /// <summary>
        /// Does nothing when no Product is selected. The background changes at once, and the badge
        /// waits for Render priority so the newly selected content's template can be realized
        /// first.
        /// </summary>
        private void UpdateCurrentItemBg()
        {
            var selectedItem = CarouselTabControl.SelectedItem;
            if (selectedItem is Product selectedProduct && BannerMainBorder != null)
            {
                // 立即更新背景
                UpdateBackground(selectedProduct);
                // 使用 Dispatcher 確保在渲染週期中更新其他 UI 元素
                this.Dispatcher.InvokeAsync(() =>
                {
                    UpdateBannerBadge(selectedProduct);
                }, DispatcherPriority.Render);
            }
        }

        private void StartAutoTick()
        {
            timer.Start();
        }
        private void StopAutoShow()
        {
            timer.Stop();
        }

        /// <summary>
        /// Hovering pauses the rotation while the arrow buttons are visible.
        /// </summary>
        private void ShowBtnLayer(object sender, MouseEventArgs e)
        {
            ButtonLayer.Visibility = Visibility.Visible;
            StopAutoShow();
        }
        /// <summary>
        /// Leaving the banner hides the arrows and resumes rotation.
        /// </summary>
        private void HideBtnLayer(object sender, MouseEventArgs e)
        {
            ButtonLayer.Visibility = Visibility.Collapsed;
            StartAutoTick();
        }
        /// <summary>
        /// The timer stays stopped afterwards and is restarted by HideBtnLayer when the pointer
        /// leaves. Index 0 wraps to the last item, and with no items this sets -1, which means no
        /// selection.
        /// </summary>
        private void BannerLeftBtn_Click(object sender, RoutedEventArgs e)
        {
            // 停止計時器的運行
            timer.Stop();

            // 如果 CarouselTabControl 的 SelectedIndex 大於 0，則向左切換
            if (CarouselTabControl.SelectedIndex > 0)
            {
                CarouselTabControl.SelectedIndex--;
            }
            else
            {
                CarouselTabControl.SelectedIndex = CarouselTabControl.Items.Count - 1;
            }

            UpdateCurrentItemBg();
        }

        /// <summary>
        /// Mirrors the left button: the last index wraps to 0, and the timer stays stopped until
        /// the pointer leaves.
        /// </summary>
        private void BannerRightBtn_Click(object sender, RoutedEventArgs e)
        {
            // 停止計時器的運行
            timer.Stop();

            if (CarouselTabControl.SelectedIndex < CarouselTabControl.Items.Count - 1)
            {
                CarouselTabControl.SelectedIndex++;
            }
            else
            {
                CarouselTabControl.SelectedIndex = 0;
            }

            UpdateCurrentItemBg();
        }

        /// <summary>
        /// Runs for every selection change, including those made by the timer and the arrows, and
        /// keeps CurrentIndex and the pips in step with the selection.
        /// </summary>
        private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CurrentIndex = CarouselTabControl.SelectedIndex;
            UpdateCurrentItemBg();
        }

        /// <summary>
        /// ContainerFromIndex gives null for containers not yet generated, so those pips are
        /// skipped. With selectedIndex -1 every pip is painted gray. Errors are logged, not thrown.
        /// </summary>
        private void UpdatePipsPaper(int selectedIndex)
        {
            try
            {
                for (int i = 0; i < PipsPaper.Items.Count; i++)
                {
                    if (PipsPaper.ItemContainerGenerator.ContainerFromIndex(i) is FrameworkElement container)
                    {
                        var ellipse = FindVisualChild<Ellipse>(container);
                        if (ellipse != null)
                        {
                            ellipse.Fill = i == selectedIndex ? Brushes.White : Brushes.Gray;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogError(string.Empty, $"{ex.Message}", "UpdatePipsPaper");
            }
        }

        /// <summary>
        /// Searches depth-first in child order and returns the first match, which may be deep under
        /// an earlier sibling, or null if none is found.
        /// </summary>
        private T FindVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                {
                    return match;
                }
                else
                {
                    T childOfChild = FindVisualChild<T>(child);
                    if (childOfChild != null)
                    {
                        return childOfChild;
                    }
                }
            }
            return null;
        }
    }
}
