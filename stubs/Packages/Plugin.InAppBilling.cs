// Stand-in for the Plugin.InAppBilling package (the app stores' billing; not served here). It
// sells nothing: no products are listed, a purchase fails as the store's cancel does, and the
// purchase list is empty. Only a test's own call (AddProduct, AddPurchase) puts anything in it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
    public enum ItemType { InAppPurchase, Subscription }

    public enum PurchaseError { UserCancelled }

    public class InAppBillingProduct
    {
        public string ProductId { get; set; }
        public string Name { get; set; }
        public string LocalizedPrice { get; set; }
        public string Description { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string ProductId { get; set; }
        public string PurchaseToken { get; set; }
    }

    public class InAppBillingPurchaseException : Exception
    {
        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
        {
            PurchaseError = error;
        }

        public PurchaseError PurchaseError { get; }
    }
}

namespace Plugin.InAppBilling
{
    public class CrossInAppBilling
    {
        public static CrossInAppBilling Current { get; } = new CrossInAppBilling();

        readonly List<InAppBillingProduct> products = new List<InAppBillingProduct>();
        readonly List<InAppBillingPurchase> purchases = new List<InAppBillingPurchase>();

        public void AddProduct(InAppBillingProduct product) => products.Add(product);
        public void AddPurchase(InAppBillingPurchase purchase) => purchases.Add(purchase);

        /// <summary>
        /// Always true in this stub, whereas the real plugin connects to the store's billing
        /// service and can return false.
        /// </summary>
        public Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase) => Task.FromResult(true);

        public Task DisconnectAsync() => Task.CompletedTask;

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            return Task.FromResult(products.Where(p => productIds.Contains(p.ProductId)).ToList().AsEnumerable());
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            throw new InAppBillingPurchaseException(PurchaseError.UserCancelled);
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            return Task.FromResult(purchases.ToList().AsEnumerable());
        }
    }
}
