/*
 * Drives the Premium screen: it holds the alert toggles, the Premium and pending-purchase flags,
 * and the status texts the view binds to. On construction, Load reads the stored test lock,
 * entitlement and settings. Purchase, restore and refresh run through RunBillingAsync, which marks
 * billing as busy. Every entitlement the billing service returns goes through ApplyEntitlement,
 * which saves it, hides it while the test lock is on, and can start a watch sync. Settings sent to
 * the watch are built by CreatePayload, which turns every feature off unless Premium is active.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Mundial2026.Services;

namespace Mundial2026.ViewModels;

public sealed class PremiumViewModel : BindableObject
{
    private readonly PremiumSettingsStore premiumSettingsStore = new();
    private readonly PremiumBillingStateStore billingStateStore = new();
    private readonly IPremiumBillingService billingService = PremiumBillingServiceFactory.Create();
    private readonly IWearDataSyncService wearDataSyncService = WearDataSyncServiceFactory.Create();
    private bool goalAlertsEnabled;
    private bool varAlertsEnabled;
    private bool finalAlertsEnabled;
    private bool tileEnabled;
    private bool isPremiumActive;
    private bool isPurchasePending;
    private bool isSyncing;
    private bool isBillingBusy;
    private bool isPremiumForcedLocked;
    private string syncStatus = "Premium listo";
    private string billingStatus = "Consultando disponibilidad de Premium";
    private string productPrice = "Compra unica: precio no disponible";

    public PremiumViewModel()
    {
        // Each canExecute predicate reads flags whose setters call UpdateCommandStates, so buttons
        // enable and disable on their own. Sync needs Premium and no running sync, and Purchase is
        // hidden once Premium is active. Load runs last because it reads state through these
        // properties.
        SyncCommand = new Command(async () => await SyncAsync(), () => !IsSyncing && IsPremiumActive);
        PurchaseCommand = new Command(async () => await PurchaseAsync(), () => !IsBillingBusy && !IsPremiumActive);
        RestoreCommand = new Command(async () => await RestoreAsync(), () => !IsBillingBusy);
        RefreshBillingCommand = new Command(async () => await RefreshBillingAsync(), () => !IsBillingBusy);
        TogglePremiumTestLockCommand = new Command(TogglePremiumTestLock, () => IsInternalTestingEnabled);
        Load();
    }

    public ICommand SyncCommand { get; }

    public ICommand PurchaseCommand { get; }

    public ICommand RestoreCommand { get; }

    public ICommand RefreshBillingCommand { get; }

    public ICommand TogglePremiumTestLockCommand { get; }

    /// <summary>
    /// Gates the test-lock command and is checked again inside TogglePremiumTestLock.
    /// </summary>
    public bool IsInternalTestingEnabled => AppBuildMode.InternalTestingEnabled;

    /// <summary>
    /// Inserted into every billing and test-lock status message.
    /// </summary>
    private static string BillingProviderName => "Stripe";

    public bool GoalAlertsEnabled
    {
        get => goalAlertsEnabled;
        set
        {
            // The equality guard stops Save from running when a binding writes back the same
            // value. The same pattern applies to the other three toggles.
            if (goalAlertsEnabled == value)
                return;

            goalAlertsEnabled = value;
            OnPropertyChanged();
            Save();
        }
    }

    public bool VarAlertsEnabled
    {
        get => varAlertsEnabled;
        set
        {
            if (varAlertsEnabled == value)
                return;

            varAlertsEnabled = value;
            OnPropertyChanged();
            Save();
        }
    }

    public bool FinalAlertsEnabled
    {
        get => finalAlertsEnabled;
        set
        {
            if (finalAlertsEnabled == value)
                return;

            finalAlertsEnabled = value;
            OnPropertyChanged();
            Save();
        }
    }

    public bool TileEnabled
    {
        get => tileEnabled;
        set
        {
            if (tileEnabled == value)
                return;

            tileEnabled = value;
            OnPropertyChanged();
            Save();
        }
    }

    public bool IsPremiumActive
    {
        get => isPremiumActive;
        private set
        {
            // Besides this property, PremiumAccessText depends on it, and so do the canExecute
            // rules of Sync and Purchase.
            if (isPremiumActive == value)
                return;

            isPremiumActive = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(PremiumAccessText));
            UpdateCommandStates();
        }
    }

    public bool IsPurchasePending
    {
        get => isPurchasePending;
        private set
        {
            if (isPurchasePending == value)
                return;

            // Only PremiumAccessText depends on this flag. No command does, so command states are
            // not refreshed here.
            isPurchasePending = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(PremiumAccessText));
        }
    }

    public bool IsBillingBusy
    {
        get => isBillingBusy;
        private set
        {
            if (isBillingBusy == value)
                return;

            // While true, Purchase, Restore and Refresh are disabled, which stops billing calls
            // from overlapping.
            isBillingBusy = value;
            OnPropertyChanged();
            UpdateCommandStates();
        }
    }

    public bool IsPremiumForcedLocked
    {
        get => isPremiumForcedLocked;
        private set
        {
            if (isPremiumForcedLocked == value)
                return;

            // Only the test-lock texts are refreshed here. The Premium flags change when
            // ApplyEntitlement runs afterwards.
            isPremiumForcedLocked = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(PremiumTestLockButtonText));
            OnPropertyChanged(nameof(PremiumTestLockStatus));
        }
    }

    public bool IsSyncing
    {
        get => isSyncing;
        private set
        {
            if (isSyncing == value)
                return;

            isSyncing = value;
            OnPropertyChanged();
            UpdateCommandStates();
        }
    }

    public string SyncStatus
    {
        get => syncStatus;
        private set
        {
            syncStatus = value;
            OnPropertyChanged();
        }
    }

    public string BillingStatus
    {
        get => billingStatus;
        private set
        {
            billingStatus = value;
            OnPropertyChanged();
        }
    }

    public string ProductPrice
    {
        get => productPrice;
        private set
        {
            productPrice = value;
            OnPropertyChanged();
        }
    }

    public string PremiumTestLockButtonText =>
        IsPremiumForcedLocked ? "Usar estado Google Play" : "Ver como usuario gratis";

    public string PremiumTestLockStatus => IsPremiumForcedLocked
        ? $"Modo prueba activo: la app se muestra como usuario gratis aunque {BillingProviderName} tenga una compra."
        : $"Modo prueba inactivo: la app usa el estado real informado por {BillingProviderName}.";

    public string PremiumAccessText
    {
        get
        {
            // Active takes precedence over pending, and a pending purchase takes precedence over
            // the free text.
            if (IsPremiumActive)
                return "Premium activo: alertas avanzadas, reloj inteligente y personalizacion habilitados.";

            if (IsPurchasePending)
                return "Compra pendiente: activaremos Premium cuando Google Play confirme el pago.";

            return "Copa 7 sigue gratis y sin anuncios. Premium desbloquea mejoras opcionales para partidos en vivo.";
        }
    }

    public void Load()
    {
        // The lock must be read before ApplyEntitlement runs, because ApplyEntitlement uses it to
        // mask the entitlement. Nothing is saved or sent to the watch during startup.
        IsPremiumForcedLocked = billingStateStore.IsTestingForceLocked();
        var entitlement = billingStateStore.LoadEffective();
        ApplyEntitlement(entitlement, persist: false, syncToWear: false);
        // The stored settings are read with the Premium flag that is now displayed.
        var payload = premiumSettingsStore.Load(IsPremiumActive);
        // Fields are set directly, bypassing the setters, so loading does not call Save. The
        // change events are raised by hand below.
        goalAlertsEnabled = payload.GoalAlertsEnabled;
        varAlertsEnabled = payload.VarAlertsEnabled;
        finalAlertsEnabled = payload.FinalAlertsEnabled;
        tileEnabled = payload.TileEnabled;
        OnPropertyChanged(nameof(GoalAlertsEnabled));
        OnPropertyChanged(nameof(VarAlertsEnabled));
        OnPropertyChanged(nameof(FinalAlertsEnabled));
        OnPropertyChanged(nameof(TileEnabled));
    }

    public async Task RefreshBillingAsync()
    {
        await RunBillingAsync(async () =>
        {
            var product = await billingService.GetPremiumProductAsync();
            // A null product and an empty price both give the unavailable text.
            var price = product?.LocalizedPrice;
            ProductPrice = string.IsNullOrEmpty(price)
                ? "Compra unica: producto no disponible"
                : $"Compra unica: {price}";

            // The refreshed entitlement is saved as reported and may be sent to the watch. The
            // status text checks the test lock first, then active, then pending.
            var entitlement = await billingService.RefreshEntitlementAsync();
            ApplyEntitlement(entitlement, persist: true, syncToWear: true);
            BillingStatus = IsPremiumForcedLocked
                ? $"{BillingProviderName} puede tener Premium activo, pero el modo prueba muestra usuario gratis."
                : entitlement.IsActive
                    ? $"{BillingProviderName} confirma Premium activo."
                    : entitlement.IsPending
                        ? $"{BillingProviderName} informa una compra pendiente."
                        : "Premium aun no esta activo en esta cuenta.";
        });
    }

    private void Save()
    {
        // The payload comes from CreatePayload, so toggles are saved as false while Premium is
        // inactive.
        premiumSettingsStore.Save(CreatePayload());
        SyncStatus = IsPremiumActive
            ? "Cambios guardados en el telefono"
            : "Cambios guardados; compra Premium para activarlos en el reloj.";
    }

    private async Task PurchaseAsync() =>
        await RunBillingAsync(async () =>
        {
            BillingStatus = $"Abriendo compra en {BillingProviderName}...";
            var result = await billingService.PurchasePremiumAsync();
            // The purchase result is applied even when it is neither active nor pending. In that
            // case both Premium flags are cleared.
            ApplyEntitlement(result, persist: true, syncToWear: true);
            BillingStatus = IsPremiumForcedLocked
                ? "Compra recibida, pero el modo prueba mantiene la vista gratis."
                : result.IsActive
                    ? $"Premium activado por {BillingProviderName}."
                    : result.IsPending
                        ? $"Compra pendiente de confirmacion en {BillingProviderName}."
                        : "No se completo la compra Premium.";
        });

    private async Task RestoreAsync() =>
        await RunBillingAsync(async () =>
        {
            BillingStatus = $"Restaurando compras en {BillingProviderName}...";
            var result = await billingService.RestorePremiumAsync();
            // Restore follows the same flow as purchase: save, display (masked if the test lock is
            // on), send to the watch, then report.
            ApplyEntitlement(result, persist: true, syncToWear: true);
            BillingStatus = IsPremiumForcedLocked
                ? "Compra restaurada, pero el modo prueba mantiene la vista gratis."
                : result.IsActive
                    ? "Compra Premium restaurada."
                    : result.IsPending
                        ? "Hay una compra pendiente de confirmacion."
                        : "No encontramos una compra Premium activa.";
        });

    private async Task SyncAsync()
    {
        try
        {
            IsSyncing = true;
            // Saving comes first, so local changes are kept even when the sync stops early. The
            // SyncStatus text that Save sets is replaced below.
            Save();

            if (!IsPremiumActive)
            {
                SyncStatus = "Compra Premium para sincronizar funciones avanzadas al reloj.";
                return;
            }

            var watches = await wearDataSyncService.GetConnectedWatchNamesAsync();
            // With no connected watch, nothing is sent, and the status explains why.
            if (watches.Count == 0)
            {
                SyncStatus = "No hay reloj Wear OS conectado.";
                return;
            }

            await wearDataSyncService.SendPremiumSettingsAsync(CreatePayload());
            SyncStatus = $"Premium sincronizado a {string.Join(", ", watches)}";
        }
        catch (Exception ex)
        {
            SyncStatus = $"No se pudo sincronizar Premium: {ex.Message}";
        }
        finally
        {
            // Reset in finally so the Sync command is enabled again after an early return or an
            // exception.
            IsSyncing = false;
        }
    }

    /// <summary>
    /// Wraps a billing action so the busy flag is cleared even when it fails. Any exception becomes
    /// a BillingStatus message instead of escaping the command.
    /// </summary>
    private async Task RunBillingAsync(Func<Task> action)
    {
        try
        {
            IsBillingBusy = true;
            await action();
        }
        catch (Exception ex)
        {
            BillingStatus = $"No se pudo consultar {BillingProviderName}: {ex.Message}";
        }
        finally
        {
            IsBillingBusy = false;
        }
    }

    private void ApplyEntitlement(PremiumEntitlement entitlement, bool persist, bool syncToWear)
    {
        // The real entitlement is saved even while the test lock is on, so turning the lock off
        // can bring it back.
        if (persist)
            billingStateStore.Save(entitlement);

        // With the lock on, the view sees PremiumEntitlement.None. For example, an active purchase
        // is shown with both flags false.
        var displayedEntitlement = IsPremiumForcedLocked
            ? PremiumEntitlement.None
            : entitlement;
        IsPremiumActive = displayedEntitlement.IsActive;
        IsPurchasePending = displayedEntitlement.IsPending;

        if (syncToWear)
            _ = SyncPremiumStateToWearAsync();
    }

    private async Task SyncPremiumStateToWearAsync()
    {
        try
        {
            await wearDataSyncService.SendPremiumSettingsAsync(CreatePayload());
            SyncStatus = IsPremiumActive
                ? "Estado Premium enviado al reloj."
                : "Estado sin Premium enviado al reloj.";
        }
        catch (Exception ex)
        {
            SyncStatus = $"No se pudo enviar estado Premium al reloj: {ex.Message}";
        }
    }

    /// <summary>
    /// Every feature flag is combined with IsPremiumActive using AND. For example,
    /// GoalAlertsEnabled true with Premium inactive sends false. Without Premium, all four flags go
    /// out false.
    /// </summary>
    private WearPremiumSettingsPayload CreatePayload() =>
        new(
            isPremiumActive: IsPremiumActive,
            goalAlertsEnabled: IsPremiumActive && GoalAlertsEnabled,
            varAlertsEnabled: IsPremiumActive && VarAlertsEnabled,
            finalAlertsEnabled: IsPremiumActive && FinalAlertsEnabled,
            tileEnabled: IsPremiumActive && TileEnabled);

    private void TogglePremiumTestLock()
    {
        // Also reached when the method is called by any route other than the command's canExecute
        // check.
        if (!IsInternalTestingEnabled)
        {
            BillingStatus = "Modo de prueba no disponible en esta version.";
            return;
        }

        IsPremiumForcedLocked = !IsPremiumForcedLocked;
        // The flag is saved before the stored entitlement is applied again, so ApplyEntitlement
        // masks it with the new lock state. The entitlement is not saved again, because it has not
        // changed.
        billingStateStore.SetTestingForceLocked(IsPremiumForcedLocked);
        ApplyEntitlement(billingStateStore.Load(), persist: false, syncToWear: true);
        BillingStatus = IsPremiumForcedLocked
            ? "Modo prueba: ahora puedes ver Pronostico y Premium como usuario gratis."
            : $"Modo prueba apagado: volvemos al estado real de {BillingProviderName}.";
    }

    /// <summary>
    /// Makes each command check its canExecute predicate again. Each cast assumes the command was
    /// created as a Command in the constructor.
    /// </summary>
    private void UpdateCommandStates()
    {
        ((Command)SyncCommand).ChangeCanExecute();
        ((Command)PurchaseCommand).ChangeCanExecute();
        ((Command)RestoreCommand).ChangeCanExecute();
        ((Command)RefreshBillingCommand).ChangeCanExecute();
        ((Command)TogglePremiumTestLockCommand).ChangeCanExecute();
    }
}
