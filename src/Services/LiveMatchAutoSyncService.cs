/*
 * Pushes a favorite match's live snapshot to connected Wear OS watches and reports the outcome as
 * a LiveMatchSyncResult. Each public method picks a match and builds a snapshot through the live
 * state service. It then hands the snapshot to SendSnapshotAsync, which checks for connected
 * watches, maps the snapshot to a wear payload and sends it. The two save methods store the match
 * as favorite before sending, so it stays saved even when no watch receives it.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed record LiveMatchSyncResult(
    bool Sent,
    string Message,
    IReadOnlyList<string> WatchNames);

public sealed class LiveMatchAutoSyncService
{
    private readonly FavoriteMatchStore _favoriteMatchStore;
    private readonly ILiveMatchStateService _liveMatchStateService;
    private readonly IWearDataSyncService _wearDataSyncService;

    public LiveMatchAutoSyncService(
        FavoriteMatchStore favoriteMatchStore,
        ILiveMatchStateService liveMatchStateService,
        IWearDataSyncService wearDataSyncService)
    {
        _favoriteMatchStore = favoriteMatchStore;
        _liveMatchStateService = liveMatchStateService;
        _wearDataSyncService = wearDataSyncService;
    }

    /// <summary>
    /// Returns null, without contacting any watch, when no stored favorite is found in matches.
    /// </summary>
    public async Task<LiveMatchSyncResult?> SyncSavedFavoriteAsync(
        IReadOnlyList<WorldCupMatch> matches,
        CancellationToken cancellationToken = default)
    {
        var favorite = _favoriteMatchStore.FindFavorite(matches);
        if (favorite is null)
        {
            return null;
        }

        var snapshot = _liveMatchStateService.CreateFavoriteSnapshot(favorite);
        return await SendSnapshotAsync(favorite, snapshot, "Favorito sincronizado", cancellationToken);
    }

    public async Task<LiveMatchSyncResult> SaveAndSyncFavoriteAsync(
        WorldCupMatch match,
        CancellationToken cancellationToken = default)
    {
        _favoriteMatchStore.SaveFavorite(match);
        var snapshot = _liveMatchStateService.CreateFavoriteSnapshot(match);
        return await SendSnapshotAsync(match, snapshot, "Favorito guardado y enviado", cancellationToken);
    }

    public async Task<LiveMatchSyncResult> SaveAndSyncEventAsync(
        WorldCupMatch match,
        string eventName,
        SimulatedMatchEventType eventType,
        CancellationToken cancellationToken = default)
    {
        // Also marks the match as favorite, then sends a snapshot built for the given simulated
        // event type instead of the plain favorite snapshot.
        _favoriteMatchStore.SaveFavorite(match);
        var snapshot = _liveMatchStateService.CreateSimulatedSnapshot(match, eventType);
        return await SendSnapshotAsync(match, snapshot, $"{eventName} enviado", cancellationToken);
    }

    private async Task<LiveMatchSyncResult> SendSnapshotAsync(
        WorldCupMatch match,
        LiveMatchSnapshot snapshot,
        string successMessage,
        CancellationToken cancellationToken)
    {
        var watches = await _wearDataSyncService.GetConnectedWatchNamesAsync(cancellationToken);
        // With no connected watch, nothing is mapped or sent, and the empty name list is returned
        // with Sent false.
        if (watches.Count == 0)
        {
            return new LiveMatchSyncResult(
                false,
                "No hay reloj Wear OS conectado para enviar.",
                watches);
        }

        var payload = WearMatchPayloadMapper.ToWearPayload(snapshot);
        var sendResult = await _wearDataSyncService.SendFavoriteMatchAsync(payload, cancellationToken);
        // Counts as sent only when both the data item and every message went out; otherwise the
        // result message carries the diagnostic summary.
        var sent = sendResult.DataItemSent && sendResult.AllMessagesSent;

        return new LiveMatchSyncResult(
            sent,
            sent
                ? $"{successMessage} a {string.Join(", ", watches)}: {match.MatchTitle}"
                : $"No se pudo enviar al reloj: {match.MatchTitle} | {sendResult.ToDiagnosticSummary()}",
            watches);
    }
}
