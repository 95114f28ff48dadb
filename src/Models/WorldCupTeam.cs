/*
 * Describes a team whose mascot image is looked up from TeamMascotCatalog by name on each read.
 */
namespace Mundial2026.Models;

public sealed class WorldCupTeam
{
    public required string Name { get; init; }
    public required string Confederation { get; init; }
    public string MascotImage => TeamMascotCatalog.GetMascotImage(Name);
    public string QualificationNote { get; init; } = string.Empty;
}
