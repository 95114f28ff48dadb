/*
 * Looks up one WorldCupMatch in a remote scoreboard feed and turns the matching event into a live
 * score, a kickoff time or fixture details. Each public method tries the same three candidate
 * days, fetching the scoreboard for one day at a time and stopping at the first day that yields a
 * result. For each day, events are scanned twice: first only the event whose id the catalog
 * assigns to the match number, then any event whose competitors match the app's team names. The
 * per-event builders share the JSON helpers at the bottom, which turn missing or wrongly typed
 * properties into empty, false or null values.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class EspnRealMatchFeedService : IRealMatchFeedService
{
    /// <summary>
    /// Preferences key under which another scoreboard endpoint can be stored; when it is absent,
    /// DefaultScoreboardUrl is used.
    /// </summary>
    private const string ScoreboardUrlKey = "copa7.espn.scoreboard_url";
    private const string DefaultScoreboardUrl = "https://site.api.espn.com/apis/site/v2/sports/soccer/fifa.world/scoreboard";
    /// <summary>
    /// One client is shared by every instance and call; a request that runs past 12 seconds is
    /// cancelled, and the resulting exception propagates out of the public methods.
    /// </summary>
    private static readonly HttpClient HttpClient = new()
    {
        Timeout = TimeSpan.FromSeconds(12)
    };

    /// <summary>
    /// Returns the live or final score, or null when no candidate day has a started event for these
    /// teams; a failed HTTP status throws from EnsureSuccessStatusCode and ends the search without
    /// trying the remaining days.
    /// </summary>
    public async Task<RealMatchFeedSnapshot?> GetSnapshotAsync(WorldCupMatch match, CancellationToken cancellationToken = default)
    {
        // GetDateCandidates is lazy, so the next day's board is fetched only when the previous one
        // produced nothing.
        foreach (var dateCandidate in GetDateCandidates(match))
        {
            var snapshot = await GetSnapshotForDateAsync(match, dateCandidate, cancellationToken);
            if (snapshot is not null)
            {
                return snapshot;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the feed's kickoff instant in UTC for the match, trying the same three days in the
    /// same order as GetSnapshotAsync.
    /// </summary>
    public async Task<RealMatchScheduleSnapshot?> GetScheduleSnapshotAsync(WorldCupMatch match, CancellationToken cancellationToken = default)
    {
        foreach (var dateCandidate in GetDateCandidates(match))
        {
            var snapshot = await GetScheduleSnapshotForDateAsync(match, dateCandidate, cancellationToken);
            if (snapshot is not null)
            {
                return snapshot;
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the feed's teams, kickoff and venue; unlike the score lookup, this can resolve
    /// matches whose teams are still placeholders in the app.
    /// </summary>
    public async Task<RealMatchDetailsSnapshot?> GetMatchDetailsAsync(WorldCupMatch match, CancellationToken cancellationToken = default)
    {
        foreach (var dateCandidate in GetDateCandidates(match))
        {
            var snapshot = await GetMatchDetailsForDateAsync(match, dateCandidate, cancellationToken);
            if (snapshot is not null)
            {
                return snapshot;
            }
        }

        return null;
    }

    /// <summary>
    /// Read on every request, so a changed preference applies to the next fetch; the trailing slash
    /// is trimmed so that appending "?dates=" gives a well-formed query.
    /// </summary>
    private static string ScoreboardUrl
        => Preferences.Default.Get(ScoreboardUrlKey, DefaultScoreboardUrl).TrimEnd('/');

    /// <summary>
    /// Yields the labelled day, then the day after, then the day before, so an event the feed files
    /// under a neighbouring calendar day is still found. A DateLabel that does not parse throws on
    /// first enumeration, before anything is fetched.
    /// </summary>
    private static IEnumerable<DateTime> GetDateCandidates(WorldCupMatch match)
    {
        var date = ParseMatchDate(match);
        yield return date;
        yield return date.AddDays(1);
        yield return date.AddDays(-1);
    }

    private async Task<RealMatchFeedSnapshot?> GetSnapshotForDateAsync(WorldCupMatch match, DateTime dateCandidate, CancellationToken cancellationToken)
    {
        // The feed takes the day as eight digits, year then month then day; invariant culture
        // keeps the format independent of the device locale.
        var date = dateCandidate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        using var response = await HttpClient.GetAsync(ScoreboardUrl + "?dates=" + date, cancellationToken);
        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        using var json = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken);
        // A board without an "events" property gives null, which makes the caller move on to the
        // next candidate day.
        if (!json.RootElement.TryGetProperty("events", out var events))
        {
            return null;
        }

        // First pass: when the catalog knows the feed's event id for this match number, only that
        // event is accepted, so a different fixture between the same teams on the same board
        // cannot be picked.
        var preferredEventId = MatchTechnicalCatalog.GetEspnEventId(match.MatchNumber);
        if (!string.IsNullOrWhiteSpace(preferredEventId))
        {
            foreach (var espnEvent in events.EnumerateArray())
            {
                var snapshot = TryCreateSnapshotFromEspnEvent(match, espnEvent, preferredEventId);
                if (snapshot is not null)
                {
                    return snapshot;
                }
            }
        }

        // Second pass with no id filter, reached when the catalog has no id or that id is not on
        // this day's board; the first event whose competitors match both teams is accepted.
        foreach (var espnEvent in events.EnumerateArray())
        {
            var snapshot = TryCreateSnapshotFromEspnEvent(match, espnEvent, preferredEventId: null);
            if (snapshot is not null)
            {
                return snapshot;
            }
        }

        return null;
    }

    /// <summary>
    /// Same fetch and two-pass scan as GetSnapshotForDateAsync, building a schedule snapshot
    /// instead.
    /// </summary>
    private async Task<RealMatchScheduleSnapshot?> GetScheduleSnapshotForDateAsync(WorldCupMatch match, DateTime dateCandidate, CancellationToken cancellationToken)
    {
        var date = dateCandidate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        using var response = await HttpClient.GetAsync(ScoreboardUrl + "?dates=" + date, cancellationToken);
        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        using var json = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken);
        if (!json.RootElement.TryGetProperty("events", out var events))
        {
            return null;
        }

        var preferredEventId = MatchTechnicalCatalog.GetEspnEventId(match.MatchNumber);
        if (!string.IsNullOrWhiteSpace(preferredEventId))
        {
            foreach (var espnEvent in events.EnumerateArray())
            {
                var snapshot = TryCreateScheduleFromEspnEvent(match, espnEvent, preferredEventId);
                if (snapshot is not null)
                {
                    return snapshot;
                }
            }
        }

        foreach (var espnEvent in events.EnumerateArray())
        {
            var snapshot = TryCreateScheduleFromEspnEvent(match, espnEvent, preferredEventId: null);
            if (snapshot is not null)
            {
                return snapshot;
            }
        }

        return null;
    }

    /// <summary>
    /// Same fetch and two-pass scan as GetSnapshotForDateAsync; on the first pass the team checks
    /// inside TryCreateDetailsFromEspnEvent are skipped because the id already identifies the
    /// event.
    /// </summary>
    private async Task<RealMatchDetailsSnapshot?> GetMatchDetailsForDateAsync(WorldCupMatch match, DateTime dateCandidate, CancellationToken cancellationToken)
    {
        var date = dateCandidate.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        using var response = await HttpClient.GetAsync(ScoreboardUrl + "?dates=" + date, cancellationToken);
        response.EnsureSuccessStatusCode();

        await using var stream = await response.Content.ReadAsStreamAsync(cancellationToken);
        using var json = await JsonDocument.ParseAsync(stream, cancellationToken: cancellationToken);
        if (!json.RootElement.TryGetProperty("events", out var events))
        {
            return null;
        }

        var preferredEventId = MatchTechnicalCatalog.GetEspnEventId(match.MatchNumber);
        if (!string.IsNullOrWhiteSpace(preferredEventId))
        {
            foreach (var espnEvent in events.EnumerateArray())
            {
                var snapshot = TryCreateDetailsFromEspnEvent(match, espnEvent, preferredEventId);
                if (snapshot is not null)
                {
                    return snapshot;
                }
            }
        }

        foreach (var espnEvent in events.EnumerateArray())
        {
            var snapshot = TryCreateDetailsFromEspnEvent(match, espnEvent, preferredEventId: null);
            if (snapshot is not null)
            {
                return snapshot;
            }
        }

        return null;
    }

    private static DateTime ParseMatchDate(WorldCupMatch match)
    {
        // Expects the day number, an English three-letter month abbreviation and a four-digit
        // year, separated by spaces; any other shape throws FormatException.
        return DateTime.ParseExact(match.DateLabel, "d MMM yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None);
    }

    /// <summary>
    /// Returns the first competitor whose team names match appTeamName according to
    /// MatchTechnicalCatalog.TeamMatches, or null when none do.
    /// </summary>
    private static (string TeamName, int Score, int? ShootoutScore)? FindCompetitorForTeam(JsonElement competitors, string appTeamName)
    {
        foreach (var competitor in competitors.EnumerateArray())
        {
            // GetProperty throws if a competitor has no "team" property.
            var team = competitor.GetProperty("team");
            // Several name forms are collected so the catalog can match whichever spelling the app
            // uses; a missing form is an empty string.
            var names = new[]
            {
                GetString(team, "displayName"),
                GetString(team, "name"),
                GetString(team, "shortDisplayName"),
                GetString(team, "abbreviation"),
                GetString(team, "location")
            };

            if (MatchTechnicalCatalog.TeamMatches(names, appTeamName))
            {
                // The reported name is the first non-blank form in the order above, falling back
                // to the app's own name.
                var teamName = names.FirstOrDefault(name => !string.IsNullOrWhiteSpace(name)) ?? appTeamName;
                // The score is read as a string; a missing score, or one sent as a JSON number,
                // becomes 0 because GetString returns empty for non-string values.
                return (
                    teamName,
                    int.TryParse(GetString(competitor, "score"), NumberStyles.Integer, CultureInfo.InvariantCulture, out var score) ? score : 0,
                    GetNullableInt(competitor, "shootoutScore"));
            }
        }

        return null;
    }

    /// <summary>
    /// Builds a score snapshot from one event, returning null when the id filter, the team matching
    /// or the not-started check rejects it.
    /// </summary>
    private static RealMatchFeedSnapshot? TryCreateSnapshotFromEspnEvent(WorldCupMatch match, JsonElement espnEvent, string? preferredEventId)
    {
        if (!string.IsNullOrWhiteSpace(preferredEventId) &&
            !string.Equals(GetString(espnEvent, "id"), preferredEventId, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Only the first competition of the event is read; an empty array gives a default element
        // whose kind is Undefined.
        var competition = espnEvent.GetProperty("competitions").EnumerateArray().FirstOrDefault();
        if (competition.ValueKind == JsonValueKind.Undefined || !competition.TryGetProperty("competitors", out var competitors))
        {
            return null;
        }

        var homeCompetitor = FindCompetitorForTeam(competitors, match.HomeTeam);
        var awayCompetitor = FindCompetitorForTeam(competitors, match.AwayTeam);
        // Rejects the event when both app teams resolve to the same competitor name, which would
        // otherwise report one side's score for both.
        if (homeCompetitor is null || awayCompetitor is null || string.Equals(homeCompetitor.Value.TeamName, awayCompetitor.Value.TeamName, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var status = competition.GetProperty("status");
        var type = status.GetProperty("type");
        var state = GetString(type, "state");
        var completed = GetBool(type, "completed");
        // A match that has not started gives null, so the caller keeps scanning other events and
        // days and ends with null.
        if (state == "pre")
        {
            return null;
        }

        // Any started state that is not flagged completed is reported as Live.
        var liveStatus = completed ? LiveMatchStatus.Finished : LiveMatchStatus.Live;
        var clock = GetString(status, "displayClock");
        // Without a running clock, a finished match shows "90'" and a live one shows the feed's
        // short status text.
        if (string.IsNullOrWhiteSpace(clock))
        {
            clock = completed ? "90'" : GetString(type, "shortDetail");
        }

        var label = completed ? "Final" : GetString(type, "detail");
        // A shootout overrides both texts; e.g. completed with home 4 and away 3 gives clock
        // "Pen." and label "Penaltis 4-3 | Final". A side with no shootout value shows 0.
        if (homeCompetitor.Value.ShootoutScore.HasValue || awayCompetitor.Value.ShootoutScore.HasValue)
        {
            clock = completed ? "Pen." : clock;
            label = completed
                ? $"Penaltis {homeCompetitor.Value.ShootoutScore.GetValueOrDefault()}-{awayCompetitor.Value.ShootoutScore.GetValueOrDefault()} | Final"
                : $"Tanda de penaltis {homeCompetitor.Value.ShootoutScore.GetValueOrDefault()}-{awayCompetitor.Value.ShootoutScore.GetValueOrDefault()}";
        }

        return new RealMatchFeedSnapshot(
            match.MatchNumber,
            homeCompetitor.Value.Score,
            awayCompetitor.Value.Score,
            clock,
            liveStatus,
            string.IsNullOrWhiteSpace(label) ? "En vivo" : label,
            homeCompetitor.Value.ShootoutScore,
            awayCompetitor.Value.ShootoutScore);
    }

    /// <summary>
    /// Builds a schedule snapshot from one event using the same id and team checks as
    /// TryCreateSnapshotFromEspnEvent, but accepts events in any state, including not yet started.
    /// </summary>
    private static RealMatchScheduleSnapshot? TryCreateScheduleFromEspnEvent(WorldCupMatch match, JsonElement espnEvent, string? preferredEventId)
    {
        if (!string.IsNullOrWhiteSpace(preferredEventId) &&
            !string.Equals(GetString(espnEvent, "id"), preferredEventId, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var competition = espnEvent.GetProperty("competitions").EnumerateArray().FirstOrDefault();
        if (competition.ValueKind == JsonValueKind.Undefined || !competition.TryGetProperty("competitors", out var competitors))
        {
            return null;
        }

        var homeCompetitor = FindCompetitorForTeam(competitors, match.HomeTeam);
        var awayCompetitor = FindCompetitorForTeam(competitors, match.AwayTeam);
        if (homeCompetitor is null || awayCompetitor is null || string.Equals(homeCompetitor.Value.TeamName, awayCompetitor.Value.TeamName, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // A date string without an offset is taken as UTC; a missing or unparseable date rejects
        // the event.
        if (!DateTimeOffset.TryParse(GetString(espnEvent, "date"), CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var kickoffUtc))
        {
            return null;
        }

        // ToUniversalTime sets the offset to zero even if the feed sent a different one.
        return new RealMatchScheduleSnapshot(match.MatchNumber, kickoffUtc.ToUniversalTime());
    }

    /// <summary>
    /// Builds fixture details from one event; with a catalog id the id alone identifies the event,
    /// otherwise the app's team names have to agree with the competitors as checked below.
    /// </summary>
    private static RealMatchDetailsSnapshot? TryCreateDetailsFromEspnEvent(WorldCupMatch match, JsonElement espnEvent, string? preferredEventId)
    {
        var hasPreferredEventId = !string.IsNullOrWhiteSpace(preferredEventId);
        if (!string.IsNullOrWhiteSpace(preferredEventId) &&
            !string.Equals(GetString(espnEvent, "id"), preferredEventId, StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        var competition = espnEvent.GetProperty("competitions").EnumerateArray().FirstOrDefault();
        if (competition.ValueKind == JsonValueKind.Undefined || !competition.TryGetProperty("competitors", out var competitors))
        {
            return null;
        }

        // Teams are split into concrete names, which must all match, and bracket references, of
        // which one match is enough. "A definir" and "TBD" count as placeholders but not as
        // bracket references.
        var appTeams = new[] { match.HomeTeam, match.AwayTeam };
        var concreteAppTeams = appTeams.Where(team => !IsPlaceholderTeam(team)).ToArray();
        var bracketReferences = appTeams.Where(IsBracketReference).ToArray();
        // Example: home is a named team and away is "Ganador ..." so only the named team has to be
        // found among the competitors.
        if (!hasPreferredEventId && concreteAppTeams.Length > 0 &&
            !concreteAppTeams.All(team => FindCompetitorForTeam(competitors, team).HasValue))
        {
            return null;
        }

        // Example: home is "Ganador ..." and away is "TBD" so there is no concrete team, and the
        // event is accepted if "Ganador ..." matches a competitor.
        if (!hasPreferredEventId && concreteAppTeams.Length == 0 &&
            bracketReferences.Length > 0 &&
            !bracketReferences.Any(team => FindCompetitorForTeam(competitors, team).HasValue))
        {
            return null;
        }

        // When both sides are plain placeholders such as "TBD", there is nothing to match against,
        // so without an id no event is accepted.
        if (!hasPreferredEventId && concreteAppTeams.Length == 0 && bracketReferences.Length == 0)
        {
            return null;
        }

        // Home and away come from the feed's homeAway field, not from the app's order, so the
        // returned names can replace the app's placeholders.
        var home = competitors.EnumerateArray().FirstOrDefault(item => GetString(item, "homeAway") == "home");
        var away = competitors.EnumerateArray().FirstOrDefault(item => GetString(item, "homeAway") == "away");
        if (home.ValueKind == JsonValueKind.Undefined || away.ValueKind == JsonValueKind.Undefined)
        {
            return null;
        }

        // Both sides need a non-blank displayName; each is mapped to the app's spelling by
        // MatchTechnicalCatalog.ToAppTeamName.
        var homeName = GetString(home.GetProperty("team"), "displayName");
        var awayName = GetString(away.GetProperty("team"), "displayName");
        var date = GetString(espnEvent, "date");
        if (string.IsNullOrWhiteSpace(homeName) || string.IsNullOrWhiteSpace(awayName) ||
            !DateTimeOffset.TryParse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var kickoffUtc))
        {
            return null;
        }

        // A missing or blank venue name keeps the app's own venue.
        var venueName = competition.TryGetProperty("venue", out var venue) ? GetString(venue, "fullName") : string.Empty;
        return new RealMatchDetailsSnapshot(
            match.MatchNumber,
            MatchTechnicalCatalog.ToAppTeamName(homeName),
            MatchTechnicalCatalog.ToAppTeamName(awayName),
            kickoffUtc.ToUniversalTime(),
            string.IsNullOrWhiteSpace(venueName) ? match.Venue : venueName);
    }

    /// <summary>
    /// True for names that do not yet denote a real team: undecided markers, winner or loser
    /// references, and bracket slot names.
    /// </summary>
    private static bool IsPlaceholderTeam(string teamName)
    {
        return teamName.Equals("A definir", StringComparison.OrdinalIgnoreCase) ||
               teamName.Equals("TBD", StringComparison.OrdinalIgnoreCase) ||
               teamName.StartsWith("Ganador ", StringComparison.OrdinalIgnoreCase) ||
               teamName.StartsWith("Perdedor ", StringComparison.OrdinalIgnoreCase) ||
               IsBracketSlot(teamName);
    }

    private static bool IsBracketReference(string teamName)
    {
        return teamName.StartsWith("Ganador ", StringComparison.OrdinalIgnoreCase) ||
               teamName.StartsWith("Perdedor ", StringComparison.OrdinalIgnoreCase) ||
               IsBracketSlot(teamName);
    }

    /// <summary>
    /// Matches slot names of the form "Round of N Winner" or "Round of N Loser", ignoring case.
    /// </summary>
    private static bool IsBracketSlot(string teamName)
    {
        return teamName.StartsWith("Round of ", StringComparison.OrdinalIgnoreCase) &&
               (teamName.EndsWith(" Winner", StringComparison.OrdinalIgnoreCase) ||
                teamName.EndsWith(" Loser", StringComparison.OrdinalIgnoreCase));
    }

    private static bool TeamMatches(string espnTeamName, string appTeamName)
    {
        return NormalizeTeamName(espnTeamName) == NormalizeTeamName(appTeamName);
    }

    private static string NormalizeTeamName(string value)
    {
        return RemoveDiacritics(value
            .Replace("United States", "USA", StringComparison.OrdinalIgnoreCase)
            .Replace("U.S.", "USA", StringComparison.OrdinalIgnoreCase)
            .Replace("USMNT", "USA", StringComparison.OrdinalIgnoreCase)
            .Replace("Bosnia-Herzegovina", "Bosnia and Herzegovina", StringComparison.OrdinalIgnoreCase)
            .Replace("Bosnia & Herzegovina", "Bosnia and Herzegovina", StringComparison.OrdinalIgnoreCase)
            .Replace("Korea Republic", "South Korea", StringComparison.OrdinalIgnoreCase)
            .Replace("Czechia", "Czech Republic", StringComparison.OrdinalIgnoreCase)
            .Replace("Turkey", "Turkiye", StringComparison.OrdinalIgnoreCase)
            .Replace("Türkiye", "Turkiye", StringComparison.OrdinalIgnoreCase)
            .Replace("Ivory Coast", "Cote d'Ivoire", StringComparison.OrdinalIgnoreCase)
            .Replace("Côte d'Ivoire", "Cote d'Ivoire", StringComparison.OrdinalIgnoreCase)
            .Replace("DR Congo", "Congo DR", StringComparison.OrdinalIgnoreCase)
            .Replace("Cape Verde", "Cabo Verde", StringComparison.OrdinalIgnoreCase)
            .Trim()).ToUpperInvariant();
    }

    private static string RemoveDiacritics(string value)
    {
        var normalized = value.Normalize(NormalizationForm.FormD);
        var builder = new StringBuilder(normalized.Length);
        foreach (var character in normalized)
        {
            if (CharUnicodeInfo.GetUnicodeCategory(character) != UnicodeCategory.NonSpacingMark)
            {
                builder.Append(character);
            }
        }

        return builder.ToString().Normalize(NormalizationForm.FormC);
    }

    /// <summary>
    /// Returns an empty string, never null, when the property is missing or is not a JSON string.
    /// </summary>
    private static string GetString(JsonElement element, string propertyName)
    {
        if (!element.TryGetProperty(propertyName, out var property) ||
            property.ValueKind != JsonValueKind.String)
        {
            return string.Empty;
        }

        return property.GetString() ?? string.Empty;
    }

    /// <summary>
    /// A missing or non-boolean property reads as false.
    /// </summary>
    private static bool GetBool(JsonElement element, string propertyName)
    {
        return element.TryGetProperty(propertyName, out var property) &&
               property.ValueKind is JsonValueKind.True or JsonValueKind.False &&
               property.GetBoolean();
    }

    /// <summary>
    /// Accepts an integer JSON number or a string holding an integer; anything else, including a
    /// fractional number or one outside the Int32 range, gives null.
    /// </summary>
    private static int? GetNullableInt(JsonElement element, string propertyName)
    {
        if (!element.TryGetProperty(propertyName, out var property))
        {
            return null;
        }

        if (property.ValueKind == JsonValueKind.Number && property.TryGetInt32(out var numberValue))
        {
            return numberValue;
        }

        return property.ValueKind == JsonValueKind.String &&
               int.TryParse(property.GetString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var parsedValue)
            ? parsedValue
            : null;
    }
}
