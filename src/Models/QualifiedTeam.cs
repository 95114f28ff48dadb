/*
 * Records one advancing team, its group and how it qualified, all as plain strings.
 */
namespace Mundial2026.Models;

public sealed class QualifiedTeam
{
    public required string TeamName { get; init; }
    public required string GroupName { get; init; }
    public required string QualificationType { get; init; }
}
