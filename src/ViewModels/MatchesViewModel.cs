/*
 * Drives the match list screen. It loads the group-stage schedule, polls the real score feed for
 * each match, and pushes the favorite match to the watch and the SR7 sink through a shared event
 * pipeline. LoadMatchesAsync does a full reload, and StartLiveRefresh/StopLiveRefresh run a timed
 * polling loop. Both go through RefreshLiveMatchesAsync, which a reentrancy flag keeps from
 * overlapping. Per-match score checkpoints in Preferences let DetectChange report a goal whenever
 * the score has risen since the last saved snapshot. Results and failures go into bindable status
 * strings rather than being thrown to the UI.
 */
using Mundial2026.Models;
using Mundial2026.Services;
using System.Windows.Input;

namespace Mundial2026.ViewModels;

public sealed class MatchesViewModel : BindableObject
{
    /// <summary>
    /// Wait between polling passes of the live loop; the first pass of StartLiveRefresh runs at
    /// once without this delay.
    /// </summary>
    private const int LiveRefreshIntervalSeconds = 15;
    private readonly WorldCupDataService worldCupDataService = new();
    private readonly FavoriteMatchStore favoriteMatchStore = new();
    private readonly ILiveMatchStateService liveMatchStateService = new LiveMatchStateService();
    private readonly IWearDataSyncService wearDataSyncService = WearDataSyncServiceFactory.Create();
    private readonly LiveMatchEventHistoryStore liveMatchEventHistoryStore = new();
    /// <summary>
    /// Assigned in the constructor because it needs the other instance fields, which field
    /// initializers cannot reference.
    /// </summary>
    private readonly LiveMatchEventPipeline liveMatchEventPipeline;
    private readonly IRealMatchFeedService realMatchFeedService = new EspnRealMatchFeedService();
    private readonly RealMatchFeedChangeDetector realMatchFeedChangeDetector = new();

    private IReadOnlyList<WorldCupMatch> matches = Array.Empty<WorldCupMatch>();
    private bool isRefreshing;
    private bool isDemoModeEnabled;
    /// <summary>
    /// Reentrancy guard for RefreshLiveMatchesAsync, so a timed pass and a reload-triggered pass
    /// never poll the feed at the same time.
    /// </summary>
    private bool isLiveAutoRefreshing;
    private string sourceSummary = "Fuente pendiente";
    private string wearStatus = "Reloj listo";
    private string favoriteMatchSummary = "Favorito: sin seleccionar";
    private string latestEventSummary = "Eventos: sin actividad";
    /// <summary>
    /// Non-null while a live loop is running; StartLiveRefresh uses it to avoid starting a second
    /// loop.
    /// </summary>
    private CancellationTokenSource? liveRefreshCancellationTokenSource;
    /// <summary>
    /// Key prefix for per-match score checkpoints; the match number is appended, so each match has
    /// its own stored "home|away|unixMillis" value.
    /// </summary>
    private const string LiveScoreCheckpointPrefix = "copa7.live_score_checkpoint.";

    public MatchesViewModel()
    {
        liveMatchEventPipeline = new LiveMatchEventPipeline(
            favoriteMatchStore,
            liveMatchStateService,
            wearDataSyncService,
            liveMatchEventHistoryStore,
            Sr7EventSinkFactory.Create());
        // The canExecute check reads IsRefreshing, whose setter calls ChangeCanExecute, so the
        // button is disabled while a reload is running.
        RefreshCommand = new Command(async () => await LoadMatchesAsync(), () => !IsRefreshing);
        ToggleDemoModeCommand = new Command(ToggleDemoMode);
        SendToWatchCommand = new Command<WorldCupMatch>(async match => await SendToWatchAsync(match));
        // The four event commands differ only in the label and simulated event type passed to the
        // pipeline.
        SendLiveEventToWatchCommand = new Command<WorldCupMatch>(async match => await SendEventToWatchAsync(match, "Inicio", SimulatedMatchEventType.Kickoff));
        SendGoalEventToWatchCommand = new Command<WorldCupMatch>(async match => await SendEventToWatchAsync(match, "Gol", SimulatedMatchEventType.Goal));
        SendVarEventToWatchCommand = new Command<WorldCupMatch>(async match => await SendEventToWatchAsync(match, "VAR", SimulatedMatchEventType.Var));
        SendFinalEventToWatchCommand = new Command<WorldCupMatch>(async match => await SendEventToWatchAsync(match, "Final", SimulatedMatchEventType.Final));
        PullRealFeedCommand = new Command<WorldCupMatch>(async match => await PullRealFeedAsync(match));
        OpenLiveMatchCommand = new Command<WorldCupMatch>(async match => await OpenLiveMatchAsync(match));
    }

    public IReadOnlyList<WorldCupMatch> Matches
    {
        get => matches;
        // Also raises notifications for the two summaries, because MatchSummary is computed from
        // the match count.
        private set
        {
            matches = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(MatchSummary));
            OnPropertyChanged(nameof(FavoriteMatchSummary));
        }
    }

    public ICommand RefreshCommand { get; }

    public ICommand ToggleDemoModeCommand { get; }

    public ICommand SendToWatchCommand { get; }

    public ICommand SendLiveEventToWatchCommand { get; }

    public ICommand SendGoalEventToWatchCommand { get; }

    public ICommand SendVarEventToWatchCommand { get; }

    public ICommand SendFinalEventToWatchCommand { get; }

    public ICommand PullRealFeedCommand { get; }

    public ICommand OpenLiveMatchCommand { get; }

    public string MatchSummary => $"{Matches.Count} partidos de fase de grupos";

    public bool IsInternalTestingEnabled => AppBuildMode.InternalTestingEnabled;

    public string LatestEventSummary
    {
        get => latestEventSummary;
        private set
        {
            latestEventSummary = value;
            OnPropertyChanged();
        }
    }

    public bool IsDemoModeEnabled
    {
        get => isDemoModeEnabled;
        private set
        {
            isDemoModeEnabled = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(DemoModeButtonText));
        }
    }

    public string DemoModeButtonText => IsDemoModeEnabled ? "Ocultar pruebas" : "Pruebas";

    public bool IsWatchFeaturesVisible => false;

    public string FavoriteMatchSummary
    {
        get => favoriteMatchSummary;
        private set
        {
            favoriteMatchSummary = value;
            OnPropertyChanged();
        }
    }

    public string SourceSummary
    {
        get => sourceSummary;
        private set
        {
            sourceSummary = value;
            OnPropertyChanged();
        }
    }

    public string WearStatus
    {
        get => wearStatus;
        private set
        {
            wearStatus = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// Public setter; any assignment also re-evaluates RefreshCommand's availability.
    /// </summary>
    public bool IsRefreshing
    {
        get => isRefreshing;
        set
        {
            isRefreshing = value;
            OnPropertyChanged();
            ((Command)RefreshCommand).ChangeCanExecute();
        }
    }

    /// <summary>
    /// Full reload: schedule, then live scores for every match, then summaries, then the saved
    /// favorite's sync.
    /// </summary>
    public async Task LoadMatchesAsync()
    {
        // A second invocation while one is in flight returns at once instead of queueing.
        if (IsRefreshing)
        {
            return;
        }

        try
        {
            IsRefreshing = true;
            var loadedMatches = await worldCupDataService.GetGroupStageMatchesAsync();
            // Must be assigned before the live refresh, because RefreshLiveMatchesAsync and the
            // favorite lookup both iterate Matches.
            Matches = loadedMatches;
            await RefreshLiveMatchesAsync(syncSr7Favorite: true);
            UpdateFavoriteSummary();
            UpdateLatestEventSummary();
            // Catches its own exceptions and reports them through WearStatus, so a sync failure
            // here does not replace the schedule source text.
            await AutoSyncSavedFavoriteAsync();
            // Reached only when every step above succeeded; a failure goes to the catch below.
            SourceSummary = $"Calendario: {worldCupDataService.SourceName} | Marcadores: ESPN";
        }
        catch (Exception ex)
        {
            SourceSummary = $"No se pudo actualizar el calendario: {ex.Message}";
        }
        finally
        {
            // Runs on success and failure alike, so the refresh command is always re-enabled.
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Fires an immediate refresh and the periodic loop without awaiting either; both observe the
    /// same token. If the immediate pass is still running when the loop's first pass begins, the
    /// guard flag skips that pass.
    /// </summary>
    public void StartLiveRefresh()
    {
        if (liveRefreshCancellationTokenSource is not null)
        {
            return;
        }

        liveRefreshCancellationTokenSource = new CancellationTokenSource();
        _ = RefreshLiveMatchesAsync(syncSr7Favorite: true, cancellationToken: liveRefreshCancellationTokenSource.Token);
        _ = RunLiveRefreshLoopAsync(liveRefreshCancellationTokenSource.Token);
    }

    /// <summary>
    /// Cancelling stops the loop at its next delay or feed call; clearing the field lets a later
    /// StartLiveRefresh create a fresh source.
    /// </summary>
    public void StopLiveRefresh()
    {
        liveRefreshCancellationTokenSource?.Cancel();
        liveRefreshCancellationTokenSource = null;
    }

    /// <summary>
    /// Each iteration waits first, then refreshes. Cancellation ends the loop. Any other exception
    /// is written to WearStatus and the loop carries on to the next interval.
    /// </summary>
    private async Task RunLiveRefreshLoopAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                await Task.Delay(TimeSpan.FromSeconds(LiveRefreshIntervalSeconds), cancellationToken);
                await RefreshLiveMatchesAsync(syncSr7Favorite: true, cancellationToken: cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex)
            {
                WearStatus = $"Auto-refresco detenido: {ex.Message}";
            }
        }
    }

    /// <summary>
    /// Marks the match as favorite through the pipeline and shows the pipeline's message. A null
    /// parameter, such as an unbound command, does nothing.
    /// </summary>
    private async Task SendToWatchAsync(WorldCupMatch? match)
    {
        if (match is null)
        {
            return;
        }

        try
        {
            var result = await liveMatchEventPipeline.ProcessFavoriteSelectedAsync(match);
            UpdateFavoriteSummary();
            UpdateLatestEventSummary();
            WearStatus = result.Message;
        }
        catch (Exception ex)
        {
            WearStatus = $"No se pudo enviar al reloj: {ex.Message}";
        }
    }

    private static async Task OpenLiveMatchAsync(WorldCupMatch? match)
    {
        if (match is null)
        {
            return;
        }

        // Passes only the match number as a query parameter, so the live page must find the match
        // from that number.
        await Shell.Current.GoToAsync($"LiveMatchPage?matchNumber={match.MatchNumber}");
    }

    /// <summary>
    /// Forwards a simulated event, not one from the feed, so the real-feed checkpoint is not
    /// touched here.
    /// </summary>
    private async Task SendEventToWatchAsync(WorldCupMatch? match, string eventName, SimulatedMatchEventType eventType)
    {
        if (match is null)
        {
            return;
        }

        try
        {
            var result = await liveMatchEventPipeline.ProcessSimulatedEventAsync(match, eventName, eventType);
            UpdateFavoriteSummary();
            UpdateLatestEventSummary();
            WearStatus = result.Message;
        }
        catch (Exception ex)
        {
            WearStatus = $"No se pudo enviar {eventName} al reloj: {ex.Message}";
        }
    }

    /// <summary>
    /// Manual one-match pull. Unlike the polling pass, it sends the change through
    /// ProcessRealFeedChangeAsync rather than the SR7-specific paths.
    /// </summary>
    private async Task PullRealFeedAsync(WorldCupMatch? match)
    {
        if (match is null)
        {
            return;
        }

        try
        {
            var snapshot = await realMatchFeedService.GetSnapshotAsync(match);
            if (snapshot is null)
            {
                WearStatus = $"Feed real sin cambios: {match.MatchTitle}";
                return;
            }

            // Order matters: the change is detected before the match and the checkpoint are
            // overwritten, otherwise the score comparison would see no increase.
            var change = DetectChange(match, snapshot);
            ApplyLiveSnapshot(match, snapshot);
            SaveLiveScoreCheckpoint(match, snapshot);
            var result = await liveMatchEventPipeline.ProcessRealFeedChangeAsync(match, change);
            UpdateFavoriteSummary();
            UpdateLatestEventSummary();
            WearStatus = $"Feed real: {result.Message}";
        }
        catch (Exception ex)
        {
            WearStatus = $"No se pudo leer feed real: {ex.Message}";
        }
    }

    /// <summary>
    /// With syncSr7Favorite false, only the favorite is polled. Every caller in this class passes
    /// true, which polls every match.
    /// </summary>
    private async Task RefreshLiveMatchesAsync(bool syncSr7Favorite = false, CancellationToken cancellationToken = default)
    {
        if (isLiveAutoRefreshing)
        {
            return;
        }

        // Set before the try so the finally always clears it, even when cancellation is rethrown.
        isLiveAutoRefreshing = true;

        try
        {
            var favoriteMatch = favoriteMatchStore.FindFavorite(Matches);
            // Limits SR7 to one successful sync per pass. The first candidate in list order whose
            // sync returns true wins, so a favorite later in the list may be skipped if another
            // live match syncs first.
            var sr7SyncedThisRefresh = false;
            var matchesToRefresh = Matches
                .Where(match => syncSr7Favorite || match.MatchNumber == favoriteMatch?.MatchNumber)
                .ToArray();
            foreach (var match in matchesToRefresh)
            {
                try
                {
                    // Checked before each match so a stop request ends the pass between feed
                    // calls.
                    cancellationToken.ThrowIfCancellationRequested();
                    var snapshot = await realMatchFeedService.GetSnapshotAsync(match, cancellationToken);
                    if (snapshot is null)
                    {
                        // A null snapshot means the feed had nothing for this match; its state and
                        // checkpoint stay unchanged.
                        continue;
                    }

                    var change = DetectChange(match, snapshot);
                    ApplyLiveSnapshot(match, snapshot);
                    SaveLiveScoreCheckpoint(match, snapshot);
                    // The favorite is pushed to the watch on every pass with data, whatever the
                    // event type, and a later SR7 success or error can overwrite this status.
                    if (match.MatchNumber == favoriteMatch?.MatchNumber)
                    {
                        var liveSnapshot = snapshot.ToLiveMatchSnapshot(match, change.EventType);
                        var syncResult = await wearDataSyncService.SendFavoriteMatchAsync(WearMatchPayloadMapper.ToWearPayload(liveSnapshot), cancellationToken);
                        WearStatus = $"Reloj actualizado: {match.MatchTitle} {snapshot.HomeScore}-{snapshot.AwayScore} {snapshot.Minute} | {syncResult.ToDiagnosticSummary()}";
                    }

                    if (syncSr7Favorite
                        && !sr7SyncedThisRefresh
                        && (match.MatchNumber == favoriteMatch?.MatchNumber || IsAutoSr7Candidate(snapshot)))
                    {
                        // Discrete events (goal, red card, VAR, final) go through the event path;
                        // anything else only mirrors the current snapshot.
                        var synced = IsSr7Event(change.EventType)
                            ? await liveMatchEventPipeline.ProcessRealFeedChangeForSr7Async(match, change, cancellationToken)
                            : await liveMatchEventPipeline.SyncSr7SnapshotAsync(match, snapshot.ToLiveMatchSnapshot(match, change.EventType), cancellationToken);
                        if (synced)
                        {
                            sr7SyncedThisRefresh = true;
                            WearStatus = $"SR7 actualizado: {match.MatchTitle} {snapshot.HomeScore}-{snapshot.AwayScore} {snapshot.Minute}";
                        }
                    }
                }
                catch (OperationCanceledException)
                {
                    // Rethrown so cancellation ends the whole pass rather than being recorded as a
                    // per-match failure.
                    throw;
                }
                catch (Exception ex)
                {
                    // Other per-match errors are recorded and the loop moves on, so one failing
                    // match does not block the rest.
                    WearStatus = $"Refresh fallo en #{match.MatchNumber}: {ex.Message}";
                }
            }
        }
        finally
        {
            isLiveAutoRefreshing = false;
        }
    }

    /// <summary>
    /// Lets a non-favorite match take the pass's single SR7 slot only while it is in play; finished
    /// and scheduled matches never qualify unless they are the favorite.
    /// </summary>
    private static bool IsAutoSr7Candidate(RealMatchFeedSnapshot snapshot)
    {
        return snapshot.Status is LiveMatchStatus.Live or LiveMatchStatus.Goal or LiveMatchStatus.Var;
    }

    private static bool IsSr7Event(LiveMatchPipelineEventType eventType)
    {
        return eventType is LiveMatchPipelineEventType.Goal
            or LiveMatchPipelineEventType.RedCard
            or LiveMatchPipelineEventType.Var
            or LiveMatchPipelineEventType.Final;
    }

    /// <summary>
    /// Maps feed status to the Spanish phase label shown on the card. Any status not listed,
    /// including unknown ones, shows as "Programado".
    /// </summary>
    private static void ApplyLiveSnapshot(WorldCupMatch match, RealMatchFeedSnapshot snapshot)
    {
        var phase = snapshot.Status switch
        {
            LiveMatchStatus.Finished => "Final",
            LiveMatchStatus.Goal => "Gol",
            LiveMatchStatus.Var => "VAR",
            LiveMatchStatus.Live => "En vivo",
            _ => "Programado"
        };

        match.ApplyLiveSnapshot(snapshot.HomeScore, snapshot.AwayScore, snapshot.Minute, phase, snapshot.LatestEvent);
        // Shootout scores are applied separately, after the regular score and phase.
        match.ApplyShootoutScore(snapshot.HomeShootoutScore, snapshot.AwayShootoutScore);
    }

    private void UpdateFavoriteSummary()
    {
        var favoriteMatch = favoriteMatchStore.FindFavorite(Matches);
        FavoriteMatchSummary = favoriteMatch is null
            ? "Favorito: sin seleccionar"
            : $"Favorito: {favoriteMatch.MatchTitle}";
    }

    private void UpdateLatestEventSummary()
    {
        // Takes the first entry of GetRecent as the latest, so this relies on that list being
        // newest-first.
        var latestEvent = liveMatchEventHistoryStore.GetRecent().FirstOrDefault();
        LatestEventSummary = latestEvent is null
            ? "Eventos: sin actividad"
            : $"Ultimo evento: {latestEvent.EventName} | {latestEvent.MatchTitle} | {latestEvent.Minute}";
    }

    private void ToggleDemoMode()
    {
        // In builds without internal testing the flag is forced off, so a toggle can never enable
        // demo mode there.
        if (!IsInternalTestingEnabled)
        {
            IsDemoModeEnabled = false;
            WearStatus = "Modo de pruebas no disponible en esta version.";
            return;
        }

        IsDemoModeEnabled = !IsDemoModeEnabled;
        WearStatus = IsDemoModeEnabled ? "Modo de pruebas activado." : "Modo de pruebas oculto.";
    }

    /// <summary>
    /// When the feed has a snapshot, it syncs the favorite to SR7 as RefreshLiveMatchesAsync does.
    /// Otherwise it falls back to the pipeline's saved-favorite sync, and a null result leaves the
    /// status unchanged.
    /// </summary>
    private async Task AutoSyncSavedFavoriteAsync()
    {
        try
        {
            var favoriteMatch = favoriteMatchStore.FindFavorite(Matches);
            if (favoriteMatch is null)
            {
                return;
            }

            var snapshot = await realMatchFeedService.GetSnapshotAsync(favoriteMatch);
            if (snapshot is not null)
            {
                var change = DetectChange(favoriteMatch, snapshot);
                ApplyLiveSnapshot(favoriteMatch, snapshot);
                SaveLiveScoreCheckpoint(favoriteMatch, snapshot);
                var synced = IsSr7Event(change.EventType)
                    ? await liveMatchEventPipeline.ProcessRealFeedChangeForSr7Async(favoriteMatch, change)
                    : await liveMatchEventPipeline.SyncSr7SnapshotAsync(favoriteMatch, snapshot.ToLiveMatchSnapshot(favoriteMatch, change.EventType));
                UpdateLatestEventSummary();
                WearStatus = synced
                    ? $"Favorito en vivo sincronizado: {favoriteMatch.MatchTitle} {snapshot.HomeScore}-{snapshot.AwayScore} {snapshot.Minute}"
                    : $"Favorito en vivo listo: {favoriteMatch.MatchTitle} {snapshot.HomeScore}-{snapshot.AwayScore} {snapshot.Minute}";
                return;
            }

            var result = await liveMatchEventPipeline.SyncSavedFavoriteAsync(Matches);
            if (result is not null)
            {
                UpdateLatestEventSummary();
                WearStatus = result.Message;
            }
        }
        catch (Exception ex)
        {
            WearStatus = $"Favorito guardado, pero no se pudo sincronizar: {ex.Message}";
        }
    }

    /// <summary>
    /// Overrides the detector's result with a goal whenever either score is above the stored
    /// checkpoint. For example, a checkpoint of "1|0|…" and a snapshot of 2-0 gives "Gol" plus the
    /// home team code, with GoalByHomeTeam true.
    /// </summary>
    private RealMatchFeedChange DetectChange(WorldCupMatch match, RealMatchFeedSnapshot snapshot)
    {
        var change = realMatchFeedChangeDetector.Detect(match, snapshot);
        var checkpoint = LoadLiveScoreCheckpoint(match);
        // Without a readable checkpoint, as on a match's first poll, the detector's result is used
        // as is.
        if (checkpoint is null)
        {
            return change;
        }

        var homeScored = snapshot.HomeScore > checkpoint.Value.Home;
        var awayScored = snapshot.AwayScore > checkpoint.Value.Away;
        // Equal or lower scores, such as a disallowed goal, fall back to the detector's result.
        if (!homeScored && !awayScored)
        {
            return change;
        }

        // When both sides rose since the checkpoint (0-0 to 1-1), only the home team is reported
        // as scorer.
        var scorer = homeScored ? WearMatchPayloadMapper.TeamCode(match.HomeTeam) : WearMatchPayloadMapper.TeamCode(match.AwayTeam);
        return new RealMatchFeedChange(
            Snapshot: snapshot,
            EventType: LiveMatchPipelineEventType.Goal,
            EventName: $"Gol {scorer}",
            GoalByHomeTeam: homeScored);
    }

    private static (int Home, int Away)? LoadLiveScoreCheckpoint(WorldCupMatch match)
    {
        // Reads only the first two fields; the trailing timestamp written by
        // SaveLiveScoreCheckpoint is ignored here.
        var raw = Preferences.Default.Get($"{LiveScoreCheckpointPrefix}{match.MatchNumber}", string.Empty);
        if (string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        var parts = raw.Split('|');
        // A missing field or a non-integer score is treated as no checkpoint instead of throwing.
        if (parts.Length < 2
            || !int.TryParse(parts[0], out var home)
            || !int.TryParse(parts[1], out var away))
        {
            return null;
        }

        return (home, away);
    }

    private static void SaveLiveScoreCheckpoint(WorldCupMatch match, RealMatchFeedSnapshot snapshot)
    {
        // Overwrites the previous checkpoint on every applied snapshot, so the next comparison is
        // against the latest seen score.
        Preferences.Default.Set(
            $"{LiveScoreCheckpointPrefix}{match.MatchNumber}",
            $"{snapshot.HomeScore}|{snapshot.AwayScore}|{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}");
    }
}
