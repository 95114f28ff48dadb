/*
 * Holds one knockout-bracket fixture: schedule data is fixed when the object is created, while the
 * live score can change and UI bindings observe it. ApplyLiveSnapshot and ApplyShootoutScore write
 * the private score fields and then raise change notifications for the computed properties that
 * read those fields, so bound views refresh even though those properties have no setters.
 */
namespace Mundial2026.Models;

public sealed class BracketMatch : BindableObject
{
    private int? homeScore;
    private int? awayScore;
    private int? homeShootoutScore;
    private int? awayShootoutScore;

    public required int MatchNumber { get; init; }
    public required string RoundName { get; init; }
    public required string SlotName { get; init; }
    public required string HomeTeam { get; init; }
    public required string AwayTeam { get; init; }
    public required string DateLabel { get; init; }
    public required string TimeEt { get; init; }
    public required string Venue { get; init; }
    public required string SourceLabel { get; init; }
    public bool IsConfirmed { get; init; }
    public string MatchTitle => HomeTeam + " vs " + AwayTeam;
    public string HomeMascotImage => TeamMascotCatalog.GetMascotImage(HomeTeam);
    public string AwayMascotImage => TeamMascotCatalog.GetMascotImage(AwayTeam);
    /// <summary>
    /// Falls back to the placeholder text when either the date or the time is blank, so a partial
    /// schedule never shows a dangling separator.
    /// </summary>
    public string ScheduleSummary =>
        string.IsNullOrWhiteSpace(DateLabel) || string.IsNullOrWhiteSpace(TimeEt)
            ? "Fecha por confirmar"
            : DateLabel + " | " + TimeEt + " ET";
    public string StatusLabel => IsConfirmed ? "Confirmado" : "Proyectado";
    /// <summary>
    /// The regular score counts as present only when both sides are set, whereas the shootout needs
    /// just one side.
    /// </summary>
    public bool HasLiveScore => homeScore.HasValue && awayScore.HasValue;
    public bool HasShootoutScore => homeShootoutScore.HasValue || awayShootoutScore.HasValue;
    /// <summary>
    /// Example: home 1, away 1 and shootout 4 and 3 give "... 1 - 1 ... (Pen. 4-3)"; if only one
    /// shootout side is set, the other prints empty.
    /// </summary>
    public string LiveScoreText => HasLiveScore
        ? HasShootoutScore
            ? $"{HomeTeam} {homeScore} - {awayScore} {AwayTeam} (Pen. {homeShootoutScore}-{awayShootoutScore})"
            : $"{HomeTeam} {homeScore} - {awayScore} {AwayTeam}"
        : string.Empty;
    public string LiveSummary => HasLiveScore
        ? $"{liveStatus} | {liveMinute} | {latestEvent}"
        : string.Empty;

    private string liveMinute = string.Empty;
    private string liveStatus = string.Empty;
    private string latestEvent = string.Empty;

    public void ApplyLiveSnapshot(int newHomeScore, int newAwayScore, string minute, string status, string eventText)
    {
        homeScore = newHomeScore;
        awayScore = newAwayScore;
        liveMinute = minute;
        liveStatus = status;
        latestEvent = eventText;
        // Notifications fire only after every field is written, so a handler reading LiveSummary
        // sees the new minute, status and event together.
        OnPropertyChanged(nameof(HasLiveScore));
        OnPropertyChanged(nameof(LiveScoreText));
        OnPropertyChanged(nameof(LiveSummary));
    }

    public void ApplyShootoutScore(int? newHomeShootoutScore, int? newAwayShootoutScore)
    {
        homeShootoutScore = newHomeShootoutScore;
        awayShootoutScore = newAwayShootoutScore;
        // HasLiveScore and LiveSummary are not raised here because neither reads the shootout
        // fields.
        OnPropertyChanged(nameof(HasShootoutScore));
        OnPropertyChanged(nameof(LiveScoreText));
    }
}
