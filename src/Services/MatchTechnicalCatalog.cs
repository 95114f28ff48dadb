/*
 * Matches team names from an outside provider against the app's team names, and looks up stored
 * provider event IDs by match number. Names are compared by normalized keys, so accents, case,
 * spaces and punctuation do not matter. A team's search keys are its own name, its listed aliases
 * and, for knockout placeholders such as "Ganador 74", an English bracket slot name. ToAppTeamName
 * runs the alias table in reverse to turn a provider name back into the app's name.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;

namespace Mundial2026.Services;

public static class MatchTechnicalCatalog
{
    /// <summary>
    /// Known event IDs keyed by match number; numbers not listed have no ID.
    /// </summary>
    private static readonly IReadOnlyDictionary<int, string> EspnEventIdsByMatchNumber = new Dictionary<int, string>
    {
        [5] = "760421",
        [9] = "760422",
        [10] = "760425",
        [11] = "760423",
        [12] = "760424",
        [73] = "760486",
        [74] = "760489",
        [75] = "760488",
        [76] = "760487",
        [77] = "760490",
        [78] = "760492",
        [79] = "760491",
        [80] = "760495",
        [81] = "760494",
        [82] = "760493",
        [83] = "760496",
        [84] = "760497",
        [85] = "760498",
        [86] = "760500",
        [87] = "760501",
        [88] = "760499",
        [89] = "760502",
        [90] = "760503",
        [91] = "760504",
        [92] = "760505",
        [93] = "760506",
        [94] = "760507",
        [95] = "760508",
        [96] = "760509",
        [97] = "760510",
        [98] = "760511",
        [99] = "760512",
        [100] = "760513",
        [101] = "760514",
        [102] = "760515",
        [103] = "760516",
        [104] = "760517"
    };

    /// <summary>
    /// Keys are case-insensitive; values are extra names and codes under which a provider may list
    /// that team.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string[]> TeamAliases = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
    {
        ["Australia"] = new[] { "AUS" },
        ["Bosnia and Herzegovina"] = new[] { "Bosnia-Herzegovina", "Bosnia & Herzegovina", "BIH" },
        ["Cabo Verde"] = new[] { "Cape Verde", "CPV" },
        ["Congo DR"] = new[] { "DR Congo", "COD" },
        ["Cote d'Ivoire"] = new[] { "Ivory Coast", "Côte d'Ivoire", "CIV" },
        ["Curacao"] = new[] { "Curaçao", "CUW" },
        ["Czechia"] = new[] { "Czech Republic", "CZE" },
        ["Germany"] = new[] { "GER" },
        ["IR Iran"] = new[] { "Iran", "IRN" },
        ["Korea Republic"] = new[] { "South Korea", "KOR" },
        ["Netherlands"] = new[] { "NED", "Holland" },
        ["South Africa"] = new[] { "RSA" },
        ["Switzerland"] = new[] { "SUI" },
        ["Turkiye"] = new[] { "Türkiye", "Turkey", "TUR" },
        ["USA"] = new[] { "United States", "U.S.", "USMNT", "United States of America", "USA" }
    };

    /// <summary>
    /// Returns null for any match number not in the table.
    /// </summary>
    public static string? GetEspnEventId(int matchNumber)
    {
        return EspnEventIdsByMatchNumber.TryGetValue(matchNumber, out var eventId)
            ? eventId
            : null;
    }

    /// <summary>
    /// True when any normalized key of the app team equals any normalized provider name. Example:
    /// "Cote d'Ivoire" yields COTEDIVOIRE, IVORYCOAST and CIV, so a provider name "Ivory Coast"
    /// matches. Blank provider names are ignored.
    /// </summary>
    public static bool TeamMatches(IEnumerable<string> providerNames, string appTeamName)
    {
        var expectedKeys = GetTeamSearchKeys(appTeamName);
        var providerKeys = providerNames
            .Where(name => !string.IsNullOrWhiteSpace(name))
            .Select(NormalizeKey)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        return expectedKeys.Any(providerKeys.Contains);
    }

    public static IReadOnlyList<string> GetTeamSearchKeys(string appTeamName)
    {
        var candidates = new List<string> { appTeamName };
        if (TeamAliases.TryGetValue(appTeamName, out var aliases))
        {
            candidates.AddRange(aliases);
        }

        var bracketSlotAlias = GetBracketSlotAlias(appTeamName);
        if (!string.IsNullOrWhiteSpace(bracketSlotAlias))
        {
            candidates.Add(bracketSlotAlias);
        }

        // Normalizing before Distinct merges forms that differ only by accents or punctuation,
        // e.g. "Côte d'Ivoire" and "Cote d'Ivoire", and the repeated "USA" alias.
        return candidates
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(NormalizeKey)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();
    }

    /// <summary>
    /// Returns the first table team whose name or alias has the same normalized key; an unknown
    /// name comes back unchanged, not normalized.
    /// </summary>
    public static string ToAppTeamName(string providerTeamName)
    {
        var providerKey = NormalizeKey(providerTeamName);

        foreach (var (appTeamName, aliases) in TeamAliases)
        {
            if (NormalizeKey(appTeamName) == providerKey || aliases.Any(alias => NormalizeKey(alias) == providerKey))
            {
                return appTeamName;
            }
        }

        return providerTeamName;
    }

    /// <summary>
    /// Parses "Ganador N" or "Perdedor N" and maps match N to its stage and the match's number
    /// within that stage. Example: "Ganador 74" gives "Round of 32 2 Winner", "Perdedor 101" gives
    /// "Semifinal 1 Loser". Numbers outside 73 to 102 give null.
    /// </summary>
    private static string? GetBracketSlotAlias(string teamName)
    {
        var match = Regex.Match(teamName, @"^(Ganador|Perdedor)\s+(\d+)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        if (!match.Success || !int.TryParse(match.Groups[2].Value, out var matchNumber))
        {
            return null;
        }

        var (stage, localNumber) = matchNumber switch
        {
            >= 73 and <= 88 => ("Round of 32", matchNumber - 72),
            >= 89 and <= 96 => ("Round of 16", matchNumber - 88),
            >= 97 and <= 100 => ("Quarterfinal", matchNumber - 96),
            >= 101 and <= 102 => ("Semifinal", matchNumber - 100),
            _ => default((string Stage, int LocalNumber))
        };

        if (string.IsNullOrWhiteSpace(stage))
        {
            return null;
        }

        var outcome = match.Groups[1].Value.Equals("Ganador", StringComparison.OrdinalIgnoreCase)
            ? "Winner"
            : "Loser";

        return $"{stage} {localNumber} {outcome}";
    }

    /// <summary>
    /// Trims, splits accented letters into base letter plus mark, drops the marks, keeps only
    /// letters and digits in invariant upper case, then recomposes. Examples: "Côte d'Ivoire" gives
    /// "COTEDIVOIRE", "U.S." gives "US".
    /// </summary>
    public static string NormalizeKey(string value)
    {
        var normalized = value.Trim().Normalize(NormalizationForm.FormD);
        var builder = new StringBuilder(normalized.Length);

        foreach (var character in normalized)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(character) == UnicodeCategory.NonSpacingMark)
            {
                continue;
            }

            if (char.IsLetterOrDigit(character))
            {
                builder.Append(char.ToUpperInvariant(character));
            }
        }

        return builder.ToString().Normalize(NormalizationForm.FormC);
    }
}
