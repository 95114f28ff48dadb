/*
 * Sells a one-time premium upgrade through a web checkout server. It fetches product details, asks
 * the server for the current entitlement, and starts a purchase by creating a checkout session and
 * opening its URL in an external browser. Every request goes to a base URL read from preferences.
 * Entitlement and purchase requests identify the device by an installation id that is generated
 * once and then persisted. A purchase returns a pending entitlement straight away, and the active
 * state is learned only by a later refresh or restore.
 */
using System.Net.Http.Json;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

namespace Mundial2026.Services;

public sealed class StripeCheckoutPremiumBillingService : IPremiumBillingService
{
    private const string AppId = "copa7";
    private const string PremiumProductId = "copa7_premium";
    private const string InstallationIdKey = "copa7.stripe.installation_id";
    private const string CheckoutBaseUrlKey = "copa7.stripe.checkout_base_url";
    private const string DefaultCheckoutBaseUrl = "https://payments.checkout.example";

    /// <summary>
    /// One client is shared by all calls, and the 15-second timeout makes a hung server end the
    /// call with a cancellation exception.
    /// </summary>
    private static readonly HttpClient HttpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(15)
    };

    public async Task<PremiumBillingProduct> GetPremiumProductAsync(CancellationToken cancellationToken = default)
    {
        var url = $"{GetCheckoutBaseUrl()}/api/payments/products/{Uri.EscapeDataString(PremiumProductId)}";
        var response = await HttpClient.GetFromJsonAsync<StripeProductResponse>(url, cancellationToken);
        // A null JSON body falls back to the hard-coded product details, while a non-success
        // status still throws from GetFromJsonAsync.
        return response?.ToPremiumBillingProduct() ?? new PremiumBillingProduct(
            PremiumProductId,
            "Copa 7 Premium",
            "Compra unica para funciones Premium en Windows.",
            "US$1.99");
    }

    public async Task<PremiumEntitlement> RefreshEntitlementAsync(CancellationToken cancellationToken = default)
    {
        var installationId = GetOrCreateInstallationId();
        // Both path segments are escaped, though a generated installation id is plain hex and
        // passes through unchanged.
        var url = $"{GetCheckoutBaseUrl()}/api/payments/entitlement/{Uri.EscapeDataString(AppId)}/{Uri.EscapeDataString(installationId)}";
        var response = await HttpClient.GetFromJsonAsync<StripeEntitlementResponse>(url, cancellationToken);
        // A null response body is treated as no entitlement.
        return response?.ToPremiumEntitlement() ?? PremiumEntitlement.None;
    }

    public async Task<PremiumEntitlement> PurchasePremiumAsync(CancellationToken cancellationToken = default)
    {
        var installationId = GetOrCreateInstallationId();
        var url = $"{GetCheckoutBaseUrl()}/api/payments/create-checkout-session";
        var request = new CreateCheckoutRequest(AppId, PremiumProductId, installationId);
        var response = await HttpClient.PostAsJsonAsync(url, request, cancellationToken);
        // A non-success status throws here, before the body is read.
        response.EnsureSuccessStatusCode();

        var session = await response.Content.ReadFromJsonAsync<CreateCheckoutResponse>(cancellationToken);
        if (session is null || string.IsNullOrWhiteSpace(session.CheckoutUrl))
        {
            throw new InvalidOperationException("Stripe no devolvio una URL de pago.");
        }

        await Browser.Default.OpenAsync(session.CheckoutUrl, BrowserLaunchMode.External);
        // The result is marked pending rather than active, with the session id as the purchase
        // token and no purchase time until a refresh reports completion.
        return new PremiumEntitlement(false, true, PremiumProductId, session.SessionId, null);
    }

    /// <summary>
    /// Restore makes no separate server call; it re-queries the entitlement for this installation
    /// id.
    /// </summary>
    public Task<PremiumEntitlement> RestorePremiumAsync(CancellationToken cancellationToken = default)
        => RefreshEntitlementAsync(cancellationToken);

    private static string GetCheckoutBaseUrl()
        => Preferences.Default.Get(CheckoutBaseUrlKey, DefaultCheckoutBaseUrl).TrimEnd('/');

    private static string GetOrCreateInstallationId()
    {
        // A stored value that is empty or only whitespace counts as missing and is replaced.
        var installationId = Preferences.Default.Get(InstallationIdKey, string.Empty);
        if (!string.IsNullOrWhiteSpace(installationId))
        {
            return installationId;
        }

        // The "N" format gives 32 hex digits without hyphens. If the saved id is lost, a new one
        // is created and will not match entitlements recorded under the old id.
        installationId = Guid.NewGuid().ToString("N");
        Preferences.Default.Set(InstallationIdKey, installationId);
        return installationId;
    }

    /// <summary>
    /// Email defaults to null and is never set by this class.
    /// </summary>
    private sealed record CreateCheckoutRequest(string AppId, string ProductId, string InstallationId, string? Email = null);

    private sealed record CreateCheckoutResponse(string SessionId, string CheckoutUrl);

    private sealed record StripeProductResponse(string ProductId, string Title, string Description, string LocalizedPrice)
    {
        public PremiumBillingProduct ToPremiumBillingProduct()
            => new(ProductId, Title, Description, LocalizedPrice);
    }

    private sealed record StripeEntitlementResponse(
        string AppId,
        string InstallationId,
        bool IsActive,
        bool IsPending,
        string ProductId,
        string? PurchaseToken,
        string? CustomerEmail,
        DateTimeOffset? PurchasedAtUtc)
    {
        public PremiumEntitlement ToPremiumEntitlement()
            => new(IsActive, IsPending, string.IsNullOrWhiteSpace(ProductId) ? PremiumProductId : ProductId, PurchaseToken, PurchasedAtUtc);
    }
}
