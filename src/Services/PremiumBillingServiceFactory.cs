/*
 * Each call builds a new StripeCheckoutPremiumBillingService as the IPremiumBillingService in use.
 */
namespace Mundial2026.Services;

public static class PremiumBillingServiceFactory
{
    public static IPremiumBillingService Create()
    {
        return new StripeCheckoutPremiumBillingService();
    }
}
