/*
 * Represents one match as a bindable MAUI object with fixed identity, editable schedule and team
 * fields, and private live and shootout scores that only the Apply methods change. The display
 * strings are computed from those fields each time they are read. Because of that, each Apply
 * method also raises change notifications for every computed property that depends on what it set.
 */
using Microsoft.Maui.Controls;
using System.Runtime.CompilerServices;

namespace Mundial2026.Models;

public sealed class WorldCupMatch : BindableObject
{
    private int? homeScore;
    private int? awayScore;
    private int? homeShootoutScore;
    private int? awayShootoutScore;
    private string liveMinute = string.Empty;
    private string liveStatus = string.Empty;
    private string latestEvent = string.Empty;

    /// <summary>
    /// MatchNumber and GroupName are init-only, so no Apply method can change them, unlike the
    /// schedule and team fields.
    /// </summary>
    public required int MatchNumber { get; init; }
    public required string GroupName { get; init; }
    public required string DateLabel { get; set; }
    public required string TimeEt { get; set; }
    public required string HomeTeam { get; set; }
    public required string AwayTeam { get; set; }
    public required string Venue { get; set; }

    public string MatchTitle => $"{HomeTeam} vs {AwayTeam}";
    public string ScheduleSummary => $"{DateLabel} | {TimeEt} ET";
    public string HomeMascotImage => GetMascotImage(HomeTeam);
    public string AwayMascotImage => GetMascotImage(AwayTeam);
    /// <summary>
    /// This is false only when both teams resolve to "icon_ball.svg"; one team with any other image
    /// is enough to make it true.
    /// </summary>
    public bool HasSr7Mascot => HomeMascotImage != "icon_ball.svg" || AwayMascotImage != "icon_ball.svg";
    public string Sr7MascotStatus => HasSr7Mascot ? "SR7 listo" : "SR7 pendiente";
    /// <summary>
    /// Both scores are needed here; shootout scores alone do not count as a live score.
    /// </summary>
    public bool HasLiveScore => homeScore.HasValue && awayScore.HasValue;
    public int? HomeScore => homeScore;
    public int? AwayScore => awayScore;
    public string LiveMinute => liveMinute;
    public string LiveStatus => liveStatus;
    public string LatestEvent => latestEvent;
    /// <summary>
    /// Either side having a value is enough, so with only one side set the interpolated text leaves
    /// the other blank, as in "(Pen. 4-)".
    /// </summary>
    public bool HasShootoutScore => homeShootoutScore.HasValue || awayShootoutScore.HasValue;
    public int? HomeShootoutScore => homeShootoutScore;
    public int? AwayShootoutScore => awayShootoutScore;
    /// <summary>
    /// This stays empty until both regular scores exist, even if shootout scores are set. For
    /// example, 1-1 with penalties 4-3 gives "A 1 - 1 B (Pen. 4-3)".
    /// </summary>
    public string LiveScoreText => HasLiveScore
        ? HasShootoutScore
            ? $"{HomeTeam} {homeScore} - {awayScore} {AwayTeam} (Pen. {homeShootoutScore}-{awayShootoutScore})"
            : $"{HomeTeam} {homeScore} - {awayScore} {AwayTeam}"
        : string.Empty;
    public string LiveSummary => HasLiveScore ? $"{liveStatus} | {liveMinute} | {latestEvent}" : string.Empty;

    /// <summary>
    /// Computed properties do not notify on their own, so this also raises HasLiveScore,
    /// LiveScoreText and LiveSummary; without those, bound views would keep showing stale text.
    /// </summary>
    public void ApplyLiveSnapshot(int newHomeScore, int newAwayScore, string minute, string status, string eventText)
    {
        homeScore = newHomeScore;
        awayScore = newAwayScore;
        liveMinute = minute;
        liveStatus = status;
        latestEvent = eventText;
        OnPropertyChanged(nameof(HomeScore));
        OnPropertyChanged(nameof(AwayScore));
        OnPropertyChanged(nameof(LiveMinute));
        OnPropertyChanged(nameof(LiveStatus));
        OnPropertyChanged(nameof(LatestEvent));
        OnPropertyChanged(nameof(HasLiveScore));
        OnPropertyChanged(nameof(LiveScoreText));
        OnPropertyChanged(nameof(LiveSummary));
    }

    /// <summary>
    /// A null argument clears that side. LiveSummary is not notified because it never reads
    /// shootout values.
    /// </summary>
    public void ApplyShootoutScore(int? newHomeShootoutScore, int? newAwayShootoutScore)
    {
        homeShootoutScore = newHomeShootoutScore;
        awayShootoutScore = newAwayShootoutScore;
        OnPropertyChanged(nameof(HasShootoutScore));
        OnPropertyChanged(nameof(HomeShootoutScore));
        OnPropertyChanged(nameof(AwayShootoutScore));
        OnPropertyChanged(nameof(LiveScoreText));
    }

    public void ApplySchedule(string dateLabel, string timeEt)
    {
        DateLabel = dateLabel;
        TimeEt = timeEt;
        OnPropertyChanged(nameof(DateLabel));
        OnPropertyChanged(nameof(TimeEt));
        OnPropertyChanged(nameof(ScheduleSummary));
    }

    /// <summary>
    /// ApplySchedule raises the schedule notifications. A team change also alters the mascot
    /// images, the SR7 flags and the score text, so those are raised here.
    /// </summary>
    public void ApplyOnlineDetails(string homeTeam, string awayTeam, string dateLabel, string timeEt, string venue)
    {
        HomeTeam = homeTeam;
        AwayTeam = awayTeam;
        Venue = venue;
        ApplySchedule(dateLabel, timeEt);
        OnPropertyChanged(nameof(HomeTeam));
        OnPropertyChanged(nameof(AwayTeam));
        OnPropertyChanged(nameof(Venue));
        OnPropertyChanged(nameof(MatchTitle));
        OnPropertyChanged(nameof(HomeMascotImage));
        OnPropertyChanged(nameof(AwayMascotImage));
        OnPropertyChanged(nameof(HasSr7Mascot));
        OnPropertyChanged(nameof(Sr7MascotStatus));
        OnPropertyChanged(nameof(LiveScoreText));
    }

    private static string GetMascotImage(string teamName) => TeamMascotCatalog.GetMascotImage(teamName);
}
