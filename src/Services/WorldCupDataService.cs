/*
 * Serves the tournament's groups, fixtures, standings and knockout bracket from built-in tables,
 * corrected by whatever the match feed service returns. Group fixtures come from the built-in
 * schedule and take the feed's kickoff time when it differs. Standings come from passing every
 * feed score to Sr7ProjectionService. The qualification overview adds qualified teams and bracket
 * slots on top of those tables. Every feed request goes through TryFeedAsync, so a failed or
 * unknown match simply keeps its built-in data. The class keeps no cache: each public call asks
 * the feed again, one match at a time.
 */
using System.Globalization;
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class WorldCupDataService
{
    /// <summary>
    /// These match the shape of the built-in date and time labels, so a feed kickoff equal to the
    /// built-in one yields identical strings; "h:mm tt" gives labels such as 3:00 PM.
    /// </summary>
    private const string DateFormat = "d MMM yyyy";
    private const string TimeFormat = "h:mm tt";
    /// <summary>
    /// A single feed service serves every request this instance makes.
    /// </summary>
    private readonly EspnRealMatchFeedService feedService = new();

    public string SourceName => "FIFA";

    /// <summary>
    /// Copies the built-in Groups table into new model objects on every call, without touching the
    /// feed, so the task is already complete when returned. A group's Name is "Grupo " plus its
    /// letter, which is the key the other methods use to match fixtures to tables.
    /// </summary>
    public Task<IReadOnlyList<WorldCupGroup>> GetGroupsAsync(CancellationToken cancellationToken = default)
    {
        IReadOnlyList<WorldCupGroup> groups = Groups
            .Select(group => new WorldCupGroup
            {
                Name = "Grupo " + group.Letter,
                Teams = group.Teams
                    .Select(team => new WorldCupTeam
                    {
                        Name = team.Name,
                        Confederation = team.Confederation,
                        QualificationNote = team.Note
                    })
                    .ToArray()
            })
            .ToArray();
        return Task.FromResult(groups);
    }

    public async Task<IReadOnlyList<WorldCupMatch>> GetGroupStageMatchesAsync(CancellationToken cancellationToken = default)
    {
        // Match objects are built fresh on each call, then checked against the feed one by one,
        // each answer awaited before the next request.
        var matches = GroupStageSchedule
            .Select(item => CreateMatch(item.Number, "Grupo " + item.Group, item.Date, item.Time, item.Home, item.Away, item.Venue))
            .ToArray();

        foreach (var match in matches)
        {
            // Null means the feed failed or does not know the match, and the built-in date and
            // time then stay.
            var schedule = await TryFeedAsync(() => feedService.GetScheduleSnapshotAsync(match, cancellationToken), cancellationToken);
            if (schedule is null)
            {
                continue;
            }

            // The feed's UTC kickoff is turned into Eastern labels in the built-in format.
            // ApplySchedule runs only when either label differs, so a feed kickoff matching the
            // built-in 3:00 PM leaves the match untouched.
            var (dateLabel, timeEt) = ToEasternLabels(schedule.KickoffUtc);
            if (dateLabel != match.DateLabel || timeEt != match.TimeEt)
            {
                match.ApplySchedule(dateLabel, timeEt);
            }
        }

        return matches;
    }

    public async Task<IReadOnlyList<WorldCupMatch>> GetTournamentMatchesAsync(CancellationToken cancellationToken = default)
    {
        // Group fixtures come first, then knockout fixtures, each in schedule order, so one call
        // queries the feed for all 104 matches.
        var groupMatches = await GetGroupStageMatchesAsync(cancellationToken);
        var knockoutMatches = await GetKnockoutMatchesAsync(cancellationToken);
        return groupMatches.Concat(knockoutMatches.Select(item => item.Match)).ToArray();
    }

    public async Task<IReadOnlyList<GroupStanding>> GetStandingsAsync(CancellationToken cancellationToken = default)
    {
        // Only the tables from GetGroupTablesAsync are used here; the finished counts are dropped.
        var table = await GetGroupTablesAsync(cancellationToken);
        return table.Groups
            .Select(group => new GroupStanding { GroupName = group.GroupName, Rows = group.Rows })
            .ToArray();
    }

    public async Task<QualificationOverview> GetQualificationOverviewAsync(CancellationToken cancellationToken = default)
    {
        var table = await GetGroupTablesAsync(cancellationToken);
        var qualifiedTeams = new List<QualifiedTeam>();
        // A group yields its first and second only after six of its matches have finished, the
        // number of pairings among four teams. Rows 0 and 1 are read as first and second, so the
        // tables must already be in standing order.
        foreach (var group in table.Groups.Where(group => table.FinishedByGroup[group.GroupName] == 6))
        {
            qualifiedTeams.Add(new QualifiedTeam { TeamName = group.Rows[0].TeamName, GroupName = group.GroupName, QualificationType = "Primero" });
            qualifiedTeams.Add(new QualifiedTeam { TeamName = group.Rows[1].TeamName, GroupName = group.GroupName, QualificationType = "Segundo" });
        }

        // Best thirds are added only when all 72 group fixtures have finished, because their
        // ranking compares the thirds of every group.
        if (table.FinishedByGroup.Values.Sum() == GroupStageSchedule.Length)
        {
            qualifiedTeams.AddRange(RankBestThirds(table.Groups)
                .Select(third => new QualifiedTeam { TeamName = third.Row.TeamName, GroupName = third.GroupName, QualificationType = "Mejor tercero" }));
        }

        // A second pass over the feed, now for the 32 knockout fixtures.
        var knockoutMatches = await GetKnockoutMatchesAsync(cancellationToken);
        var bracketMatches = knockoutMatches
            .Select(item =>
            {
                // Every knockout match was built from KnockoutSchedule, so First always finds its
                // slot; the slot labels are kept even when the feed has confirmed the teams.
                var slot = KnockoutSchedule.First(schedule => schedule.Number == item.Match.MatchNumber);
                // Confirmed fixtures show the feed's teams. Unconfirmed ones go through
                // ResolveSlot with the current tables, so "1A" can already name a team while
                // "Ganador 74" stays as written.
                return new BracketMatch
                {
                    MatchNumber = item.Match.MatchNumber,
                    RoundName = item.Match.GroupName,
                    SlotName = slot.Home + " vs " + slot.Away,
                    HomeTeam = item.IsConfirmed ? item.Match.HomeTeam : ResolveSlot(slot.Home, table.Groups),
                    AwayTeam = item.IsConfirmed ? item.Match.AwayTeam : ResolveSlot(slot.Away, table.Groups),
                    DateLabel = item.Match.DateLabel,
                    TimeEt = item.Match.TimeEt,
                    Venue = item.Match.Venue,
                    SourceLabel = item.IsConfirmed ? "Fuente: ESPN" : "Fuente: tabla de grupos actual",
                    IsConfirmed = item.IsConfirmed
                };
            })
            .ToArray();

        return new QualificationOverview
        {
            Title = "Clasificados a dieciseisavos",
            Description = "Los dos primeros de cada uno de los 12 grupos y los 8 mejores terceros avanzan a la ronda de 32.",
            Rules =
            [
                "Clasifican el primero y el segundo de cada grupo.",
                "Tambien avanzan los 8 mejores terceros de los 12 grupos.",
                "Las tablas se ordenan por puntos, diferencia de gol y goles a favor.",
                "Los terceros se comparan con el mismo orden: puntos, diferencia de gol y goles a favor."
            ],
            QualifiedTeams = qualifiedTeams,
            BracketMatches = bracketMatches
        };
    }

    /// <summary>
    /// Takes row index 2 of each table as that group's third. Thirds are ordered by points, goal
    /// difference and goals scored, all descending, then by team name ignoring case, so ties always
    /// come out in the same order; the top eight are kept. Example: two thirds on 4 points and +1
    /// are separated by goals scored, 5 ahead of 3.
    /// </summary>
    private static IReadOnlyList<(string GroupName, StandingRow Row)> RankBestThirds(IEnumerable<ProjectionGroup> groups)
    {
        return groups
            .Select(group => (group.GroupName, Row: group.Rows[2]))
            .OrderByDescending(third => third.Row.Points)
            .ThenByDescending(third => third.Row.GoalDifference)
            .ThenByDescending(third => third.Row.GoalsFor)
            .ThenBy(third => third.Row.TeamName, StringComparer.OrdinalIgnoreCase)
            .Take(8)
            .ToArray();
    }

    /// <summary>
    /// Asks the feed for a score snapshot of every group fixture in turn and builds one table per
    /// group from them. Every group starts at zero finished matches, keyed by its "Grupo X" name.
    /// This is also the GroupName each fixture receives, so the increment below always finds its
    /// key.
    /// </summary>
    private async Task<(IReadOnlyList<ProjectionGroup> Groups, IReadOnlyDictionary<string, int> FinishedByGroup)> GetGroupTablesAsync(CancellationToken cancellationToken)
    {
        var groups = await GetGroupsAsync(cancellationToken);
        var matches = await GetGroupStageMatchesAsync(cancellationToken);
        var playedMatches = new List<ProjectedMatch>();
        var finishedByGroup = groups.ToDictionary(group => group.Name, _ => 0);

        foreach (var match in matches)
        {
            var snapshot = await TryFeedAsync(() => feedService.GetSnapshotAsync(match, cancellationToken), cancellationToken);
            if (snapshot is null)
            {
                continue;
            }

            // Any snapshot counts toward the tables, including scores of matches still in
            // progress.
            playedMatches.Add(Sr7ProjectionService.ToProjectedMatch(match, snapshot.HomeScore, snapshot.AwayScore));

            // Only finished matches raise the group's finished count, which gates the qualified
            // lists above.
            if (snapshot.Status == LiveMatchStatus.Finished)
            {
                finishedByGroup[match.GroupName]++;
            }
        }

        // Each table is built from the whole played list, and the tables come back in Groups
        // order, A to L.
        var tables = groups
            .Select(group => Sr7ProjectionService.BuildProjectionGroup(group, playedMatches))
            .ToArray();
        return (tables, finishedByGroup);
    }

    private async Task<IReadOnlyList<(WorldCupMatch Match, bool IsConfirmed)>> GetKnockoutMatchesAsync(CancellationToken cancellationToken)
    {
        // The 48 team names from Groups, compared ignoring case. A feed pairing counts as
        // confirmed only when both names are in this set.
        var knownTeams = Groups
            .SelectMany(group => group.Teams)
            .Select(team => team.Name)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);
        var result = new List<(WorldCupMatch Match, bool IsConfirmed)>();

        foreach (var item in KnockoutSchedule)
        {
            var match = CreateMatch(item.Number, item.Round, item.Date, item.Time, item.Home, item.Away, item.Venue);
            var details = await TryFeedAsync(() => feedService.GetMatchDetailsAsync(match, cancellationToken), cancellationToken);
            // An unconfirmed fixture keeps its built-in slot labels, date, time and venue; any
            // details the feed returned for it are not applied.
            var isConfirmed = details is not null && knownTeams.Contains(details.HomeTeam) && knownTeams.Contains(details.AwayTeam);
            if (isConfirmed)
            {
                // details cannot be null here, because isConfirmed requires it.
                var (dateLabel, timeEt) = ToEasternLabels(details!.KickoffUtc);
                match.ApplyOnlineDetails(details.HomeTeam, details.AwayTeam, dateLabel, timeEt, details.Venue);
            }

            result.Add((match, isConfirmed));
        }

        return result;
    }

    /// <summary>
    /// "1A" and "2A" show that group's current first or second once the group has a result; any
    /// other slot keeps its label.
    /// </summary>
    private static string ResolveSlot(string slot, IReadOnlyList<ProjectionGroup> tables)
    {
        // slot[0] - '1' maps '1' to row 0 and '2' to row 1, so "2B" looks up "Grupo B" and returns
        // Rows[1]. Labels such as "3A/B/C/D/F" or "Ganador 74" fail this check and come back
        // unchanged.
        if (slot.Length != 2 || (slot[0] != '1' && slot[0] != '2'))
        {
            return slot;
        }

        var group = tables.First(table => table.GroupName == "Grupo " + slot[1]);
        // While every team in the group has played 0 matches, the table order means nothing, so
        // the label stays.
        return group.Rows.All(row => row.Played == 0)
            ? slot
            : group.Rows[slot[0] - '1'].TeamName;
    }

    /// <summary>
    /// The feed may be down or may not know a match: either way the match simply gets no answer.
    /// </summary>
    private static async Task<T?> TryFeedAsync<T>(Func<Task<T?>> request, CancellationToken cancellationToken)
        where T : class
    {
        // The filter lets an exception through only after cancellation was requested, so a
        // cancelled call still stops the whole operation, while any other failure becomes null. A
        // request that itself returns null also gives null.
        try
        {
            return await request();
        }
        catch (Exception) when (!cancellationToken.IsCancellationRequested)
        {
            return null;
        }
    }

    /// <summary>
    /// The date and time passed in become the labels shown until the feed supplies a kickoff.
    /// </summary>
    private static WorldCupMatch CreateMatch(int number, string groupName, string date, string time, string home, string away, string venue)
    {
        return new WorldCupMatch
        {
            MatchNumber = number,
            GroupName = groupName,
            DateLabel = date,
            TimeEt = time,
            HomeTeam = home,
            AwayTeam = away,
            Venue = venue
        };
    }

    private static (string DateLabel, string TimeEt) ToEasternLabels(DateTimeOffset kickoffUtc)
    {
        // ConvertTime applies daylight saving, so a summer kickoff at 19:00 UTC becomes 15:00
        // Eastern, printed as 3:00 PM.
        var kickoffEt = TimeZoneInfo.ConvertTime(kickoffUtc, EasternTimeZone);
        return (
            kickoffEt.ToString(DateFormat, CultureInfo.InvariantCulture),
            kickoffEt.ToString(TimeFormat, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Looked up on every use: the Windows identifier is tried first, then the IANA identifier if
    /// the first is not found on this system.
    /// </summary>
    private static TimeZoneInfo EasternTimeZone
    {
        get
        {
            try
            {
                return TimeZoneInfo.FindSystemTimeZoneById("Eastern Standard Time");
            }
            catch (TimeZoneNotFoundException)
            {
                return TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
            }
        }
    }

    /// <summary>
    /// Twelve groups of four, each team with its confederation and a note. These names feed the
    /// known-team check for knockout fixtures, and the letters form the "Grupo X" keys.
    /// </summary>
    private static readonly (string Letter, (string Name, string Confederation, string Note)[] Teams)[] Groups =
    [
        ("A", [("Mexico", "CONCACAF", "Anfitrion"), ("South Africa", "CAF", "Eliminatoria CAF"), ("Korea Republic", "AFC", "Eliminatoria AFC"), ("Czechia", "UEFA", "Repesca UEFA")]),
        ("B", [("Canada", "CONCACAF", "Anfitrion"), ("Bosnia and Herzegovina", "UEFA", "Repesca UEFA"), ("Qatar", "AFC", "Eliminatoria AFC"), ("Switzerland", "UEFA", "Eliminatoria UEFA")]),
        ("C", [("Brazil", "CONMEBOL", "Eliminatoria CONMEBOL"), ("Morocco", "CAF", "Eliminatoria CAF"), ("Haiti", "CONCACAF", "Eliminatoria CONCACAF"), ("Scotland", "UEFA", "Eliminatoria UEFA")]),
        ("D", [("USA", "CONCACAF", "Anfitrion"), ("Paraguay", "CONMEBOL", "Eliminatoria CONMEBOL"), ("Australia", "AFC", "Eliminatoria AFC"), ("Turkiye", "UEFA", "Repesca UEFA")]),
        ("E", [("Germany", "UEFA", "Eliminatoria UEFA"), ("Curacao", "CONCACAF", "Eliminatoria CONCACAF"), ("Cote d'Ivoire", "CAF", "Eliminatoria CAF"), ("Ecuador", "CONMEBOL", "Eliminatoria CONMEBOL")]),
        ("F", [("Netherlands", "UEFA", "Eliminatoria UEFA"), ("Japan", "AFC", "Eliminatoria AFC"), ("Sweden", "UEFA", "Repesca UEFA"), ("Tunisia", "CAF", "Eliminatoria CAF")]),
        ("G", [("Belgium", "UEFA", "Eliminatoria UEFA"), ("Egypt", "CAF", "Eliminatoria CAF"), ("IR Iran", "AFC", "Eliminatoria AFC"), ("New Zealand", "OFC", "Eliminatoria OFC")]),
        ("H", [("Spain", "UEFA", "Eliminatoria UEFA"), ("Cabo Verde", "CAF", "Eliminatoria CAF"), ("Saudi Arabia", "AFC", "Eliminatoria AFC"), ("Uruguay", "CONMEBOL", "Eliminatoria CONMEBOL")]),
        ("I", [("France", "UEFA", "Eliminatoria UEFA"), ("Senegal", "CAF", "Eliminatoria CAF"), ("Iraq", "AFC", "Repesca intercontinental"), ("Norway", "UEFA", "Eliminatoria UEFA")]),
        ("J", [("Argentina", "CONMEBOL", "Eliminatoria CONMEBOL"), ("Algeria", "CAF", "Eliminatoria CAF"), ("Austria", "UEFA", "Eliminatoria UEFA"), ("Jordan", "AFC", "Eliminatoria AFC")]),
        ("K", [("Portugal", "UEFA", "Eliminatoria UEFA"), ("Congo DR", "CAF", "Repesca intercontinental"), ("Uzbekistan", "AFC", "Eliminatoria AFC"), ("Colombia", "CONMEBOL", "Eliminatoria CONMEBOL")]),
        ("L", [("England", "UEFA", "Eliminatoria UEFA"), ("Croatia", "UEFA", "Eliminatoria UEFA"), ("Ghana", "CAF", "Eliminatoria CAF"), ("Panama", "CONCACAF", "Eliminatoria CONCACAF")])
    ];

    /// <summary>
    /// Numbered 1 to 72 in order. Group is a bare letter, and callers add the "Grupo " prefix. Date
    /// and Time use the DateFormat and TimeFormat shapes so they can be compared with labels made
    /// from the feed.
    /// </summary>
    private static readonly (int Number, string Group, string Date, string Time, string Home, string Away, string Venue)[] GroupStageSchedule =
    [
        (1, "A", "11 Jun 2026", "3:00 PM", "Mexico", "South Africa", "Estadio Azteca, Mexico City"),
        (2, "A", "11 Jun 2026", "10:00 PM", "Korea Republic", "Czechia", "Estadio Akron, Guadalajara"),
        (3, "B", "12 Jun 2026", "3:00 PM", "Canada", "Bosnia and Herzegovina", "BMO Field, Toronto"),
        (4, "D", "12 Jun 2026", "9:00 PM", "USA", "Paraguay", "SoFi Stadium, Los Angeles"),
        (5, "C", "13 Jun 2026", "9:00 PM", "Haiti", "Scotland", "Gillette Stadium, Boston"),
        (6, "D", "14 Jun 2026", "12:00 AM", "Australia", "Turkiye", "BC Place, Vancouver"),
        (7, "C", "13 Jun 2026", "6:00 PM", "Brazil", "Morocco", "MetLife Stadium, New York New Jersey"),
        (8, "B", "13 Jun 2026", "3:00 PM", "Qatar", "Switzerland", "Levi's Stadium, San Francisco Bay Area"),
        (9, "E", "14 Jun 2026", "7:00 PM", "Cote d'Ivoire", "Ecuador", "Lincoln Financial Field, Philadelphia"),
        (10, "E", "14 Jun 2026", "1:00 PM", "Germany", "Curacao", "NRG Stadium, Houston"),
        (11, "F", "14 Jun 2026", "4:00 PM", "Netherlands", "Japan", "AT&T Stadium, Dallas"),
        (12, "F", "14 Jun 2026", "10:00 PM", "Sweden", "Tunisia", "Estadio BBVA, Monterrey"),
        (13, "H", "15 Jun 2026", "6:00 PM", "Saudi Arabia", "Uruguay", "Hard Rock Stadium, Miami"),
        (14, "H", "15 Jun 2026", "12:00 PM", "Spain", "Cabo Verde", "Mercedes-Benz Stadium, Atlanta"),
        (15, "G", "15 Jun 2026", "9:00 PM", "IR Iran", "New Zealand", "SoFi Stadium, Los Angeles"),
        (16, "G", "15 Jun 2026", "3:00 PM", "Belgium", "Egypt", "Lumen Field, Seattle"),
        (17, "I", "16 Jun 2026", "3:00 PM", "France", "Senegal", "MetLife Stadium, New York New Jersey"),
        (18, "I", "16 Jun 2026", "6:00 PM", "Iraq", "Norway", "Gillette Stadium, Boston"),
        (19, "J", "16 Jun 2026", "9:00 PM", "Argentina", "Algeria", "Arrowhead Stadium, Kansas City"),
        (20, "J", "17 Jun 2026", "12:00 AM", "Austria", "Jordan", "Levi's Stadium, San Francisco Bay Area"),
        (21, "L", "17 Jun 2026", "7:00 PM", "Ghana", "Panama", "BMO Field, Toronto"),
        (22, "L", "17 Jun 2026", "4:00 PM", "England", "Croatia", "AT&T Stadium, Dallas"),
        (23, "K", "17 Jun 2026", "1:00 PM", "Portugal", "Congo DR", "NRG Stadium, Houston"),
        (24, "K", "17 Jun 2026", "10:00 PM", "Uzbekistan", "Colombia", "Estadio Azteca, Mexico City"),
        (25, "A", "18 Jun 2026", "12:00 PM", "Czechia", "South Africa", "Mercedes-Benz Stadium, Atlanta"),
        (26, "B", "18 Jun 2026", "3:00 PM", "Switzerland", "Bosnia and Herzegovina", "SoFi Stadium, Los Angeles"),
        (27, "B", "18 Jun 2026", "6:00 PM", "Canada", "Qatar", "BC Place, Vancouver"),
        (28, "A", "18 Jun 2026", "9:00 PM", "Mexico", "Korea Republic", "Estadio Akron, Guadalajara"),
        (29, "C", "19 Jun 2026", "9:00 PM", "Brazil", "Haiti", "Lincoln Financial Field, Philadelphia"),
        (30, "C", "19 Jun 2026", "6:00 PM", "Scotland", "Morocco", "Gillette Stadium, Boston"),
        (31, "D", "20 Jun 2026", "12:00 AM", "Turkiye", "Paraguay", "Levi's Stadium, San Francisco Bay Area"),
        (32, "D", "19 Jun 2026", "3:00 PM", "USA", "Australia", "Lumen Field, Seattle"),
        (33, "E", "20 Jun 2026", "4:00 PM", "Germany", "Cote d'Ivoire", "BMO Field, Toronto"),
        (34, "E", "20 Jun 2026", "8:00 PM", "Ecuador", "Curacao", "Arrowhead Stadium, Kansas City"),
        (35, "F", "20 Jun 2026", "1:00 PM", "Netherlands", "Sweden", "NRG Stadium, Houston"),
        (36, "F", "21 Jun 2026", "12:00 AM", "Tunisia", "Japan", "Estadio BBVA, Monterrey"),
        (37, "H", "21 Jun 2026", "6:00 PM", "Uruguay", "Cabo Verde", "Hard Rock Stadium, Miami"),
        (38, "H", "21 Jun 2026", "12:00 PM", "Spain", "Saudi Arabia", "Mercedes-Benz Stadium, Atlanta"),
        (39, "G", "21 Jun 2026", "3:00 PM", "Belgium", "IR Iran", "SoFi Stadium, Los Angeles"),
        (40, "G", "21 Jun 2026", "9:00 PM", "New Zealand", "Egypt", "BC Place, Vancouver"),
        (41, "I", "22 Jun 2026", "8:00 PM", "Norway", "Senegal", "MetLife Stadium, New York New Jersey"),
        (42, "I", "22 Jun 2026", "5:00 PM", "France", "Iraq", "Lincoln Financial Field, Philadelphia"),
        (43, "J", "22 Jun 2026", "1:00 PM", "Argentina", "Austria", "AT&T Stadium, Dallas"),
        (44, "J", "22 Jun 2026", "11:00 PM", "Jordan", "Algeria", "Levi's Stadium, San Francisco Bay Area"),
        (45, "L", "23 Jun 2026", "4:00 PM", "England", "Ghana", "Gillette Stadium, Boston"),
        (46, "L", "23 Jun 2026", "7:00 PM", "Panama", "Croatia", "BMO Field, Toronto"),
        (47, "K", "23 Jun 2026", "1:00 PM", "Portugal", "Uzbekistan", "NRG Stadium, Houston"),
        (48, "K", "23 Jun 2026", "10:00 PM", "Colombia", "Congo DR", "Estadio Akron, Guadalajara"),
        (49, "C", "24 Jun 2026", "6:00 PM", "Scotland", "Brazil", "Hard Rock Stadium, Miami"),
        (50, "C", "24 Jun 2026", "6:00 PM", "Morocco", "Haiti", "Mercedes-Benz Stadium, Atlanta"),
        (51, "B", "24 Jun 2026", "3:00 PM", "Switzerland", "Canada", "BC Place, Vancouver"),
        (52, "B", "24 Jun 2026", "3:00 PM", "Bosnia and Herzegovina", "Qatar", "Lumen Field, Seattle"),
        (53, "A", "24 Jun 2026", "9:00 PM", "Czechia", "Mexico", "Estadio Azteca, Mexico City"),
        (54, "A", "24 Jun 2026", "9:00 PM", "South Africa", "Korea Republic", "Estadio BBVA, Monterrey"),
        (55, "E", "25 Jun 2026", "4:00 PM", "Curacao", "Cote d'Ivoire", "Lincoln Financial Field, Philadelphia"),
        (56, "E", "25 Jun 2026", "4:00 PM", "Ecuador", "Germany", "MetLife Stadium, New York New Jersey"),
        (57, "F", "25 Jun 2026", "7:00 PM", "Japan", "Sweden", "AT&T Stadium, Dallas"),
        (58, "F", "25 Jun 2026", "7:00 PM", "Tunisia", "Netherlands", "Arrowhead Stadium, Kansas City"),
        (59, "D", "25 Jun 2026", "10:00 PM", "Turkiye", "USA", "SoFi Stadium, Los Angeles"),
        (60, "D", "25 Jun 2026", "10:00 PM", "Paraguay", "Australia", "Levi's Stadium, San Francisco Bay Area"),
        (61, "I", "26 Jun 2026", "3:00 PM", "Norway", "France", "Gillette Stadium, Boston"),
        (62, "I", "26 Jun 2026", "3:00 PM", "Senegal", "Iraq", "BMO Field, Toronto"),
        (63, "G", "26 Jun 2026", "11:00 PM", "Egypt", "IR Iran", "Lumen Field, Seattle"),
        (64, "G", "26 Jun 2026", "11:00 PM", "New Zealand", "Belgium", "BC Place, Vancouver"),
        (65, "H", "26 Jun 2026", "8:00 PM", "Cabo Verde", "Saudi Arabia", "NRG Stadium, Houston"),
        (66, "H", "26 Jun 2026", "8:00 PM", "Uruguay", "Spain", "Estadio Akron, Guadalajara"),
        (67, "L", "27 Jun 2026", "5:00 PM", "Panama", "England", "MetLife Stadium, New York New Jersey"),
        (68, "L", "27 Jun 2026", "5:00 PM", "Croatia", "Ghana", "Lincoln Financial Field, Philadelphia"),
        (69, "J", "27 Jun 2026", "10:00 PM", "Algeria", "Austria", "Arrowhead Stadium, Kansas City"),
        (70, "J", "27 Jun 2026", "10:00 PM", "Jordan", "Argentina", "AT&T Stadium, Dallas"),
        (71, "K", "27 Jun 2026", "7:30 PM", "Colombia", "Portugal", "Hard Rock Stadium, Miami"),
        (72, "K", "27 Jun 2026", "7:30 PM", "Congo DR", "Uzbekistan", "Mercedes-Benz Stadium, Atlanta")
    ];

    /// <summary>
    /// Matches 73 to 104. Home and Away are slot labels: a digit 1 or 2 plus a group letter can be
    /// filled by ResolveSlot, while labels for thirds from several groups and Ganador or Perdedor
    /// labels show as written until the feed confirms the teams.
    /// </summary>
    private static readonly (int Number, string Round, string Date, string Time, string Home, string Away, string Venue)[] KnockoutSchedule =
    [
        (73, "Dieciseisavos de final", "28 Jun 2026", "3:00 PM", "2A", "2B", "SoFi Stadium, Los Angeles"),
        (74, "Dieciseisavos de final", "29 Jun 2026", "4:30 PM", "1E", "3A/B/C/D/F", "Gillette Stadium, Boston"),
        (75, "Dieciseisavos de final", "29 Jun 2026", "9:00 PM", "1F", "2C", "Estadio BBVA, Monterrey"),
        (76, "Dieciseisavos de final", "29 Jun 2026", "1:00 PM", "1C", "2F", "NRG Stadium, Houston"),
        (77, "Dieciseisavos de final", "30 Jun 2026", "5:00 PM", "1I", "3C/D/F/G/H", "MetLife Stadium, New York New Jersey"),
        (78, "Dieciseisavos de final", "30 Jun 2026", "1:00 PM", "2E", "2I", "AT&T Stadium, Dallas"),
        (79, "Dieciseisavos de final", "30 Jun 2026", "9:00 PM", "1A", "3C/E/F/H/I", "Estadio Azteca, Mexico City"),
        (80, "Dieciseisavos de final", "1 Jul 2026", "12:00 PM", "1L", "3E/H/I/J/K", "Mercedes-Benz Stadium, Atlanta"),
        (81, "Dieciseisavos de final", "1 Jul 2026", "8:00 PM", "1D", "3B/E/F/I/J", "Levi's Stadium, San Francisco Bay Area"),
        (82, "Dieciseisavos de final", "1 Jul 2026", "4:00 PM", "1G", "3A/E/H/I/J", "Lumen Field, Seattle"),
        (83, "Dieciseisavos de final", "2 Jul 2026", "7:00 PM", "2K", "2L", "BMO Field, Toronto"),
        (84, "Dieciseisavos de final", "2 Jul 2026", "3:00 PM", "1H", "2J", "SoFi Stadium, Los Angeles"),
        (85, "Dieciseisavos de final", "2 Jul 2026", "11:00 PM", "1B", "3E/F/G/I/J", "BC Place, Vancouver"),
        (86, "Dieciseisavos de final", "3 Jul 2026", "6:00 PM", "1J", "2H", "Hard Rock Stadium, Miami"),
        (87, "Dieciseisavos de final", "3 Jul 2026", "9:30 PM", "1K", "3D/E/I/J/L", "Arrowhead Stadium, Kansas City"),
        (88, "Dieciseisavos de final", "3 Jul 2026", "2:00 PM", "2D", "2G", "AT&T Stadium, Dallas"),
        (89, "Octavos de final", "4 Jul 2026", "5:00 PM", "Ganador 74", "Ganador 77", "Lincoln Financial Field, Philadelphia"),
        (90, "Octavos de final", "4 Jul 2026", "1:00 PM", "Ganador 73", "Ganador 75", "NRG Stadium, Houston"),
        (91, "Octavos de final", "5 Jul 2026", "4:00 PM", "Ganador 76", "Ganador 78", "MetLife Stadium, New York New Jersey"),
        (92, "Octavos de final", "5 Jul 2026", "8:00 PM", "Ganador 79", "Ganador 80", "Estadio Azteca, Mexico City"),
        (93, "Octavos de final", "6 Jul 2026", "3:00 PM", "Ganador 83", "Ganador 84", "AT&T Stadium, Dallas"),
        (94, "Octavos de final", "6 Jul 2026", "8:00 PM", "Ganador 81", "Ganador 82", "Lumen Field, Seattle"),
        (95, "Octavos de final", "7 Jul 2026", "12:00 PM", "Ganador 86", "Ganador 88", "Mercedes-Benz Stadium, Atlanta"),
        (96, "Octavos de final", "7 Jul 2026", "4:00 PM", "Ganador 85", "Ganador 87", "BC Place, Vancouver"),
        (97, "Cuartos de final", "9 Jul 2026", "4:00 PM", "Ganador 89", "Ganador 90", "Gillette Stadium, Boston"),
        (98, "Cuartos de final", "10 Jul 2026", "3:00 PM", "Ganador 93", "Ganador 94", "SoFi Stadium, Los Angeles"),
        (99, "Cuartos de final", "11 Jul 2026", "5:00 PM", "Ganador 91", "Ganador 92", "Hard Rock Stadium, Miami"),
        (100, "Cuartos de final", "11 Jul 2026", "9:00 PM", "Ganador 95", "Ganador 96", "Arrowhead Stadium, Kansas City"),
        (101, "Semifinal", "14 Jul 2026", "3:00 PM", "Ganador 97", "Ganador 98", "AT&T Stadium, Dallas"),
        (102, "Semifinal", "15 Jul 2026", "3:00 PM", "Ganador 99", "Ganador 100", "Mercedes-Benz Stadium, Atlanta"),
        (103, "Tercer puesto", "18 Jul 2026", "5:00 PM", "Perdedor 101", "Perdedor 102", "Hard Rock Stadium, Miami"),
        (104, "Final", "19 Jul 2026", "3:00 PM", "Ganador 101", "Ganador 102", "MetLife Stadium, New York New Jersey")
    ];
}
