/*
 * Holds the data sent out for a favorite match and for premium settings, plus the result of
 * sending the match to each node. WearMatchPayloadMapper turns a LiveMatchSnapshot into the match
 * payload and gives each team a three-letter code and the match a goal-alert id.
 * WearFavoriteMatchSendResult folds the per-node outcomes into one flag and a one-line summary.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed record WearFavoriteMatchPayload(
    DateTimeOffset UpdatedAt,
    string HomeTeam,
    string AwayTeam,
    string HomeCode,
    string AwayCode,
    int HomeScore,
    int AwayScore,
    string Minute,
    WearMatchStatus Status,
    string LatestEvent,
    string GoalAlertId);

public sealed class WearPremiumSettingsPayload(
    bool isPremiumActive,
    bool goalAlertsEnabled,
    bool varAlertsEnabled,
    bool finalAlertsEnabled,
    bool tileEnabled)
{
    /// <summary>
    /// Set once by the constructor and never changed, since none of the five flags has a setter.
    /// </summary>
    public bool IsPremiumActive { get; } = isPremiumActive;
    public bool GoalAlertsEnabled { get; } = goalAlertsEnabled;
    public bool VarAlertsEnabled { get; } = varAlertsEnabled;
    public bool FinalAlertsEnabled { get; } = finalAlertsEnabled;
    public bool TileEnabled { get; } = tileEnabled;
}

/// <summary>
/// One watch's answer to the favorite-match message.
/// </summary>
public sealed record WearFavoriteMatchNodeResult(string NodeName, bool MessageSent);

public sealed record WearFavoriteMatchSendResult(
    bool DataItemSent,
    string Detail,
    IReadOnlyList<WearFavoriteMatchNodeResult> NodeResults)
{
    /// <summary>
    /// True when no node failed, which includes the case where there are no nodes at all.
    /// </summary>
    public bool AllMessagesSent => NodeResults.All(node => node.MessageSent);

    public string ToDiagnosticSummary()
    {
        var sent = NodeResults.Count(node => node.MessageSent);
        // Example: data sent, two of three messages delivered and Detail "timeout" give "Datos
        // enviados | Mensajes 2/3 | timeout"; a blank Detail drops the last part.
        var summary = $"Datos {(DataItemSent ? "enviados" : "sin enviar")} | Mensajes {sent}/{NodeResults.Count}";
        return string.IsNullOrWhiteSpace(Detail) ? summary : $"{summary} | {Detail}";
    }
}

public static class WearMatchPayloadMapper
{
    public static string TeamCode(string teamName)
    {
        // The table lookup ignores case, so "mexico" finds MEX.
        if (TeamCodes.TryGetValue(teamName, out var code))
        {
            return code;
        }

        // Names missing from the table fall back to the normalized key. A longer key keeps its
        // first three characters, a two-character key gets one X appended, and an empty key gives
        // XXX.
        var key = MatchTechnicalCatalog.NormalizeKey(teamName);
        return key.Length >= 3 ? key[..3] : key.PadRight(3, 'X');
    }

    public static WearFavoriteMatchPayload ToWearPayload(LiveMatchSnapshot snapshot)
    {
        var match = snapshot.Match;
        // Halftime and extra time both become Live. Every other status is matched by name, so it
        // needs a WearMatchStatus member of the same name or Enum.Parse throws ArgumentException.
        var status = snapshot.Status is LiveMatchStatus.Halftime or LiveMatchStatus.ExtraTime
            ? WearMatchStatus.Live
            : Enum.Parse<WearMatchStatus>(snapshot.Status.ToString());
        // Only a Goal status gets an id, built from match number and score: match 7 at 2-1 gives
        // "7-2-1". Two goal snapshots with the same score share an id, and every other status
        // sends an empty string.
        var goalAlertId = status == WearMatchStatus.Goal
            ? $"{match.MatchNumber}-{snapshot.HomeScore}-{snapshot.AwayScore}"
            : string.Empty;

        return new WearFavoriteMatchPayload(
            DateTimeOffset.UtcNow,
            match.HomeTeam,
            match.AwayTeam,
            TeamCode(match.HomeTeam),
            TeamCode(match.AwayTeam),
            snapshot.HomeScore,
            snapshot.AwayScore,
            snapshot.Minute,
            status,
            snapshot.LatestEvent,
            goalAlertId);
    }

    /// <summary>
    /// 48 team names with their codes, compared ignoring case; TeamCode falls back to the
    /// normalized key only for names missing here.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> TeamCodes =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["Mexico"] = "MEX", ["South Africa"] = "RSA", ["Korea Republic"] = "KOR", ["Czechia"] = "CZE",
            ["Canada"] = "CAN", ["Bosnia and Herzegovina"] = "BIH", ["Qatar"] = "QAT", ["Switzerland"] = "SUI",
            ["Brazil"] = "BRA", ["Morocco"] = "MAR", ["Haiti"] = "HAI", ["Scotland"] = "SCO",
            ["USA"] = "USA", ["Paraguay"] = "PAR", ["Australia"] = "AUS", ["Turkiye"] = "TUR",
            ["Germany"] = "GER", ["Curacao"] = "CUW", ["Cote d'Ivoire"] = "CIV", ["Ecuador"] = "ECU",
            ["Netherlands"] = "NED", ["Japan"] = "JPN", ["Sweden"] = "SWE", ["Tunisia"] = "TUN",
            ["Belgium"] = "BEL", ["Egypt"] = "EGY", ["IR Iran"] = "IRN", ["New Zealand"] = "NZL",
            ["Spain"] = "ESP", ["Cabo Verde"] = "CPV", ["Saudi Arabia"] = "KSA", ["Uruguay"] = "URU",
            ["France"] = "FRA", ["Senegal"] = "SEN", ["Iraq"] = "IRQ", ["Norway"] = "NOR",
            ["Argentina"] = "ARG", ["Algeria"] = "ALG", ["Austria"] = "AUT", ["Jordan"] = "JOR",
            ["Portugal"] = "POR", ["Congo DR"] = "COD", ["Uzbekistan"] = "UZB", ["Colombia"] = "COL",
            ["England"] = "ENG", ["Croatia"] = "CRO", ["Ghana"] = "GHA", ["Panama"] = "PAN"
        };
}
