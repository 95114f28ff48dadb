/*
 * Declares cancellable premium billing calls: fetching the product, which may come back null, and
 * refreshing, purchasing or restoring the entitlement.
 */
namespace Mundial2026.Services;

public interface IPremiumBillingService
{
    Task<PremiumBillingProduct?> GetPremiumProductAsync(CancellationToken cancellationToken = default);

    Task<PremiumEntitlement> RefreshEntitlementAsync(CancellationToken cancellationToken = default);

    Task<PremiumEntitlement> PurchasePremiumAsync(CancellationToken cancellationToken = default);

    Task<PremiumEntitlement> RestorePremiumAsync(CancellationToken cancellationToken = default);
}
