/*
 * Holds the premium product's id and type constants and declares the simulated match event kinds.
 */
namespace Mundial2026.Services;

public static class PremiumBillingContract
{
    public const string PremiumProductId = "copa7_premium";
    public const string PremiumProductType = "inapp";
}

public enum SimulatedMatchEventType
{
    Upcoming,
    Kickoff,
    Goal,
    Var,
    Final
}
