// Stand-in for the Plugin.InAppBilling package: a store that connects, lists no purchases and
// refuses every purchase. Only a test's own call to GrantedProducts makes a product paid.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling
{
    public static class CrossInAppBilling
    {
        public static IInAppBilling Current { get; } = new InAppBillingImplementation();
    }

    public class InAppBillingImplementation : IInAppBilling
    {
        /// <summary>
        /// Products the store counts as paid; empty unless a test adds one.
        /// </summary>
        public static readonly HashSet<string> GrantedProducts = new HashSet<string>();

        public Task<bool> ConnectAsync(ItemType itemType = ItemType.InAppPurchase)
        {
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            lock (GrantedProducts)
            {
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(GrantedProducts.Select(p => new InAppBillingPurchase { ProductId = p }).ToList());
            }
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string payload)
        {
            lock (GrantedProducts)
            {
                return Task.FromResult(GrantedProducts.Contains(productId) ? new InAppBillingPurchase { ProductId = productId } : null);
            }
        }
    }
}
