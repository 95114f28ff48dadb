/*
 * Projected group view combining standings rows, projected matches and a text naming the projected
 * qualifiers.
 */
namespace Mundial2026.Models;

public sealed class ProjectionGroup
{
    public required string GroupName { get; init; }
    public required IReadOnlyList<StandingRow> Rows { get; init; }
    public required IReadOnlyList<ProjectedMatch> Matches { get; init; }

    /// <summary>
    /// Assumes Rows is already sorted best-first: the first two are listed as qualifiers, the third
    /// as third place, or a pending label when there are fewer than three rows.
    /// </summary>
    public string QualifiedSummary
    {
        get
        {
            var qualified = Rows.Take(2).Select(row => row.TeamName);
            var thirdPlace = Rows.Skip(2).FirstOrDefault()?.TeamName ?? "Pendiente";
            return "Clasifican proyectados: " + string.Join(", ", qualified) + " | Tercero: " + thirdPlace;
        }
    }
}
