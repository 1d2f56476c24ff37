/*
 * Keeps registered products in a static concurrent dictionary keyed by the caller-inclusive hash,
 * so each caller's registration is its own entry and a repeat replaces it. UniqueProducts
 * collapses entries by the caller-free hash, and each registration starts the service download
 * loop.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SolbeLor
{
  static class ProductCollection
  {
    public static Product[] UniqueProducts
    {
      get
      {
        Dictionary<string, Product> uniqueProducts = new Dictionary<string, Product>();
        foreach(var product in m_products.Values)
        {
          // Don't include caller ID in the hash key or we'll have
          // clients downloading multiple copies for the same exact
          // product
          var key = product.HashKey(false);

          // When several callers share a key, the last one enumerated wins.
          uniqueProducts[key] = product;
        }
        return uniqueProducts.Values.ToArray();
      }
    }

    public static void Register(Product product)
    {
      var resultBuilder = new System.Text.StringBuilder();
      if( !product.IsValid(resultBuilder) )
      {
        Log.Error("ProductCollection.Register called with invalid product: " + resultBuilder.ToString());
        return;
      }

      // Stores a copy so later changes to the caller's object do not alter the stored entry.
      product = product.Clone() as Product;
      var key = product.HashKey(true);
      m_products[key] = product;
      Program.m_service.StartDownloadLoop();
    }

    static ConcurrentDictionary<string, Product> m_products = new ConcurrentDictionary<string, Product>();
  }
}
