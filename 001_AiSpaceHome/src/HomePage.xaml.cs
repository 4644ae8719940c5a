/*
 * Once constructed, receives each product list published through EventHandlers and hands that same
 * list to its card list and banner views.
 */
using AiSpaceHome.Models;
using System.Collections.Generic;
using System.Windows.Controls;

namespace AiSpaceHome
{
    /// <summary>
    /// Interaction logic for HomePage.xaml
    /// </summary>
    public partial class HomePage : Page
    {
        public HomePage()
        {
            InitializeComponent();
            EventHandlers.ProductFetched += EventHandlers_ProductFetched;
        }

        private void EventHandlers_ProductFetched(object sender, List<Product> e)
        {
            System.Console.WriteLine("HomePage accepted downloaded data!");
            // Both views get the same list reference, not separate copies.
            CardListView.ProductList = e;
            BannerView.ProductList = e;
        }
    }
}
