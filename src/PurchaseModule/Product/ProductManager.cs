using System.Collections.Generic;
using System.Linq;

namespace PurchaseModule.Product
{
    /// <summary>
    /// Products known to the store, by id.
    /// </summary>
    public class ProductManager
    {
        private readonly Dictionary<string, ProductInfo> products = new Dictionary<string, ProductInfo>();

        public void Clear()
        {
            products.Clear();
        }

        public void SetProducts(IEnumerable<ProductInfo> productList)
        {
            foreach (var product in productList)
            {
                products[product.Id] = product;
            }
        }

        public bool Contains(string productId)
        {
            return productId != null && products.ContainsKey(productId);
        }

        /// <summary>
        /// The known products among the ids, in the order of the ids.
        /// </summary>
        public IReadOnlyCollection<ProductInfo> GetProducts(IEnumerable<string> productIds)
        {
            return productIds.Where(products.ContainsKey).Select(x => products[x]).ToList();
        }
    }
}
