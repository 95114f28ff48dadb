/*
 * Stores the premium entitlement as one device preference per field and reads it back. Save writes
 * each field under its own key, and Load rebuilds the record from them. LoadEffective returns
 * PremiumEntitlement.None while the testing lock is on. The lock counts only when
 * AppBuildMode.InternalTestingEnabled is true, both when it is set and when it is read.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class PremiumBillingStateStore
{
    private const string ActiveKey = "copa7.premium.billing.active";
    private const string PendingKey = "copa7.premium.billing.pending";
    private const string ProductIdKey = "copa7.premium.billing.product_id";
    private const string PurchaseTokenKey = "copa7.premium.billing.purchase_token";
    private const string PurchasedAtKey = "copa7.premium.billing.purchased_at";
    private const string TestingForceLockedKey = "copa7.premium.testing.force_locked";

    public PremiumEntitlement Load()
    {
        var purchasedAtText = Preferences.Default.Get(PurchasedAtKey, string.Empty);
        // Text that does not parse, such as the default when nothing was saved, gives a null
        // purchase time instead of throwing.
        DateTimeOffset? purchasedAt = DateTimeOffset.TryParse(purchasedAtText, out var parsed)
            ? parsed
            : null;

        return new PremiumEntitlement(
            Preferences.Default.Get(ActiveKey, false),
            Preferences.Default.Get(PendingKey, false),
            Preferences.Default.Get(ProductIdKey, string.Empty),
            Preferences.Default.Get(PurchaseTokenKey, string.Empty),
            purchasedAt);
    }

    public void Save(PremiumEntitlement entitlement)
    {
        Preferences.Default.Set(ActiveKey, entitlement.IsActive);
        Preferences.Default.Set(PendingKey, entitlement.IsPending);
        Preferences.Default.Set(ProductIdKey, entitlement.ProductId);
        Preferences.Default.Set(PurchaseTokenKey, entitlement.PurchaseToken);
        // The round-trip "O" format keeps the UTC offset, so TryParse in Load restores the same
        // instant.
        Preferences.Default.Set(PurchasedAtKey, entitlement.PurchasedAtUtc?.ToString("O") ?? string.Empty);
    }

    public PremiumEntitlement LoadEffective()
    {
        var entitlement = Load();
        return IsTestingForceLocked() ? PremiumEntitlement.None : entitlement;
    }

    public bool IsTestingForceLocked()
    {
        return AppBuildMode.InternalTestingEnabled &&
               Preferences.Default.Get(TestingForceLockedKey, false);
    }

    public void SetTestingForceLocked(bool enabled)
    {
        // Outside internal-testing builds this stores false, so the lock cannot stay on.
        Preferences.Default.Set(TestingForceLockedKey, AppBuildMode.InternalTestingEnabled && enabled);
    }
}
