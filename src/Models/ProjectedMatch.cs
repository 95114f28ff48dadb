/*
 * Immutable projected group-stage result whose computed properties format the schedule, score and
 * predicted favourite for display, and look up each side's mascot image.
 */
namespace Mundial2026.Models;

public sealed class ProjectedMatch
{
    public required int MatchNumber { get; init; }
    public required string GroupName { get; init; }
    public required string DateLabel { get; init; }
    public required string TimeEt { get; init; }
    public required string Venue { get; init; }
    public required string HomeTeam { get; init; }
    public required string AwayTeam { get; init; }
    public required int HomeScore { get; init; }
    public required int AwayScore { get; init; }
    public string MatchTitle => HomeTeam + " vs " + AwayTeam;
    public string ScheduleSummary => DateLabel + " | " + TimeEt + " ET";
    public string ScoreSummary => $"{HomeScore} - {AwayScore}";
    /// <summary>
    /// A tie yields the draw text; otherwise the side with more goals is named, e.g. 2-1 names the
    /// home team and 0-3 the away team.
    /// </summary>
    public string ResultSummary => HomeScore == AwayScore
        ? "Empate proyectado"
        : (HomeScore > AwayScore ? HomeTeam : AwayTeam) + " favorito WELLETRO";
    public string HomeMascotImage => TeamMascotCatalog.GetMascotImage(HomeTeam);
    public string AwayMascotImage => TeamMascotCatalog.GetMascotImage(AwayTeam);
}
