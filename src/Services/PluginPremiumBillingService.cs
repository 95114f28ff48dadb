/*
 * Wraps the in-app billing plugin for one premium product: loading its store listing, buying it,
 * and reading whether the user owns it. Each public call runs inside WithBillingConnectionAsync,
 * which opens a billing connection only if none is open and closes only the one it opened. Owned
 * purchases that are not yet acknowledged are finalized before they count as active, and both
 * purchase and query results go through MapPurchase into a PremiumEntitlement.
 */
using Plugin.InAppBilling;

namespace Mundial2026.Services;

public sealed class PluginPremiumBillingService : IPremiumBillingService
{
    private readonly IInAppBilling billing = CrossInAppBilling.Current;

    public async Task<PremiumBillingProduct?> GetPremiumProductAsync(CancellationToken cancellationToken = default)
    {
        return await WithBillingConnectionAsync(async () =>
        {
            var products = await billing.GetProductInfoAsync(
                ItemType.InAppPurchase,
                new[] { "pelverex_premium" },
                cancellationToken);
            // Null when the store returns no matching product, e.g. when it is not set up for this
            // app.
            var product = products?.FirstOrDefault(p => p.ProductId == "pelverex_premium");

            return product is null
                ? null
                : new PremiumBillingProduct(product.ProductId, product.Name, product.Description, product.LocalizedPrice);
        }, cancellationToken);
    }

    public async Task<PremiumEntitlement> RefreshEntitlementAsync(CancellationToken cancellationToken = default)
    {
        return await WithBillingConnectionAsync(
            () => QueryCurrentPremiumEntitlementAsync(cancellationToken),
            cancellationToken);
    }

    public async Task<PremiumEntitlement> RestorePremiumAsync(CancellationToken cancellationToken = default)
    {
        // Restoring just re-reads owned purchases; there is no separate restore call.
        return await RefreshEntitlementAsync(cancellationToken);
    }

    public async Task<PremiumEntitlement> PurchasePremiumAsync(CancellationToken cancellationToken = default)
    {
        return await WithBillingConnectionAsync(async () =>
        {
            var purchase = await billing.PurchaseAsync(
                "pelverex_premium",
                ItemType.InAppPurchase,
                null,
                null,
                null,
                cancellationToken);

            // When the purchase call gives no purchase, the current owned state decides the result
            // instead.
            if (purchase is null)
            {
                return await QueryCurrentPremiumEntitlementAsync(cancellationToken);
            }

            if (purchase.State == PurchaseState.PaymentPending)
            {
                // A pending payment is reported as pending and not active, and is not finalized.
                return MapPurchase(purchase, false, isPending: true);
            }

            if (purchase.State is PurchaseState.Purchased or PurchaseState.Restored)
            {
                await FinalizeIfNeededAsync(purchase, cancellationToken);
                return MapPurchase(purchase, true, false);
            }

            // Any other state falls back to the owned-purchase query, so a premium already owned
            // still shows as active.
            return await QueryCurrentPremiumEntitlementAsync(cancellationToken);
        }, cancellationToken);
    }

    private async Task<PremiumEntitlement> QueryCurrentPremiumEntitlementAsync(CancellationToken cancellationToken)
    {
        var purchases = await billing.GetPurchasesAsync(ItemType.InAppPurchase, cancellationToken);
        // Only the first premium purchase in the list is considered.
        var purchase = purchases?.FirstOrDefault(IsPremiumPurchase);

        if (purchase is null)
        {
            return PremiumEntitlement.None;
        }

        if (purchase.State == PurchaseState.PaymentPending)
        {
            return MapPurchase(purchase, false, isPending: true);
        }

        if (purchase.State is PurchaseState.Purchased or PurchaseState.Restored)
        {
            await FinalizeIfNeededAsync(purchase, cancellationToken);
            return MapPurchase(purchase, true, false);
        }

        return PremiumEntitlement.None;
    }

    /// <summary>
    /// Connects only when not already connected and disconnects only a connection opened here, in a
    /// finally block, so a connection owned by another caller is left open. Throws if no connection
    /// can be made.
    /// </summary>
    private async Task<T> WithBillingConnectionAsync<T>(Func<Task<T>> action, CancellationToken cancellationToken)
    {
        var connectedHere = false;
        if (!billing.IsConnected)
        {
            connectedHere = await billing.ConnectAsync(false, cancellationToken);
        }

        if (!billing.IsConnected && !connectedHere)
        {
            throw new InvalidOperationException("No se pudo conectar con Google Play Billing.");
        }

        try
        {
            return await action();
        }
        finally
        {
            if (connectedHere)
            {
                await billing.DisconnectAsync(cancellationToken);
            }
        }
    }

    private static bool IsPremiumPurchase(InAppBillingPurchase purchase)
    {
        if (purchase.ProductId == "pelverex_premium")
        {
            return true;
        }

        // Covers purchases that list the product in ProductIds instead of ProductId.
        return purchase.ProductIds?.Contains("pelverex_premium") == true;
    }

    private async Task FinalizeIfNeededAsync(InAppBillingPurchase purchase, CancellationToken cancellationToken)
    {
        // Already acknowledged purchases, or ones without a transaction ID, are not finalized
        // again.
        if (purchase.IsAcknowledged == true || string.IsNullOrWhiteSpace(purchase.TransactionIdentifier))
        {
            return;
        }

        await billing.FinalizePurchaseAsync(new[] { purchase.TransactionIdentifier }, cancellationToken);
    }

    /// <summary>
    /// The external ID prefers the purchase token, then the transaction ID, then an empty string; a
    /// default transaction date becomes null.
    /// </summary>
    private static PremiumEntitlement MapPurchase(InAppBillingPurchase purchase, bool isActive, bool isPending)
    {
        var externalId = string.IsNullOrWhiteSpace(purchase.PurchaseToken)
            ? purchase.TransactionIdentifier ?? string.Empty
            : purchase.PurchaseToken;

        return new PremiumEntitlement(
            isActive,
            isPending,
            purchase.ProductId ?? "pelverex_premium",
            externalId,
            purchase.TransactionDateUtc == default ? null : purchase.TransactionDateUtc);
    }
}
