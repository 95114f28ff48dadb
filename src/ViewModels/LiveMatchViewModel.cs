/*
 * Backs a live-match screen: it loads the tournament schedule once, picks one match and fills
 * bindable text from it, then overlays score, minute and latest event from a live feed snapshot.
 * InitializeAsync has to run first, because RefreshAsync does nothing until a match is selected.
 * StartLiveRefresh launches a background loop that calls RefreshAsync every fifteen seconds until
 * StopLiveRefresh cancels it. When the change detector reports a goal or penalty, GoalDetected is
 * raised with whether the home team scored.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Mundial2026.Models;
using Mundial2026.Services;

namespace Mundial2026.ViewModels;

public sealed class LiveMatchViewModel : BindableObject
{
    /// <summary>
    /// The loop waits this long after each refresh finishes, so the real period is 15 seconds plus
    /// the time the feed call takes.
    /// </summary>
    private const int LiveRefreshIntervalSeconds = 15;

    private readonly WorldCupDataService worldCupDataService = new();
    private readonly FavoriteMatchStore favoriteMatchStore = new();
    private readonly IRealMatchFeedService realMatchFeedService = new EspnRealMatchFeedService();
    /// <summary>
    /// One instance is reused for every refresh of this view model.
    /// </summary>
    private readonly RealMatchFeedChangeDetector changeDetector = new();
    /// <summary>
    /// Stays empty until InitializeAsync loads it; later InitializeAsync calls reuse the loaded
    /// list instead of fetching again.
    /// </summary>
    private IReadOnlyList<WorldCupMatch> matches = Array.Empty<WorldCupMatch>();
    private WorldCupMatch? selectedMatch;
    private string title = "Partido en vivo";
    private string matchTitle = "Selecciona un partido";
    private string scoreText = "0 - 0";
    private string minuteText = "Esperando marcador";
    private string latestEvent = "Sin actividad";
    private string sourceStatus = "Marcador ESPN";
    private string homeTeam = string.Empty;
    private string awayTeam = string.Empty;
    private string homeMascotImage = "icon_ball.svg";
    private string awayMascotImage = "icon_ball.svg";
    /// <summary>
    /// Non-null from StartLiveRefresh until StopLiveRefresh, which is how StartLiveRefresh avoids
    /// running a second loop.
    /// </summary>
    private CancellationTokenSource? liveRefreshCancellationTokenSource;
    private bool isRefreshing;

    public LiveMatchViewModel()
    {
        // The command is disabled while a refresh runs; the IsRefreshing setter calls
        // ChangeCanExecute so bound controls re-read this predicate.
        RefreshCommand = new Command(async () => await RefreshAsync(), () => !IsRefreshing);
    }

    public event EventHandler<LiveGoalDetectedEventArgs>? GoalDetected;

    public ICommand RefreshCommand { get; }

    public string Title
    {
        get => title;
        private set
        {
            title = value;
            OnPropertyChanged();
        }
    }

    public string MatchTitle
    {
        get => matchTitle;
        private set
        {
            matchTitle = value;
            OnPropertyChanged();
        }
    }

    public string ScoreText
    {
        get => scoreText;
        private set
        {
            scoreText = value;
            OnPropertyChanged();
        }
    }

    public string MinuteText
    {
        get => minuteText;
        private set
        {
            minuteText = value;
            OnPropertyChanged();
        }
    }

    public string LatestEvent
    {
        get => latestEvent;
        private set
        {
            latestEvent = value;
            OnPropertyChanged();
        }
    }

    public string SourceStatus
    {
        get => sourceStatus;
        private set
        {
            sourceStatus = value;
            OnPropertyChanged();
        }
    }

    public string HomeTeam
    {
        get => homeTeam;
        private set
        {
            homeTeam = value;
            OnPropertyChanged();
        }
    }

    public string AwayTeam
    {
        get => awayTeam;
        private set
        {
            awayTeam = value;
            OnPropertyChanged();
        }
    }

    public string HomeMascotImage
    {
        get => homeMascotImage;
        private set
        {
            homeMascotImage = value;
            OnPropertyChanged();
        }
    }

    public string AwayMascotImage
    {
        get => awayMascotImage;
        private set
        {
            awayMascotImage = value;
            OnPropertyChanged();
        }
    }

    public bool IsRefreshing
    {
        get => isRefreshing;
        private set
        {
            isRefreshing = value;
            OnPropertyChanged();
            ((Command)RefreshCommand).ChangeCanExecute();
        }
    }

    /// <summary>
    /// With no match number it falls back to the favorite, then a live or upcoming match; if
    /// nothing resolves, the displayed values stay as they were and the final refresh returns at
    /// once.
    /// </summary>
    public async Task InitializeAsync(int? matchNumber = null)
    {
        if (matches.Count == 0)
            matches = await worldCupDataService.GetTournamentMatchesAsync();

        selectedMatch = ResolveMatch(matchNumber);
        ApplySelectedMatch();
        await RefreshAsync();
    }

    public void StartLiveRefresh()
    {
        if (liveRefreshCancellationTokenSource is not null)
            return;

        liveRefreshCancellationTokenSource = new CancellationTokenSource();
        // The task is not awaited; the loop ends itself on cancellation, and RefreshAsync catches
        // its own errors.
        _ = RunLiveRefreshLoopAsync(liveRefreshCancellationTokenSource.Token);
    }

    public void StopLiveRefresh()
    {
        // Cancelling makes the pending Task.Delay throw OperationCanceledException, which breaks
        // the loop; setting the field to null lets a later StartLiveRefresh begin a new loop.
        liveRefreshCancellationTokenSource?.Cancel();
        liveRefreshCancellationTokenSource?.Dispose();
        liveRefreshCancellationTokenSource = null;
    }

    public async Task RefreshAsync(CancellationToken cancellationToken = default)
    {
        // A call that arrives while another refresh is running returns immediately instead of
        // queuing.
        if (IsRefreshing || selectedMatch is null)
            return;

        try
        {
            IsRefreshing = true;
            var snapshot = await realMatchFeedService.GetSnapshotAsync(selectedMatch, cancellationToken);
            // Without a snapshot the score text is left unchanged and only the schedule summary is
            // shown.
            if (snapshot is null)
            {
                MinuteText = selectedMatch.ScheduleSummary;
                LatestEvent = "Sin marcador en vivo";
                SourceStatus = $"Calendario: {worldCupDataService.SourceName} | Marcador pendiente";
                return;
            }

            var feedChange = changeDetector.Detect(selectedMatch, snapshot);
            // Example: a 1-1 draw with shootout scores 4 and 3 gives "1 - 1 (Pen. 4-3)"; if only
            // one shootout score is null, it prints as 0.
            ScoreText = snapshot.HomeShootoutScore is null && snapshot.AwayShootoutScore is null
                ? $"{snapshot.HomeScore} - {snapshot.AwayScore}"
                : $"{snapshot.HomeScore} - {snapshot.AwayScore} (Pen. {snapshot.HomeShootoutScore.GetValueOrDefault()}-{snapshot.AwayShootoutScore.GetValueOrDefault()})";
            MinuteText = FormatMinute(snapshot);
            LatestEvent = snapshot.LatestEvent;
            SourceStatus = $"ESPN actualizado: {DateTime.Now:h:mm:ss tt}";

            if (feedChange.EventType is LiveMatchPipelineEventType.Goal or LiveMatchPipelineEventType.Penalty)
                GoalDetected?.Invoke(this, new LiveGoalDetectedEventArgs(feedChange.GoalByHomeTeam));
        }
        catch (Exception ex)
        {
            // A cancellation during the feed call also lands here, so its message is shown before
            // the loop sees the cancelled token and exits.
            SourceStatus = $"No se pudo refrescar: {ex.Message}";
        }
        finally
        {
            // Runs on the null-snapshot early return too, so the command is always re-enabled.
            IsRefreshing = false;
        }
    }

    private async Task RunLiveRefreshLoopAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // The delay comes first, so the loop's first refresh happens one interval after
                // start; InitializeAsync does the initial refresh.
                await Task.Delay(TimeSpan.FromSeconds(LiveRefreshIntervalSeconds), cancellationToken);
                await RefreshAsync(cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Priority is an explicit match number (a number with no match gives null, with no fallback),
    /// then the stored favorite, then a match within its live window, then the next match to kick
    /// off. It returns null when every match is past its window.
    /// </summary>
    private WorldCupMatch? ResolveMatch(int? matchNumber)
    {
        if (matchNumber is not null)
            return matches.FirstOrDefault(match => match.MatchNumber == matchNumber.Value);

        var favoriteMatch = favoriteMatchStore.FindFavorite(matches);
        if (favoriteMatch is not null)
            return favoriteMatch;

        var now = TimeZoneInfo.ConvertTime(DateTimeOffset.Now, EasternTimeZone);
        return matches
            .OrderBy(GetKickoffEt)
            .FirstOrDefault(match =>
            {
                var kickoff = GetKickoffEt(match);
                // Example: kickoff at 3:00 PM counts as live from 3:00 PM through 5:30 PM
                // inclusive.
                return now >= kickoff && now <= kickoff.Add(MatchLiveWindow);
            })
            ?? matches
                .OrderBy(GetKickoffEt)
                .FirstOrDefault(match => GetKickoffEt(match) > now);
    }

    /// <summary>
    /// With no selection, the previous values stay on screen.
    /// </summary>
    private void ApplySelectedMatch()
    {
        if (selectedMatch is null)
            return;

        Title = $"Partido #{selectedMatch.MatchNumber}";
        MatchTitle = selectedMatch.MatchTitle;
        HomeTeam = selectedMatch.HomeTeam;
        AwayTeam = selectedMatch.AwayTeam;
        HomeMascotImage = selectedMatch.HomeMascotImage;
        AwayMascotImage = selectedMatch.AwayMascotImage;
        // The schedule summary and venue show until a refresh replaces them with feed data.
        MinuteText = selectedMatch.ScheduleSummary;
        LatestEvent = selectedMatch.Venue;
    }

    private static string FormatMinute(RealMatchFeedSnapshot snapshot)
    {
        // Any status other than Finished is shown as live.
        var statusText = snapshot.Status == LiveMatchStatus.Finished ? "Final" : "En vivo";
        return $"{snapshot.Minute} | {statusText}";
    }

    /// <summary>
    /// Tries the Windows zone ID first and falls back to the IANA ID on platforms that do not know
    /// it; the lookup repeats on every access.
    /// </summary>
    private static TimeZoneInfo EasternTimeZone
    {
        get
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            }
            catch (TimeZoneNotFoundException)
            {
                return TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
            }
        }
    }

    private static DateTimeOffset GetKickoffEt(WorldCupMatch match)
    {
        // Day, abbreviated English month and year, then a 12-hour time with AM/PM; a label that
        // does not fit throws FormatException out of ResolveMatch and InitializeAsync.
        var localDateTime = DateTime.ParseExact(
            $"{match.DateLabel} {match.TimeEt}",
            "d MMM yyyy h:mm tt",
            CultureInfo.InvariantCulture,
            DateTimeStyles.None);
        // The offset is taken for that specific date, so kickoffs during daylight time get the
        // daylight offset.
        return new DateTimeOffset(localDateTime, EasternTimeZone.GetUtcOffset(localDateTime));
    }

    private static readonly TimeSpan MatchLiveWindow = TimeSpan.FromMinutes(150);
}
