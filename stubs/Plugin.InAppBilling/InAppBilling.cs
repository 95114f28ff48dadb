// Stand-in for the Plugin.InAppBilling package (the Google Play billing plugin), which NuGet does
// not serve here. It holds only the members PluginPremiumBillingService calls. It is a store with
// no account behind it: it knows no products, holds no purchases, and a purchase comes back empty.
namespace Plugin.InAppBilling;

public enum ItemType
{
    InAppPurchase,
    Subscription
}

public enum PurchaseState
{
    Unknown,
    Purchased,
    Restored,
    PaymentPending
}

public sealed class InAppBillingProduct
{
    public string ProductId { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Description { get; init; } = string.Empty;
    public string LocalizedPrice { get; init; } = string.Empty;
}

public sealed class InAppBillingPurchase
{
    public string? ProductId { get; init; }
    public IList<string>? ProductIds { get; init; }
    public PurchaseState State { get; init; }
    public bool? IsAcknowledged { get; init; }
    public string? TransactionIdentifier { get; init; }
    public string? PurchaseToken { get; init; }
    public DateTime TransactionDateUtc { get; init; }
}

public interface IInAppBilling
{
    bool IsConnected { get; }

    Task<bool> ConnectAsync(bool enablePendingPurchases = true, CancellationToken cancellationToken = default);

    Task DisconnectAsync(CancellationToken cancellationToken = default);

    Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, string[] productIds, CancellationToken cancellationToken = default);

    Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, CancellationToken cancellationToken = default);

    Task<InAppBillingPurchase?> PurchaseAsync(
        string productId,
        ItemType itemType,
        string? obfuscatedAccountId = null,
        string? obfuscatedProfileId = null,
        string? subOfferToken = null,
        CancellationToken cancellationToken = default);

    Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(string[] transactionIdentifiers, CancellationToken cancellationToken = default);
}

public static class CrossInAppBilling
{
    public static IInAppBilling Current { get; } = new UnpaidStore();

    private sealed class UnpaidStore : IInAppBilling
    {
        public bool IsConnected { get; private set; }

        /// <summary>
        /// This sets the flag and returns true with no billing client behind it; the real plugin
        /// connects to Google Play billing and can report failure.
        /// </summary>
        public Task<bool> ConnectAsync(bool enablePendingPurchases = true, CancellationToken cancellationToken = default)
        {
            IsConnected = true;
            return Task.FromResult(true);
        }

        public Task DisconnectAsync(CancellationToken cancellationToken = default)
        {
            IsConnected = false;
            return Task.CompletedTask;
        }

        /// <summary>
        /// This is always empty, whatever IDs are asked for; the real plugin asks Google Play for
        /// the listed products.
        /// </summary>
        public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, string[] productIds, CancellationToken cancellationToken = default)
            => Task.FromResult(Enumerable.Empty<InAppBillingProduct>());

        public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType, CancellationToken cancellationToken = default)
            => Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());

        /// <summary>
        /// This gives null at once and shows no purchase flow; the real plugin opens the Google
        /// Play purchase dialog.
        /// </summary>
        public Task<InAppBillingPurchase?> PurchaseAsync(
            string productId,
            ItemType itemType,
            string? obfuscatedAccountId = null,
            string? obfuscatedProfileId = null,
            string? subOfferToken = null,
            CancellationToken cancellationToken = default)
            => Task.FromResult<InAppBillingPurchase?>(null);

        /// <summary>
        /// This reports every identifier as not finalized; the real plugin acknowledges or consumes
        /// the purchases with Google Play.
        /// </summary>
        public Task<IEnumerable<(string Id, bool Success)>> FinalizePurchaseAsync(string[] transactionIdentifiers, CancellationToken cancellationToken = default)
            => Task.FromResult(transactionIdentifiers.Select(id => (id, false)));
    }
}
