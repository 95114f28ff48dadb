/*
 * A named group and its teams, in the order the caller supplies.
 */
namespace Mundial2026.Models;

public sealed class WorldCupGroup
{
    public required string Name { get; init; }
    public required IReadOnlyList<WorldCupTeam> Teams { get; init; }
}
