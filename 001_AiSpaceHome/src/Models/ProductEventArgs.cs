/*
 * Wraps a single Product for event handlers, and Of is a shorthand for the public constructor.
 */
using System;

namespace AiSpaceHome.Models
{
    public class ProductEventArgs : EventArgs
    {
        public Product Product { get; set; }

        public ProductEventArgs(Product product)
        {
            Product = product;
        }

        public static ProductEventArgs Of(Product product)
        {
            return new ProductEventArgs(product);
        }
    }
}
