using System;

namespace AiSpaceHome.Models
{
    public class ProductStatusChangedArgs : EventArgs
    {
        public Product Product { get; }

        public bool IsInstalled { get; }

        public ProductStatusChangedArgs(Product product, bool isInstalled)
        {
            Product = product;
            IsInstalled = isInstalled;
        }
    }
}
