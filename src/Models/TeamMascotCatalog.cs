/*
 * Maps team names to mascot image file names, ignoring case, and returns a generic ball icon for
 * any team not in the map. GetGoalMascotImage builds a celebration pose name from a normal image's
 * name and returns it only if that name is in a small hard-coded list; otherwise it returns the
 * normal or default image, so callers always receive a name that came from the map, the known list
 * or the default.
 */
namespace Mundial2026.Models;

public static class TeamMascotCatalog
{
    /// <summary>
    /// Returned for any name missing from the map, and also checked by GetGoalMascotImage to stop
    /// pose derivation early.
    /// </summary>
    private const string DefaultMascotImage = "icon_ball.svg";

    /// <summary>
    /// The lookup ignores case, so "mexico" and "MEXICO" resolve to the same file, but spelling
    /// must otherwise match the keys exactly; for example "Türkiye" falls back to the default.
    /// </summary>
    public static string GetMascotImage(string teamName)
    {
        return MascotImages.TryGetValue(teamName, out var image)
            ? image
            : DefaultMascotImage;
    }

    public static string GetGoalMascotImage(string teamName, int variantIndex)
    {
        var baseImage = GetMascotImage(teamName);
        // Only names that follow the _normal.png pattern can be turned into poses; anything else
        // is returned unchanged.
        if (baseImage == DefaultMascotImage || !baseImage.EndsWith("_normal.png", StringComparison.OrdinalIgnoreCase))
        {
            return baseImage;
        }

        // Even indexes pick the jump pose and odd ones the knees pose; a negative odd index gives
        // remainder -1, which is not 0, so it also picks knees.
        var suffix = variantIndex % 2 == 0 ? "_goal_jump.png" : "_goal_knees.png";
        // Cuts off the _normal.png suffix by its length and appends the pose suffix, e.g. a name
        // ending in _colombia_normal.png becomes one ending in _colombia_goal_jump.png for index
        // 0.
        var candidate = baseImage[..^"_normal.png".Length] + suffix;
        return KnownImageExists(candidate) ? candidate : baseImage;
    }

    /// <summary>
    /// Hard-coded list of pose files that exist: only two teams have both poses, so every other
    /// team keeps its normal image. Adding new pose art needs an entry here as well as the file
    /// itself.
    /// </summary>
    private static bool KnownImageExists(string imageName)
    {
        return imageName.Equals("welletro_colombia_goal_jump.png", StringComparison.OrdinalIgnoreCase)
            || imageName.Equals("welletro_colombia_goal_knees.png", StringComparison.OrdinalIgnoreCase)
            || imageName.Equals("welletro_portugal_goal_jump.png", StringComparison.OrdinalIgnoreCase)
            || imageName.Equals("welletro_portugal_goal_knees.png", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Keys use a case-insensitive comparer, and every value ends in _normal.png, which the pose
    /// derivation in GetGoalMascotImage relies on.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> MascotImages =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Mexico"] = "welletro_mexico_normal.png",
            ["South Africa"] = "welletro_south_africa_normal.png",
            ["Korea Republic"] = "welletro_korea_republic_normal.png",
            ["Czechia"] = "welletro_czechia_normal.png",
            ["Canada"] = "welletro_canada_normal.png",
            ["Bosnia and Herzegovina"] = "welletro_bosnia_and_herzegovina_normal.png",
            ["Qatar"] = "welletro_qatar_normal.png",
            ["Switzerland"] = "welletro_switzerland_normal.png",
            ["Brazil"] = "welletro_brazil_normal.png",
            ["Morocco"] = "welletro_morocco_normal.png",
            ["Haiti"] = "welletro_haiti_normal.png",
            ["Scotland"] = "welletro_scotland_normal.png",
            ["USA"] = "welletro_usa_normal.png",
            ["Paraguay"] = "welletro_paraguay_normal.png",
            ["Australia"] = "welletro_australia_normal.png",
            ["Turkiye"] = "welletro_turkiye_normal.png",
            ["Germany"] = "welletro_germany_normal.png",
            ["Curacao"] = "welletro_curacao_normal.png",
            ["Cote d'Ivoire"] = "welletro_cote_divoire_normal.png",
            ["Ecuador"] = "welletro_ecuador_normal.png",
            ["Netherlands"] = "welletro_netherlands_normal.png",
            ["Japan"] = "welletro_japan_normal.png",
            ["Sweden"] = "welletro_sweden_normal.png",
            ["Tunisia"] = "welletro_tunisia_normal.png",
            ["Belgium"] = "welletro_belgium_normal.png",
            ["Egypt"] = "welletro_egypt_normal.png",
            ["IR Iran"] = "welletro_ir_iran_normal.png",
            ["New Zealand"] = "welletro_new_zealand_normal.png",
            ["Spain"] = "welletro_spain_normal.png",
            ["Cabo Verde"] = "welletro_cabo_verde_normal.png",
            ["Saudi Arabia"] = "welletro_saudi_arabia_normal.png",
            ["Uruguay"] = "welletro_uruguay_normal.png",
            ["France"] = "welletro_france_normal.png",
            ["Senegal"] = "welletro_senegal_normal.png",
            ["Iraq"] = "welletro_iraq_normal.png",
            ["Norway"] = "welletro_norway_normal.png",
            ["Argentina"] = "welletro_argentina_normal.png",
            ["Algeria"] = "welletro_algeria_normal.png",
            ["Austria"] = "welletro_austria_normal.png",
            ["Jordan"] = "welletro_jordan_normal.png",
            ["Portugal"] = "welletro_portugal_normal.png",
            ["Congo DR"] = "welletro_congo_dr_normal.png",
            ["Uzbekistan"] = "welletro_uzbekistan_normal.png",
            ["Colombia"] = "welletro_colombia_normal.png",
            ["England"] = "welletro_england_normal.png",
            ["Croatia"] = "welletro_croatia_normal.png",
            ["Ghana"] = "welletro_ghana_normal.png",
            ["Panama"] = "welletro_panama_normal.png"
        };
}
