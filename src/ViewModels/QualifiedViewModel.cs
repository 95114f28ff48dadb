/*
 * Backs a page that shows qualification rules, qualified teams and knockout bracket matches.
 * LoadQualifiedAsync reloads all three lists from the data service. Between reloads, live scores
 * are patched onto bracket matches that are in progress. StartAutoRefresh runs a loop that polls
 * the match feed every 15 seconds for confirmed matches that kicked off within the last four
 * hours, and does a full reload on every fourth tick. IsRefreshing is shared state: it disables
 * the refresh command, turns a second full load into a no-op and makes a live-score pass skip
 * while a load runs.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text.Json;
using System.Windows.Input;
using Mundial2026.Models;
using Mundial2026.Services;

namespace Mundial2026.ViewModels;

public sealed class QualifiedViewModel : BindableObject
{
    /// <summary>
    /// Together with FullRefreshEveryTicks this gives a live-score pass about every 15 seconds and
    /// a full reload about every 4 × 15 = 60 seconds, since each tick waits 15 seconds plus the
    /// time of the previous work.
    /// </summary>
    private const int LiveRefreshIntervalSeconds = 15;
    private const int FullRefreshEveryTicks = 4;

    private readonly WorldCupDataService worldCupDataService = new();
    private readonly IRealMatchFeedService realMatchFeedService = new EspnRealMatchFeedService();
    private readonly FavoriteMatchStore favoriteMatchStore = new();
    private readonly ILiveMatchStateService liveMatchStateService = new LiveMatchStateService();
    private readonly IWearDataSyncService wearDataSyncService = WearDataSyncServiceFactory.Create();
    private readonly LiveMatchEventHistoryStore liveMatchEventHistoryStore = new();
    /// <summary>
    /// Assigned in the constructor because it takes the other service fields, which field
    /// initializers cannot reference.
    /// </summary>
    private readonly LiveMatchEventPipeline liveMatchEventPipeline;
    private bool isRefreshing;
    private string title = "Clasificados";
    private string description = "Cargando informacion de clasificacion...";
    private string sourceSummary = "Fuente pendiente";
    private string bracketActionStatus = "Llaves listas";
    /// <summary>
    /// Non-null only between StartAutoRefresh and StopAutoRefresh, which is how StartAutoRefresh
    /// avoids starting a second loop.
    /// </summary>
    private CancellationTokenSource? refreshCancellationTokenSource;

    public QualifiedViewModel()
    {
        liveMatchEventPipeline = new LiveMatchEventPipeline(
            favoriteMatchStore,
            liveMatchStateService,
            wearDataSyncService,
            liveMatchEventHistoryStore,
            Sr7EventSinkFactory.Create());

        // CanExecute reads IsRefreshing, so the IsRefreshing setter must call ChangeCanExecute for
        // bound buttons to enable again.
        RefreshCommand = new Command(
            async () => await LoadQualifiedAsync(),
            () => !IsRefreshing);

        // Both bracket commands receive the tapped BracketMatch as their parameter, and their
        // handlers return early on null.
        OpenBracketLiveMatchCommand = new Command<BracketMatch>(async match => await OpenBracketLiveMatchAsync(match));
        ShowBracketFloatingCommand = new Command<BracketMatch>(async match => await ShowBracketFloatingAsync(match));
    }

    public ObservableCollection<string> Rules { get; } = [];

    public ObservableCollection<QualifiedTeam> QualifiedTeams { get; } = [];

    public ObservableCollection<BracketMatch> BracketMatches { get; } = [];

    public ICommand RefreshCommand { get; }

    public ICommand OpenBracketLiveMatchCommand { get; }

    public ICommand ShowBracketFloatingCommand { get; }

    public string Title
    {
        get => title;
        private set
        {
            title = value;
            OnPropertyChanged(nameof(Title));
        }
    }

    public string Description
    {
        get => description;
        private set
        {
            description = value;
            OnPropertyChanged(nameof(Description));
        }
    }

    public string SourceSummary
    {
        get => sourceSummary;
        private set
        {
            sourceSummary = value;
            OnPropertyChanged(nameof(SourceSummary));
        }
    }

    public string BracketActionStatus
    {
        get => bracketActionStatus;
        private set
        {
            bracketActionStatus = value;
            OnPropertyChanged(nameof(BracketActionStatus));
        }
    }

    /// <summary>
    /// Computed from the collection, so it raises no change notification of its own;
    /// LoadQualifiedAsync raises this and the other derived properties explicitly after refilling
    /// the lists.
    /// </summary>
    public string QualifiedSummary => QualifiedTeams.Count == 0
        ? "Aun no hay clasificados"
        : $"{QualifiedTeams.Count} selecciones clasificadas";

    public bool HasQualifiedTeams => QualifiedTeams.Count > 0;

    public string BracketSummary => BracketMatches.Count == 0
        ? "Llaves pendientes"
        : $"{BracketMatches.Count} cruces detectados";

    public bool HasBracketMatches => BracketMatches.Count > 0;

    /// <summary>
    /// Looks only at the teams list, so a page with bracket matches but no qualified teams still
    /// counts as empty.
    /// </summary>
    public bool IsEmpty => !HasQualifiedTeams;

    public bool IsRefreshing
    {
        get => isRefreshing;
        set
        {
            isRefreshing = value;
            OnPropertyChanged(nameof(IsRefreshing));
            ((Command)RefreshCommand).ChangeCanExecute();
        }
    }

    /// <summary>
    /// A second call without StopAutoRefresh is a no-op; the loop task is discarded and runs until
    /// its token is cancelled.
    /// </summary>
    public void StartAutoRefresh()
    {
        if (refreshCancellationTokenSource is not null)
        {
            return;
        }

        refreshCancellationTokenSource = new CancellationTokenSource();
        _ = RunRefreshLoopAsync(refreshCancellationTokenSource.Token);
    }

    public void StopAutoRefresh()
    {
        // Cancelling makes the pending Task.Delay in the loop throw, so the loop breaks; clearing
        // the field lets a later StartAutoRefresh start a fresh loop.
        refreshCancellationTokenSource?.Cancel();
        refreshCancellationTokenSource?.Dispose();
        refreshCancellationTokenSource = null;
    }

    public async Task LoadQualifiedAsync(CancellationToken cancellationToken = default)
    {
        // Prevents overlapping loads, such as a manual refresh during a timed reload; the second
        // caller returns at once without waiting for the first.
        if (IsRefreshing)
        {
            return;
        }

        try
        {
            IsRefreshing = true;
            var overview = await worldCupDataService.GetQualificationOverviewAsync(cancellationToken);

            Title = overview.Title;
            Description = overview.Description;

            // The lists are cleared only after the fetch has succeeded, so a failed fetch leaves
            // the previous data on screen.
            Rules.Clear();
            QualifiedTeams.Clear();
            BracketMatches.Clear();

            foreach (var rule in overview.Rules)
            {
                Rules.Add(rule);
            }

            foreach (var team in overview.QualifiedTeams)
            {
                QualifiedTeams.Add(team);
            }

            foreach (var match in overview.BracketMatches)
            {
                BracketMatches.Add(match);
            }

            // The timestamp uses the device's local clock, while the live-match window uses
            // Eastern time.
            SourceSummary = $"Calendario: {worldCupDataService.SourceName} | Clasificacion: ESPN | Actualizado: {DateTime.Now:h:mm:ss tt}";
            OnPropertyChanged(nameof(QualifiedSummary));
            OnPropertyChanged(nameof(HasQualifiedTeams));
            OnPropertyChanged(nameof(BracketSummary));
            OnPropertyChanged(nameof(HasBracketMatches));
            OnPropertyChanged(nameof(IsEmpty));
        }
        catch (Exception ex) when (!cancellationToken.IsCancellationRequested)
        {
            // The timed loop catches only cancellation, so a failed reload must end here.
            SourceSummary = $"No se pudo actualizar la clasificacion: {ex.Message}";
        }
        finally
        {
            // Runs after success, failure and cancellation, so the refresh command is enabled
            // again in each case.
            IsRefreshing = false;
        }
    }

    private async Task RunRefreshLoopAsync(CancellationToken cancellationToken)
    {
        // Counts live-score passes, including those skipped because a full load was in progress.
        var tick = 0;
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // The delay comes first, so the first live pass happens 15 seconds after start
                // rather than immediately.
                await Task.Delay(TimeSpan.FromSeconds(LiveRefreshIntervalSeconds), cancellationToken);
                await RefreshBracketLiveScoresAsync(cancellationToken);
                tick++;
                // With FullRefreshEveryTicks = 4, ticks 4, 8 and 12 trigger a full reload, while
                // ticks 1 to 3 only update scores.
                if (tick % FullRefreshEveryTicks == 0)
                {
                    await LoadQualifiedAsync(cancellationToken);
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation ends the loop, whether it comes from the delay, a feed call or
                // ThrowIfCancellationRequested.
                break;
            }
        }
    }

    private async Task RefreshBracketLiveScoresAsync(CancellationToken cancellationToken)
    {
        // Skips the pass while a full load is running, because that load clears and refills
        // BracketMatches.
        if (IsRefreshing)
        {
            return;
        }

        var nowEt = TimeZoneInfo.ConvertTime(DateTimeOffset.Now, EasternTimeZone);
        // At 16:30 ET, a confirmed match with a 13:00 kickoff is selected (3.5 hours ago), while
        // kickoffs at 12:00 (4.5 hours ago) and 17:00 (not started) are not. ToArray takes a
        // snapshot so later changes to the collection don't affect this loop.
        var activeMatches = BracketMatches
            .Where(match =>
            {
                var kickoffEt = GetKickoffEt(match);
                return match.IsConfirmed && kickoffEt <= nowEt && kickoffEt >= nowEt.AddHours(-4);
            })
            .ToArray();

        foreach (var bracketMatch in activeMatches)
        {
            cancellationToken.ThrowIfCancellationRequested();
            try
            {
                // A null snapshot leaves the match showing whatever it last had.
                var snapshot = await realMatchFeedService.GetSnapshotAsync(ToWorldCupMatch(bracketMatch), cancellationToken);
                if (snapshot is null)
                {
                    continue;
                }

                // Every status other than Finished is labelled as live.
                bracketMatch.ApplyLiveSnapshot(
                    snapshot.HomeScore,
                    snapshot.AwayScore,
                    snapshot.Minute,
                    snapshot.Status == LiveMatchStatus.Finished ? "Final" : "En vivo",
                    snapshot.LatestEvent);
                bracketMatch.ApplyShootoutScore(
                    snapshot.HomeShootoutScore,
                    snapshot.AwayShootoutScore);
            }
            catch
            {
                // Si ESPN no responde, mantenemos la llave visible.
            }
        }
    }

    /// <summary>
    /// Navigation passes only the match number to the live page.
    /// </summary>
    private static async Task OpenBracketLiveMatchAsync(BracketMatch bracketMatch)
    {
        if (bracketMatch is null)
        {
            return;
        }

        await Shell.Current.GoToAsync($"LiveMatchPage?matchNumber={bracketMatch.MatchNumber}");
    }

    private async Task ShowBracketFloatingAsync(BracketMatch bracketMatch)
    {
        if (bracketMatch is null)
        {
            return;
        }

        try
        {
            var match = ToWorldCupMatch(bracketMatch);
            // The pipeline's message is appended to the status, and failures are written to the
            // same property instead of propagating out of the command.
            var result = await liveMatchEventPipeline.ProcessFavoriteSelectedAsync(match);
            BracketActionStatus = $"Flotante listo: {match.MatchTitle}. {result.Message}";
        }
        catch (Exception ex)
        {
            BracketActionStatus = $"No se pudo abrir flotante: {ex.Message}";
        }
    }

    /// <summary>
    /// The round name goes into GroupName; scores, confirmation and shootout data are not copied,
    /// so the result carries only schedule, teams and venue.
    /// </summary>
    private static WorldCupMatch ToWorldCupMatch(BracketMatch bracketMatch)
    {
        return new WorldCupMatch
        {
            MatchNumber = bracketMatch.MatchNumber,
            GroupName = bracketMatch.RoundName,
            DateLabel = bracketMatch.DateLabel,
            TimeEt = bracketMatch.TimeEt,
            HomeTeam = bracketMatch.HomeTeam,
            AwayTeam = bracketMatch.AwayTeam,
            Venue = bracketMatch.Venue
        };
    }

    private static TimeZoneInfo EasternTimeZone
    {
        get
        {
            try
            {
                // The Windows id is tried first; where only IANA ids exist, the lookup throws
                // TimeZoneNotFoundException and the IANA id is used. The lookup repeats on every
                // access, including once per filtered match.
                return TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            }
            catch (TimeZoneNotFoundException)
            {
                return TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
            }
        }
    }

    private static DateTimeOffset GetKickoffEt(BracketMatch match)
    {
        // Expects the day, an abbreviated English month and a four-digit year, then a 12-hour time
        // with AM or PM; labels in any other shape make ParseExact throw FormatException.
        var local = DateTime.ParseExact(
            $"{match.DateLabel} {match.TimeEt}",
            "d MMM yyyy h:mm tt",
            System.Globalization.CultureInfo.InvariantCulture);
        // The offset is taken for the parsed kickoff time itself, so summer kickoffs get −4 hours
        // and winter ones −5 hours.
        return new DateTimeOffset(local, EasternTimeZone.GetUtcOffset(local));
    }
}
