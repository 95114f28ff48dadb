/*
 * Turns match actions into one shared flow: favorite selection, simulated events and real feed
 * changes each build a pipeline event and a match snapshot, then DispatchAsync records history,
 * pushes to connected Wear OS watches and hands the event to the SR7 sink. The three Process
 * methods first save the match as the favorite, while SyncSavedFavoriteAsync starts from the
 * favorite already stored. The two SR7-only methods skip the favorite store and the watch push and
 * call the sink directly. FavoriteSelected events never enter the history, so plain favorite
 * changes stay out of the event list.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class LiveMatchEventPipeline
{
    private readonly FavoriteMatchStore favoriteMatchStore;
    private readonly ILiveMatchStateService liveMatchStateService;
    private readonly IWearDataSyncService wearDataSyncService;
    private readonly LiveMatchEventHistoryStore historyStore;
    private readonly ISr7EventSink sr7EventSink;

    public LiveMatchEventPipeline(
        FavoriteMatchStore favoriteMatchStore,
        ILiveMatchStateService liveMatchStateService,
        IWearDataSyncService wearDataSyncService,
        LiveMatchEventHistoryStore historyStore,
        ISr7EventSink sr7EventSink)
    {
        this.favoriteMatchStore = favoriteMatchStore;
        this.liveMatchStateService = liveMatchStateService;
        this.wearDataSyncService = wearDataSyncService;
        this.historyStore = historyStore;
        this.sr7EventSink = sr7EventSink;
    }

    public async Task<LiveMatchPipelineResult> ProcessFavoriteSelectedAsync(
        WorldCupMatch match,
        CancellationToken cancellationToken = default)
    {
        var pipelineEvent = new LiveMatchPipelineEvent(
            match,
            LiveMatchPipelineEventType.FavoriteSelected,
            EventName: "Favorito",
            OccurredAt: DateTimeOffset.Now);

        // Saved before the snapshot and dispatch, so the match is stored as the favorite even if
        // sending later fails.
        favoriteMatchStore.SaveFavorite(match);

        var snapshot = liveMatchStateService.CreateFavoriteSnapshot(match);
        return await DispatchAsync(pipelineEvent, snapshot, "Favorito guardado", cancellationToken);
    }

    public async Task<LiveMatchPipelineResult> ProcessSimulatedEventAsync(
        WorldCupMatch match,
        string eventName,
        SimulatedMatchEventType eventType,
        CancellationToken cancellationToken = default)
    {
        // Upcoming and any other unmapped simulated type become FavoriteSelected, so they are not
        // recorded in the history.
        var pipelineEvent = new LiveMatchPipelineEvent(
            match,
            eventType.ToPipelineEventType(),
            EventName: eventName,
            OccurredAt: DateTimeOffset.Now);

        favoriteMatchStore.SaveFavorite(match);

        var snapshot = liveMatchStateService.CreateSimulatedSnapshot(match, eventType);
        return await DispatchAsync(pipelineEvent, snapshot, eventName, cancellationToken);
    }

    public async Task<LiveMatchPipelineResult> ProcessRealFeedChangeAsync(
        WorldCupMatch match,
        RealMatchFeedChange change,
        CancellationToken cancellationToken = default)
    {
        var pipelineEvent = new LiveMatchPipelineEvent(
            match,
            change.EventType,
            change.EventName,
            DateTimeOffset.Now,
            change.GoalByHomeTeam);

        favoriteMatchStore.SaveFavorite(match);

        // The change's event type can override the feed's status; see ToLiveMatchSnapshot.
        var snapshot = change.Snapshot.ToLiveMatchSnapshot(match, change.EventType);
        return await DispatchAsync(pipelineEvent, snapshot, change.EventName, cancellationToken);
    }

    /// <summary>
    /// Like ProcessRealFeedChangeAsync but with no favorite save and no watch push: it records
    /// history for non-favorite events and returns only whether the SR7 sink applied the event.
    /// </summary>
    public async Task<bool> ProcessRealFeedChangeForSr7Async(
        WorldCupMatch match,
        RealMatchFeedChange change,
        CancellationToken cancellationToken = default)
    {
        var pipelineEvent = new LiveMatchPipelineEvent(
            match,
            change.EventType,
            change.EventName,
            DateTimeOffset.Now,
            change.GoalByHomeTeam);

        var snapshot = change.Snapshot.ToLiveMatchSnapshot(match, change.EventType);
        // Same history rule as DispatchAsync: favorite selections are not logged.
        if (pipelineEvent.Type != LiveMatchPipelineEventType.FavoriteSelected)
        {
            historyStore.Add(new LiveMatchHistoryEntry(
                pipelineEvent.Match.MatchNumber,
                pipelineEvent.Match.MatchTitle,
                pipelineEvent.EventName,
                pipelineEvent.Type,
                snapshot.Minute,
                snapshot.HomeScore,
                snapshot.AwayScore,
                pipelineEvent.OccurredAt));
        }

        return await sr7EventSink.HandleAsync(pipelineEvent, snapshot, cancellationToken);
    }

    public async Task<LiveMatchPipelineResult?> SyncSavedFavoriteAsync(
        IReadOnlyList<WorldCupMatch> matches,
        CancellationToken cancellationToken = default)
    {
        // Returns null with no side effects when no stored favorite is found among the given
        // matches.
        var favorite = favoriteMatchStore.FindFavorite(matches);
        if (favorite is null)
        {
            return null;
        }

        var pipelineEvent = new LiveMatchPipelineEvent(
            favorite,
            LiveMatchPipelineEventType.FavoriteSelected,
            EventName: "Favorito",
            OccurredAt: DateTimeOffset.Now);
        var snapshot = liveMatchStateService.CreateFavoriteSnapshot(favorite);

        return await DispatchAsync(pipelineEvent, snapshot, "Favorito sincronizado", cancellationToken);
    }

    /// <summary>
    /// Pushes an existing snapshot to the SR7 sink only. The event is tagged FavoriteSelected and
    /// carries the snapshot's latest event text; nothing is written to history or sent to watches.
    /// </summary>
    public async Task<bool> SyncSr7SnapshotAsync(
        WorldCupMatch match,
        LiveMatchSnapshot snapshot,
        CancellationToken cancellationToken = default)
    {
        var pipelineEvent = new LiveMatchPipelineEvent(
            match,
            LiveMatchPipelineEventType.FavoriteSelected,
            snapshot.LatestEvent,
            DateTimeOffset.Now);

        return await sr7EventSink.HandleAsync(pipelineEvent, snapshot, cancellationToken);
    }

    /// <summary>
    /// Shared tail of the Process and Sync methods. The history entry is written first, then the
    /// watch send, then the SR7 sink; the sink runs whether or not the watch send worked. The
    /// result message joins both outcomes, e.g. with no watch and SR7 applied it is the no-watch
    /// message followed by " SR7 activado.".
    /// </summary>
    private async Task<LiveMatchPipelineResult> DispatchAsync(
        LiveMatchPipelineEvent pipelineEvent,
        LiveMatchSnapshot snapshot,
        string actionName,
        CancellationToken cancellationToken)
    {
        if (pipelineEvent.Type != LiveMatchPipelineEventType.FavoriteSelected)
        {
            historyStore.Add(new LiveMatchHistoryEntry(
                pipelineEvent.Match.MatchNumber,
                pipelineEvent.Match.MatchTitle,
                pipelineEvent.EventName,
                pipelineEvent.Type,
                snapshot.Minute,
                snapshot.HomeScore,
                snapshot.AwayScore,
                pipelineEvent.OccurredAt));
        }

        // With no connected watch, SendToWearAsync is skipped and a failed sync result carries the
        // empty watch list.
        var connectedWatches = await wearDataSyncService.GetConnectedWatchNamesAsync(cancellationToken);
        var wearResult = connectedWatches.Count == 0
            ? new LiveMatchSyncResult(false, "No hay reloj Wear OS conectado para enviar.", connectedWatches)
            : await SendToWearAsync(snapshot, connectedWatches, actionName, cancellationToken);
        var sr7Applied = await sr7EventSink.HandleAsync(pipelineEvent, snapshot, cancellationToken);
        var sr7Suffix = sr7Applied ? " SR7 activado." : string.Empty;

        return new LiveMatchPipelineResult(
            snapshot,
            wearResult,
            sr7Applied,
            wearResult.Message + sr7Suffix);
    }

    /// <summary>
    /// Maps the snapshot to the watch payload and sends it. Success needs both the data item and
    /// every message to go through; the message has the form "actionName: match title | diagnostic
    /// summary".
    /// </summary>
    private async Task<LiveMatchSyncResult> SendToWearAsync(
        LiveMatchSnapshot snapshot,
        IReadOnlyList<string> watches,
        string actionName,
        CancellationToken cancellationToken)
    {
        var wearPayload = WearMatchPayloadMapper.ToWearPayload(snapshot);
        var sendResult = await wearDataSyncService.SendFavoriteMatchAsync(wearPayload, cancellationToken);
        var diagnostic = sendResult.ToDiagnosticSummary();

        return new LiveMatchSyncResult(
            sendResult.DataItemSent && sendResult.AllMessagesSent,
            $"{actionName}: {snapshot.Match.MatchTitle} | {diagnostic}",
            watches);
    }
}

internal static class SimulatedMatchEventTypeExtensions
{
    /// <summary>
    /// Any simulated type without its own pipeline type, such as Upcoming, maps to
    /// FavoriteSelected.
    /// </summary>
    public static LiveMatchPipelineEventType ToPipelineEventType(this SimulatedMatchEventType eventType)
    {
        return eventType switch
        {
            SimulatedMatchEventType.Kickoff => LiveMatchPipelineEventType.Kickoff,
            SimulatedMatchEventType.Goal => LiveMatchPipelineEventType.Goal,
            SimulatedMatchEventType.Var => LiveMatchPipelineEventType.Var,
            SimulatedMatchEventType.Final => LiveMatchPipelineEventType.Final,
            _ => LiveMatchPipelineEventType.FavoriteSelected
        };
    }
}

internal static class RealMatchFeedSnapshotExtensions
{
    /// <summary>
    /// Builds a LiveMatchSnapshot from feed data. Goal, Var and Final event types force the
    /// matching status; any other type, or null, keeps the feed's own status. The event list holds
    /// only the feed's latest event at its minute, not the full match timeline.
    /// </summary>
    public static LiveMatchSnapshot ToLiveMatchSnapshot(
        this RealMatchFeedSnapshot snapshot,
        WorldCupMatch match,
        LiveMatchPipelineEventType? eventType = null)
    {
        var status = eventType switch
        {
            LiveMatchPipelineEventType.Goal => LiveMatchStatus.Goal,
            LiveMatchPipelineEventType.Var => LiveMatchStatus.Var,
            LiveMatchPipelineEventType.Final => LiveMatchStatus.Finished,
            _ => snapshot.Status
        };

        return new LiveMatchSnapshot(
            match,
            snapshot.HomeScore,
            snapshot.AwayScore,
            snapshot.Minute,
            status,
            snapshot.LatestEvent,
            new[] { new LiveMatchEvent(snapshot.Minute, snapshot.LatestEvent) });
    }
}
