/*
 * One team's group-stage record; goal difference and points are derived from the counts, not
 * stored.
 */
namespace Mundial2026.Models;

public sealed class StandingRow
{
    public required string TeamName { get; init; }
    public int Played { get; init; }
    public int Won { get; init; }
    public int Drawn { get; init; }
    public int Lost { get; init; }
    public int GoalsFor { get; init; }
    public int GoalsAgainst { get; init; }
    public int GoalDifference => GoalsFor - GoalsAgainst;
    /// <summary>
    /// Three points per win and one per draw, e.g. 2 wins and 1 draw give 7.
    /// </summary>
    public int Points => (Won * 3) + Drawn;
}
