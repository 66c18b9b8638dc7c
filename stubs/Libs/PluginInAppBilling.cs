// Stands in for Plugin.InAppBilling (the store's in-app purchases). It answers unpaid: the store
// lists no product, finds no purchase and fails every purchase attempt; only a test's own
// SetPurchaseForTest puts a purchase in the store.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Plugin.InAppBilling
{
    /// <summary>
    /// Billing types plus a store whose only state is the static purchase set by
    /// SetPurchaseForTest; lookups, purchases and finalising all compare against it.
    /// </summary>
    public enum ItemType
    {
        InAppPurchase
    }

    public enum PurchaseState
    {
        Purchased,
        Restored,
        Deferred,
        FreeTrial,
        PaymentPending,
        Unknown
    }

    public enum PurchaseError
    {
        BillingUnavailable,
        ItemUnavailable,
        GeneralError,
        UserCancelled,
        AppStoreUnavailable,
        PaymentNotAllowed,
        PaymentInvalid,
        InvalidProduct,
        ProductRequestFailed,
        RestoreFailed,
        ServiceUnavailable,
        AlreadyOwned
    }

    public class InAppBillingPurchaseException : Exception
    {
        public PurchaseError PurchaseError { get; }

        public InAppBillingPurchaseException(PurchaseError error) : base(error.ToString())
        {
            PurchaseError = error;
        }
    }

    public class InAppBillingProduct
    {
        public string LocalizedPrice { get; set; }
    }

    public class InAppBillingPurchase
    {
        public string Id { get; set; }

        public string ProductId { get; set; }

        public string PurchaseToken { get; set; }

        public string TransactionIdentifier { get; set; }

        public DateTime TransactionDateUtc { get; set; }

        public PurchaseState State { get; set; }
    }

    public interface IInAppBilling
    {
        Task<bool> ConnectAsync(bool enablePendingPurchases = true);

        Task DisconnectAsync();

        Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);

        Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);

        Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null);

        Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier);
    }

    public class CrossInAppBilling : IInAppBilling
    {
        public static bool IsSupported => true;

        public static IInAppBilling Current { get; } = new CrossInAppBilling();

        static InAppBillingPurchase purchase;

        // For tests only: the purchase the store then holds (null: none).
        public static void SetPurchaseForTest(InAppBillingPurchase p)
        {
            purchase = p;
        }

        public Task<bool> ConnectAsync(bool enablePendingPurchases = true)
        {
            return Task.FromResult(true);
        }

        public Task DisconnectAsync()
        {
            return Task.CompletedTask;
        }

        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            return Task.FromResult(Enumerable.Empty<InAppBillingProduct>());
        }

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
        {
            var found = purchase == null ? new InAppBillingPurchase[0] : new[] { purchase };
            return Task.FromResult<IEnumerable<InAppBillingPurchase>>(found);
        }

        public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string obfuscatedAccountId = null)
        {
            if (purchase != null && purchase.ProductId == productId)
                return Task.FromResult(purchase);
            // Thrown at the call rather than inside a returned faulted task, so a caller that
            // starts PurchaseAsync before awaiting it sees the failure at once.
            throw new InAppBillingPurchaseException(PurchaseError.ItemUnavailable);
        }

        public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(params string[] transactionIdentifier)
        {
            return Task.FromResult(transactionIdentifier.Select(t => (t, purchase != null && purchase.TransactionIdentifier == t)));
        }
    }
}
