/*
 * Static relay through which a fetched product list reaches subscribing pages, with null as the
 * sender.
 */
using AiSpaceHome.Models;
using System;
using System.Collections.Generic;
namespace AiSpaceHome
{
    class EventHandlers
    {
        public static event EventHandler<List<Product>> ProductFetched;

        public static void NotifyProductFetched(List<Product> productList)
        {
            ProductFetched(null, productList);
        }
    }
}
