/*
 * Aggregates what a qualification screen shows: heading text, rule lines, the teams that advanced
 * and the knockout fixtures.
 */
namespace Mundial2026.Models;

public sealed class QualificationOverview
{
    public required string Title { get; init; }
    public required string Description { get; init; }
    public required IReadOnlyList<string> Rules { get; init; }
    public required IReadOnlyList<QualifiedTeam> QualifiedTeams { get; init; }
    public required IReadOnlyList<BracketMatch> BracketMatches { get; init; }
}
