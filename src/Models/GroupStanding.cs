/*
 * Pairs a group name with its standing rows, kept in the order the caller supplies.
 */
namespace Mundial2026.Models;

public sealed class GroupStanding
{
    public required string GroupName { get; init; }
    public required IReadOnlyList<StandingRow> Rows { get; init; }
}
