/*
 * Keeps the wearable premium alert and tile toggles in device preferences. Load joins the stored
 * toggles with a premium flag that the caller passes in. Save does not store that flag, so the
 * caller sets it on each load. Each toggle defaults to on when nothing has been saved.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class PremiumSettingsStore
{
    private const string GoalAlertsKey = "copa7.premium.goal_alerts";
    private const string VarAlertsKey = "copa7.premium.var_alerts";
    private const string FinalAlertsKey = "copa7.premium.final_alerts";
    private const string TileKey = "copa7.premium.tile";

    public WearPremiumSettingsPayload Load(bool premiumEnabled)
    {
        // The first argument comes straight from the caller, and only the four toggles after it
        // are read from storage.
        return new WearPremiumSettingsPayload(
            premiumEnabled,
            Preferences.Default.Get(GoalAlertsKey, true),
            Preferences.Default.Get(VarAlertsKey, true),
            Preferences.Default.Get(FinalAlertsKey, true),
            Preferences.Default.Get(TileKey, true));
    }

    public void Save(WearPremiumSettingsPayload settings)
    {
        Preferences.Default.Set(GoalAlertsKey, settings.GoalAlertsEnabled);
        Preferences.Default.Set(VarAlertsKey, settings.VarAlertsEnabled);
        Preferences.Default.Set(FinalAlertsKey, settings.FinalAlertsEnabled);
        Preferences.Default.Set(TileKey, settings.TileEnabled);
    }
}
