/*
 * Shows a button whose text and enabled state follow the State of the Product it is given, and
 * acts on that state when clicked. Assigning Product moves the PropertyChanged subscription from
 * the old product to the new one and refreshes the display, and later State changes refresh it
 * again. Clicks are throttled to one per second before they are dispatched to ProductManager or
 * the main window.
 */
using DormeRex;
using System;
using System.IO;
using AiSpaceHome.Models;
using AiSpaceHome.Utilities;
using System.Windows;
using System.Windows.Controls;
using AiSpaceHome.ViewModels;
using System.Resources;
using AiSpaceHome.Properties.Langs;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace AiSpaceHome.Views.Components
{
  public partial class CTAButton : Button
  {
    private const string TAG = "[CTAButton]";
    private readonly ProductManager ProductManager = ProductManager.Instance;
    /// <summary>
    /// Starts at MinValue so the first click always passes the interval check in OnClick; only
    /// accepted clicks update it.
    /// </summary>
    private DateTime _lastClickTime = DateTime.MinValue;
    private const int _clickDelay = 1000;//预设 1 秒的点击间隔

    public static readonly DependencyProperty ProductProperty =
      DependencyProperty.Register(
        "Product",
        typeof(Product),
        typeof(CTAButton),
        new PropertyMetadata(null, OnProductChanged));

    public CTAButton()
    {
      InitializeComponent();
    }

    private static void OnProductChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      var btn = (CTAButton)d;
      // Attaches to the new product, refreshes the display, and only then detaches from the old
      // one; either value may be null, which the helpers skip.
      btn.SubscribeToProductStateChanges(e.NewValue as Product);
      btn.UpdateButtonState();
      btn.UnsubscribeFromProductStateChanges(e.OldValue as Product);
    }

    public Product Product
    {
      get => (Product)GetValue(ProductProperty);
      set => SetValue(ProductProperty, value);
    }

    private void SubscribeToProductStateChanges(Product product)
    {
      if (product != null)
      {
        product.PropertyChanged += Product_PropertyChanged;
      }
    }

    private void UnsubscribeFromProductStateChanges(Product product)
    {
      if (product != null)
      {
        product.PropertyChanged -= Product_PropertyChanged;
      }
    }

    private void Product_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      if (e.PropertyName == nameof(Product.State))
      {
        UpdateButtonState();
      }
    }

    public void UpdateButtonState()
    {
      if (Product != null)
      {
        // Resources are looked up on each call, so the strings follow the UI culture in effect at
        // each state change.
        ResourceManager resourceManager = new ResourceManager(typeof(Resources));
        switch (Product.State)
        {
          case CTAState.Install:
            Content = resourceManager.GetString("CTA_BTN_CONTENT_1");
            IsEnabled = true;
            break;
          case CTAState.Launch: //已经安装
            Content = resourceManager.GetString("CTA_BTN_CONTENT_2");
            IsEnabled = true;
            break;
          case CTAState.Installing: //正在安装
            Content = resourceManager.GetString("CTA_BTN_CONTENT_0");
            IsEnabled = false;
            break;
          case CTAState.Downloading: //正在下载
            Content = resourceManager.GetString("CTA_BTN_CONTENT_3");
            IsEnabled = false;
            break;
          case CTAState.ComingSoon:
            // Only Visibility changes here, and Content and IsEnabled keep their previous values.
            // No branch sets Visibility back, so a collapse persists through later state changes.
            Visibility = Visibility.Collapsed;
            break;
          case CTAState.NotSupport:
            Content = resourceManager.GetString("CTA_BTN_CONTENT_4");
            IsEnabled = false;
            break;
        }
        return;
      }
      else
      {
        // With no product the button shows fixed placeholder text and stays disabled until a
        // product is assigned.
        Content = "Install";
        FontSize = 12;
        IsEnabled = false;
      }
    }

    protected override async void OnClick()
    {
      if (!IsEnabled) return;
      // With a 1000 ms interval, clicks at 0 s and 1.2 s are handled and a click at 0.6 s is
      // dropped; a dropped click does not restart the interval.
      if ((DateTime.Now - _lastClickTime).TotalMilliseconds < _clickDelay) return;

      _lastClickTime = DateTime.Now;
      base.OnClick();
      Logger.LogInfo(TAG, $"{Product.Uuid}, Product.State: {Product.State}");
      switch (Product.State)
      {
        case CTAState.Install:
          if (!NetworkManager.IsNetworkConnected)
          {
            MainWindow.ShowNoConnectionMask();
          }
          else
          {
            // The target is the user's Downloads folder plus the file name from InstallUrl, so a
            // URL ending in /setup.exe gives <profile>\Downloads\setup.exe. Path is set even when
            // the download below does not start.
            Product.Path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", Path.GetFileName(Product.InstallUrl));
            if (ProductManager.IsDownloadedProductListFinished)
            {
              ProductManager.DownloadProduct(Product);
            }
          }
          break;
        case CTAState.Launch:
          ProductManager.LaunchProduct(Product);
          break;
        case CTAState.Installing:
          Logger.LogInfo("CtaBtn", "installing...");
          break;
        case CTAState.NotSupport:
          MessageBox.Show("Not supported");
          break;
      }
    }
  }
}
