/*
 * Bundles every projected group with the flat list of projected matches.
 */
namespace Mundial2026.Models;

public sealed class ProjectionOverview
{
    public required IReadOnlyList<ProjectionGroup> Groups { get; init; }
    public required IReadOnlyList<ProjectedMatch> Matches { get; init; }
}
