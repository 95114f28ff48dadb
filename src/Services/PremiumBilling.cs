/*
 * Immutable records for a purchasable premium product and the user's premium entitlement, with an
 * all-empty default entitlement.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed record PremiumBillingProduct(string ProductId, string Title, string Description, string LocalizedPrice);
public sealed record PremiumEntitlement(
    bool IsActive,
    bool IsPending,
    string ProductId,
    string PurchaseToken,
    DateTimeOffset? PurchasedAtUtc)
{
    /// <summary>
    /// Nothing active or pending, empty strings and no purchase time.
    /// </summary>
    public static PremiumEntitlement None { get; } = new(false, false, string.Empty, string.Empty, null);
}
