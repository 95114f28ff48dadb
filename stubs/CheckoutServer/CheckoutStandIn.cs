// Stand-in for the Stripe checkout server that StripeCheckoutPremiumBillingService calls. It
// serves the product from its own settings (checkout.settings.json), opens checkout sessions whose
// page is served here and takes no payment, and always answers that premium is not paid: an
// installation that opened a session is pending, never active.
using System.Collections.Concurrent;

namespace CheckoutServer;

public static class CheckoutStandIn
{
    /// <summary>
    /// Takes --urls (default http://127.0.0.1:5090).
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.Configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, "checkout.settings.json"), optional: false);
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5090");
        var app = builder.Build();
        var sessions = new ConcurrentDictionary<string, (string SessionId, string ProductId)>();

        app.MapGet("/api/payments/products/{productId}", (string productId, IConfiguration configuration) =>
        {
            var product = configuration.GetSection("Products:" + productId);
            return product.Exists()
                ? Results.Json(new
                {
                    productId,
                    title = product["Title"],
                    description = product["Description"],
                    localizedPrice = product["LocalizedPrice"]
                })
                : Results.NotFound();
        });

        app.MapPost("/api/payments/create-checkout-session", (CheckoutRequest request, HttpRequest http, IConfiguration configuration) =>
        {
            if (!configuration.GetSection("Products:" + request.ProductId).Exists())
            {
                return Results.NotFound();
            }

            var sessionId = "cs_test_" + Guid.NewGuid().ToString("N");
            sessions[request.AppId + "/" + request.InstallationId] = (sessionId, request.ProductId);
            return Results.Json(new { sessionId, checkoutUrl = $"{http.Scheme}://{http.Host}/checkout/{sessionId}" });
        });

        app.MapGet("/checkout/{sessionId}", (string sessionId) => Results.Content(
            $"<html><body><h1>Copa 7 Premium</h1><p>Sesion {sessionId}: pagina de prueba, aqui no se cobra ningun pago.</p></body></html>",
            "text/html"));

        app.MapGet("/api/payments/entitlement/{appId}/{installationId}", (string appId, string installationId) =>
        {
            var opened = sessions.TryGetValue(appId + "/" + installationId, out var session);
            return Results.Json(new
            {
                appId,
                installationId,
                isActive = false,
                isPending = opened,
                productId = opened ? session.ProductId : string.Empty,
                purchaseToken = opened ? session.SessionId : null,
                customerEmail = (string?)null,
                purchasedAtUtc = (DateTimeOffset?)null
            });
        });

        return app;
    }

    private sealed record CheckoutRequest(string AppId, string ProductId, string InstallationId, string? Email);
}
