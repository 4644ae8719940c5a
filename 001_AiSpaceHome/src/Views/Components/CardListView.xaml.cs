/*
 * Lays out one Card per product in a grid, four per row, using every other grid column and adding
 * auto-height rows as needed. Each card's height follows its width. A static reference to the grid
 * lets UpdateCardIPCStatus find a card by product name and push install status to it on the UI
 * thread.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AiSpaceHome.Models;

namespace AiSpaceHome.Views.Components
{
  /// <summary>
  /// CardListView.xaml 的交互逻辑
  /// </summary>
  public partial class CardListView : UserControl
  {
    private int currentColumn = 0;
    private int currentRow = 0;
    /// <summary>
    /// Static, so UpdateCardIPCStatus can reach the grid without an instance. Each constructor
    /// overwrites it, so it holds the grid of the most recently created view.
    /// </summary>
    public static Grid CardList;

    private List<Product> _productList;
    public List<Product> ProductList
    {
      get => _productList;

      set
      {
        _productList = value;
        UpdateCardList(_productList);
      }
    }

    public CardListView()
    {
      InitializeComponent();
      CardList = CardListGrid;
    }

    //更新应用列表
    public void UpdateCardList(List<Product> products)
    {
      // currentColumn and currentRow are not reset here, so AddCard places cards after the
      // previous list; ReorganizeCardsAfterUpdated then lays them out again from the first cell.
      CardListGrid.Children.Clear();
      
      foreach (var product in products)
      {
        var card = new Card(product);
        AddCard(card);
      }
      ReorganizeCardsAfterUpdated();
    }

    private void AddCard(Card card) 
    {
      // NaN means automatic size, so the grid cell decides the width that the SizeChanged handler
      // below turns into a height.
      card.Width = double.NaN;
      card.Height = double.NaN;

      // 高度动态调整
      card.SizeChanged += (s, e) =>
      {
        // Keeps a fixed aspect ratio: a card 300 px wide becomes 234 px tall. A zero width is
        // skipped.
        if (e.NewSize.Width > 0)
        {
          ((FrameworkElement)s).Height = e.NewSize.Width * 0.78; // 根据比例计算高度
        }
      };

      // 设置位置
      Grid.SetColumn(card, currentColumn * 2);
      Grid.SetRow(card, currentRow);

      // 设置上边距
      if (currentRow > 0)
      {
        card.Margin = new Thickness(0, 36, 0, 0); // 下移36px
      }

      CardListGrid.Children.Add(card);

      // 更新位置指针
      currentColumn++;
      // Four cards per row, each in every other column: the sixth card (index 5) lands in grid
      // column 2 of row 1.
      if (currentColumn >= 4)
      {
        currentColumn = 0;
        currentRow++;
      }

      // 动态添加新的行定义
      while (CardListGrid.RowDefinitions.Count <= currentRow)
      {
        CardListGrid.RowDefinitions.Add(new RowDefinition
        {
          Height = GridLength.Auto
        });
      }
    }

    //重新排列产品卡片布局, 安装状态变更后调用
    private void ReorganizeCardsAfterUpdated()
    {
      currentColumn = 0;
      currentRow = 0;

      foreach (var child in CardListGrid.Children)
      {
        if (child is Card card)
        {
          Grid.SetColumn(card, currentColumn * 2);
          Grid.SetRow(card, currentRow);
          if (currentRow > 0)
          {
            card.Margin = new Thickness(0, 28, 0, 0); // 下移28px
          }
          else
          {
            card.Margin = new Thickness(0);//第一行不用留白
          }

          currentColumn++;
          if (currentColumn >= 4)
          {
            currentColumn = 0;
            currentRow++;
          }
        }
      }

      // 补足所需的行定义
      while (CardListGrid.RowDefinitions.Count <= currentRow)
      {
        CardListGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
      }
    }

    public static void UpdateCardIPCStatus(string productName, string productVersion, string installPath, int installStatus)
    {
      // Invoke runs synchronously on the UI thread, so the caller waits for the update. The name
      // match ignores case and stops at the first matching card.
      Application.Current.Dispatcher.Invoke(() =>
      {
        // Any exception during the search or update is discarded, so the caller gets no failure
        // signal.
        try
        {
          foreach (var child in CardList.Children)
          {
            if (child is Card card && string.Equals(card.GetProduct().Name, productName, System.StringComparison.OrdinalIgnoreCase))
            {
              card.UpdateIPCState(installStatus, installPath);
              break;
            }
          }
        }
        catch (System.Exception) { }
      });
    }
  }
}
