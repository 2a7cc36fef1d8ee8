// Stand-in for the Google Play billing service (store products and in-app purchases): no store
// account here, so the catalogue holds only products a test registers, and every purchase comes
// back unpaid unless a test's own call has marked that product paid.
using System;
using System.Collections.Generic;

namespace GooglePlayBilling
{
    /// <summary>What the store shows for a product, in the player's currency.</summary>
    public class ProductMetadata
    {
        public string localizedTitle;
        public string localizedDescription;
        public decimal localizedPrice;
        public string isoCurrencyCode;
    }

    /// <summary>A store product: its id and what the store shows for it.</summary>
    public class Product
    {
        public string id;
        public ProductMetadata metadata;
    }

    /// <summary>The answer to a purchase: paid, or not; a paid one carries the store's receipt.</summary>
    public class PurchaseResult
    {
        public string productId;
        public bool paid;
        public string signature;
        public string signedData;
    }

    public static class BillingClient
    {
        private static readonly Dictionary<string, Product> catalogue = new Dictionary<string, Product>();
        private static readonly HashSet<string> paidProducts = new HashSet<string>();

        public static bool IsConnected { get; private set; }

        /// <summary>The purchases asked for, in order, and the ones consumed.</summary>
        public static List<string> PurchaseRequests { get; } = new List<string>();
        public static List<string> Consumed { get; } = new List<string>();

        /// <summary>The billing service is reachable; the answer comes at once.</summary>
        public static void Connect(Action<bool> onConnected)
        {
            IsConnected = true;
            onConnected?.Invoke(true);
        }

        /// <summary>Answers the products of the catalogue among the ids asked for.</summary>
        public static void QueryProducts(string[] productIds, Action<Product[]> onProducts)
        {
            var found = new List<Product>();
            foreach (var id in productIds)
            {
                Product product;
                if (id != null && catalogue.TryGetValue(id, out product))
                    found.Add(product);
            }
            onProducts?.Invoke(found.ToArray());
        }

        /// <summary>Unpaid, unless a test marked the product paid with SetPaidForTest.</summary>
        public static void Purchase(string productId, Action<PurchaseResult> onResult)
        {
            PurchaseRequests.Add(productId);
            var result = new PurchaseResult { productId = productId, paid = IsConnected && paidProducts.Contains(productId) };
            if (result.paid)
            {
                result.signedData = "{\"productId\":\"" + productId + "\"}";
                result.signature = "test-signature";
            }
            onResult?.Invoke(result);
        }

        public static void Consume(PurchaseResult purchase)
        {
            Consumed.Add(purchase.productId);
            paidProducts.Remove(purchase.productId);
        }

        /// <summary>Test only: puts a product into the catalogue.</summary>
        public static void AddProductForTest(Product product)
        {
            catalogue[product.id] = product;
        }

        /// <summary>Test only: the next purchase of this product comes back paid.</summary>
        public static void SetPaidForTest(string productId)
        {
            paidProducts.Add(productId);
        }

        public static void Reset()
        {
            IsConnected = false;
            catalogue.Clear();
            paidProducts.Clear();
            PurchaseRequests.Clear();
            Consumed.Clear();
        }
    }
}
