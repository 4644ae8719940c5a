/*
 * Shows fetched products in a list and redraws each row's right-hand column to match the product's
 * state. A list published through the static ProductFetched event becomes the ItemsSource, and the
 * page then subscribes to every product's PropertyChanged. Once row containers are generated, each
 * row gets an initial pass. Afterwards a State change rebuilds the row's hint, and a
 * DownloadProgressPercent change only rewrites the percentage. Rows are reached by searching their
 * visual tree for named elements such as "ItemGrid" and "CtaBtn".
 */
using AiSpaceHome.Models;
using AiSpaceHome.Properties.Langs;
using AiSpaceHome.Utilities;
using AiSpaceHome.Views.Components;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AiSpaceHome
{
    /// <summary>
    /// Interaction logic for DeviceInfoPage.xaml
    /// </summary>
    public partial class DeviceInfoPage : Page
    {
        /// <summary>
        /// Reads strings from the Resources class. The static fields below are looked up once, at
        /// type initialization, using the UI culture current at that moment.
        /// </summary>
        private static readonly ResourceManager _stringResourceManager = new ResourceManager(typeof(Resources));
        private static readonly string comingSoonBadgeTxt = _stringResourceManager.GetString("BADGE_COMING_SOON");
        private static readonly string incompatibleTxt = _stringResourceManager.GetString("CTA_BTN_CONTENT_4");
        private static readonly string installingTxt = _stringResourceManager.GetString("CTA_BTN_CONTENT_0");
        private static readonly string downloadingTxt = _stringResourceManager.GetString("CTA_BTN_CONTENT_3");
        /// <summary>
        /// This must be an absolute file path because the BitmapImage in the Installing case is
        /// built with UriKind.Absolute.
        /// </summary>
        private static readonly string LoadingIconPath =
            System.IO.Path.Combine(AppContext.BaseDirectory, "Assets", "Icons", "iconloading.gif");

        /// <summary>
        /// The name "DownloadingPercent" lets UpdateDownloadProgressText find this label again
        /// through FindVisualChild, so later progress changes edit it instead of adding another.
        /// </summary>
        private TextBlock CreatePercentTextBlock()
        {
            return new TextBlock
            {
                Name = "DownloadingPercent",
                Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#CCCCCC"),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 13,
                FontFamily = FontHelper.GlobalFontFamily
            };
        }
        public DeviceInfoPage()
        {
            InitializeComponent();
            // Makes XAML bindings on this page resolve against the page instance itself.
            DataContext = this;
            // Containers do not exist yet when ItemsSource is set, so rows are styled from this
            // event once generation finishes.
            ProductListView.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;

            EventHandlers.ProductFetched += EventHandlers_ProductFetched;
        }
        private void EventHandlers_ProductFetched(object sender, List<Product> e)
        {
            // Setting a new source regenerates the containers, which triggers the StatusChanged
            // pass for the new rows.
            ProductListView.ItemsSource = e;

            foreach (var product in e)
            {
                product.PropertyChanged += Product_PropertyChanged;
            }
        }
        private void Product_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender is Product product)
            {
                // ContainerFromItem returns null for a row that has not been realized. Changes to
                // such a row are skipped here and applied by the StatusChanged pass when its
                // container is generated.
                var container = ProductListView.ItemContainerGenerator.ContainerFromItem(product) as ListViewItem;

                switch (e.PropertyName)
                {
                    case "State":
                        if (container != null)
                        {
                            UpdateListItemUIByCTAState(container, product);
                        }
                        break;
                    case "DownloadProgressPercent":
                        if (container != null)
                        {
                            UpdateDownloadProgressText(container, product);
                        }
                        break;
                    default:
                        break;
                }
            }
        }
        private void UpdateDownloadProgressText(ListViewItem container, Product product)
        {
            var grid = FindVisualChild<Grid>(container, "ItemGrid");
            // Only a downloading row shows the percentage, so a late progress change does not stack
            // a downloading hint over another state's hint.
            if (grid == null || product.State != CTAState.Downloading) return;

            var percentage = FindVisualChild<TextBlock>(grid, "DownloadingPercent");
            // If no percent text exists yet, a downloading hint is added.
            if (percentage == null)
            {
                percentage = CreatePercentTextBlock();
                AddHintGrid(grid, downloadingTxt, percentage);
            }

            // For example, a progress of 42 displays as "42%".
            percentage.Text = $"{product.DownloadProgressPercent}%";
        }
        /// <summary>
        /// Clears the old hint, then sets the CTA button and adds a new hint for the current state.
        /// Hidden, rather than Collapsed, keeps the button's layout slot.
        /// </summary>
        private void UpdateListItemUIByCTAState(ListViewItem container, Product product)
        {
            var grid = FindVisualChild<Grid>(container, "ItemGrid");
            // A row with only one column has no column 1 to hold a hint, so it is left unchanged.
            if (grid == null || grid.ColumnDefinitions.Count <= 1) return;

            // 移除提示 grid
            RemoveHintGrid(grid);

            // The button survives RemoveHintGrid because that method skips CTAButton children.
            var ctaBtn = FindVisualChild<CTAButton>(grid, "CtaBtn");

            switch (product.State)
            {
                case CTAState.NotSupport:
                    if (ctaBtn != null) ctaBtn.Visibility = Visibility.Hidden;
                    // Shows the incompatible text with an AttentionButton that is given the
                    // product.
                    AddHintGrid(grid, incompatibleTxt, new AttentionButton(product)
                    {
                        Margin = new Thickness(12, 0, 0, 0),
                        VerticalAlignment = VerticalAlignment.Center
                    });
                    break;

                case CTAState.ComingSoon:
                    if (ctaBtn != null) ctaBtn.Visibility = Visibility.Hidden;
                    // Passing null gives a text-only hint, with no right margin on the text.
                    AddHintGrid(grid, comingSoonBadgeTxt, null);
                    break;

                case CTAState.Installing:
                    if (ctaBtn != null) ctaBtn.Visibility = Visibility.Hidden;
                    var gifContent = new Image
                    {
                        Width = 20,
                        Height = 20,
                        VerticalAlignment = VerticalAlignment.Center,
                        UseLayoutRounding = true,
                        SnapsToDevicePixels = true
                    };

                    var gifSource = new BitmapImage();
                    gifSource.BeginInit();
                    gifSource.UriSource = new Uri(LoadingIconPath, UriKind.Absolute);
                    gifSource.EndInit();
                    // WpfAnimatedGif drives the animation; a plain WPF Image would show only the
                    // first GIF frame.
                    WpfAnimatedGif.ImageBehavior.SetAnimatedSource(gifContent, gifSource);
                    AddHintGrid(grid, installingTxt, gifContent);
                    break;

                case CTAState.Downloading:
                    if (ctaBtn != null) ctaBtn.Visibility = Visibility.Hidden;
                    var percentage = CreatePercentTextBlock();
                    // Filled in now so the label is correct before the next progress change
                    // arrives.
                    percentage.Text = $"{product.DownloadProgressPercent}%";
                    AddHintGrid(grid, downloadingTxt, percentage);
                    break;

                case CTAState.Install:
                case CTAState.Launch:
                    if (ctaBtn != null)
                    {
                        // Moves the button into column 1 and adds it back if it is no longer among
                        // the grid's children.
                        ctaBtn.Visibility = Visibility.Visible;
                        Grid.SetColumn(ctaBtn, 1);
                        if (!grid.Children.Contains(ctaBtn))
                            grid.Children.Add(ctaBtn);
                    }
                    break;

                default:
                    // Any other state shows the button with no hint.
                    if (ctaBtn != null) ctaBtn.Visibility = Visibility.Visible;
                    break;
            }
        }
        /// <summary>
        /// Builds a right-aligned horizontal panel in column 1: the hint text, then the optional
        /// element. The text gets a 12-unit right gap only when an element follows it.
        /// RemoveHintGrid finds this panel by its column, not by its name.
        /// </summary>
        private void AddHintGrid(Grid grid, string hintText, FrameworkElement rightElement)
        {
            var panel = new StackPanel
            {
                Name = "HintPanel",
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
            };

            var textBlock = new TextBlock
            {
                Text = hintText,
                Foreground = (System.Windows.Media.Brush)new System.Windows.Media.BrushConverter().ConvertFrom("#CCCCCC"),
                VerticalAlignment = VerticalAlignment.Center,
                FontSize = 13,
                FontFamily = FontHelper.GlobalFontFamily,
                Margin = new Thickness(0, 0, rightElement != null ? 12 : 0, 0)
            };

            panel.Children.Add(textBlock);
            if (rightElement != null)
                panel.Children.Add(rightElement);

            Grid.SetColumn(panel, 1);
            grid.Children.Add(panel);
        }
        /// <summary>
        /// Treats the first non-CTAButton child in column 1 as the hint and removes only that
        /// child. Every state update calls this before adding its single panel, so one removal
        /// clears the previous hint.
        /// </summary>
        private void RemoveHintGrid(Grid grid)
        {
            UIElement toRemove = null;
            foreach (UIElement child in grid.Children)
            {
                if (Grid.GetColumn(child) == 1 && !(child is CTAButton))
                {
                    toRemove = child;
                    break;
                }
            }
            // Removing after the loop avoids changing Children while it is being enumerated.
            if (toRemove != null)
                grid.Children.Remove(toRemove);
        }
        /// <summary>
        /// Runs once the generator reports ContainersGenerated. For each product row it hides the
        /// button unless the state is Install or Launch, fills the localized subtitle, and then
        /// applies the full state update to rows that have a hint column.
        /// </summary>
        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            var generator = sender as ItemContainerGenerator;
            if (generator != null && generator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                foreach (var item in generator.Items)
                {
                    var product = item as Product;
                    if (product != null)
                    {
                        var container = generator.ContainerFromItem(item) as ListViewItem;
                        if (container != null)
                        {
                            var textBlock = FindVisualChild<TextBlock>(container, "SubtitleTextBlock");
                            var ctaBtn = FindVisualChild<CTAButton>(container, "CtaBtn");
                            // For example, Downloading gives true and hides the button, while
                            // Launch gives false and leaves it as it is.
                            bool shouldHideBtn = product.State != CTAState.Launch && product.State != CTAState.Install;
                            if (ctaBtn != null && shouldHideBtn)
                                ctaBtn.Visibility = Visibility.Hidden;

                            if (textBlock != null)
                                textBlock.Text = product.LocalizedSubtitle;

                            var grid = FindVisualChild<Grid>(container, "ItemGrid");
                            if (grid != null && grid.ColumnDefinitions.Count > 1)
                            {
                                UpdateListItemUIByCTAState(container, product);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Depth-first, pre-order search of the visual tree that returns the first element of type
        /// T with the given Name, or null if none is found. Only elements already in the visual
        /// tree can be found.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent, string name)
            where T : FrameworkElement
        {
            for (int i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = System.Windows.Media.VisualTreeHelper.GetChild(parent, i);
                if (child is T element && element.Name == name)
                    return element;

                var foundChild = FindVisualChild<T>(child, name);
                if (foundChild != null)
                    return foundChild;
            }
            return null;
        }
    }
}
