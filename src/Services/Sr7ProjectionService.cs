/*
 * Builds projected group-stage results and standings from a fixed score table. GetProjectionAsync
 * loads groups and then matches. It keeps only matches that have a table entry and turns each into
 * a ProjectedMatch. It then hands the whole projected list to BuildProjectionGroup once per group,
 * and that method filters by group name. ToProjectedMatch and BuildProjectionGroup are static and
 * hold no state. Per-team totals build up in MutableStanding before being copied into sorted rows.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class Sr7ProjectionService
{
    private readonly WorldCupDataService worldCupDataService = new();

    public string SourceName => "Pronostico SR7";
    /// <summary>
    /// Fixed value returned on every read, not derived from any fetch.
    /// </summary>
    public DateTimeOffset LastUpdated => new(2026, 6, 9, 22, 44, 0, TimeSpan.Zero);

    public async Task<ProjectionOverview> GetProjectionAsync(CancellationToken cancellationToken = default)
    {
        var groups = await worldCupDataService.GetGroupsAsync(cancellationToken);
        var matches = await worldCupDataService.GetGroupStageMatchesAsync(cancellationToken);
        var scoreByMatch = GetGroupStageScores();

        // Matches without an entry in the score table are dropped silently, and the rest are
        // ordered by match number.
        var projectedMatches = matches
            .Where(match => scoreByMatch.ContainsKey(match.MatchNumber))
            .Select(match => ToProjectedMatch(match, scoreByMatch[match.MatchNumber].HomeScore, scoreByMatch[match.MatchNumber].AwayScore))
            .OrderBy(match => match.MatchNumber)
            .ToArray();

        var projectionGroups = groups
            .Select(group => BuildProjectionGroup(group, projectedMatches))
            .ToArray();

        return new ProjectionOverview
        {
            Groups = projectionGroups,
            Matches = projectedMatches
        };
    }

    /// <summary>
    /// Copies the fixture fields and takes the score from the caller, not from the table.
    /// </summary>
    internal static ProjectedMatch ToProjectedMatch(WorldCupMatch match, int homeScore, int awayScore)
    {
        return new ProjectedMatch
        {
            MatchNumber = match.MatchNumber,
            GroupName = match.GroupName,
            DateLabel = match.DateLabel,
            TimeEt = match.TimeEt,
            Venue = match.Venue,
            HomeTeam = match.HomeTeam,
            AwayTeam = match.AwayTeam,
            HomeScore = homeScore,
            AwayScore = awayScore
        };
    }

    internal static ProjectionGroup BuildProjectionGroup(WorldCupGroup group, IReadOnlyList<ProjectedMatch> projectedMatches)
    {
        // Keys ignore case, so teams named the same except for case make ToDictionary throw. Every
        // team gets a row, with all zeros when it has no matches.
        var standings = group.Teams.ToDictionary(
            team => team.Name,
            team => new MutableStanding(team.Name),
            StringComparer.OrdinalIgnoreCase);

        // Group names are compared with ==, which is ordinal and case-sensitive, unlike the team
        // lookup above.
        var matches = projectedMatches
            .Where(match => match.GroupName == group.Name)
            .OrderBy(match => match.MatchNumber)
            .ToArray();

        foreach (var match in matches)
        {
            // A match naming a team not listed in this group leaves both sides' standings
            // unchanged.
            if (!standings.TryGetValue(match.HomeTeam, out var home) || !standings.TryGetValue(match.AwayTeam, out var away))
            {
                continue;
            }

            home.Apply(match.HomeScore, match.AwayScore);
            // The away side gets the same score reversed: a 2-1 match gives home Apply(2,1) and
            // away Apply(1,2).
            away.Apply(match.AwayScore, match.HomeScore);
        }

        // Rows sort by Points, then GoalDifference, then GoalsFor, then by name ignoring case. For
        // two teams level on points and difference, the one with 5 goals for ranks above the one
        // with 4.
        var rows = standings.Values
            .Select(row => row.ToStandingRow())
            .OrderByDescending(row => row.Points)
            .ThenByDescending(row => row.GoalDifference)
            .ThenByDescending(row => row.GoalsFor)
            .ThenBy(row => row.TeamName, StringComparer.OrdinalIgnoreCase)
            .ToArray();

        return new ProjectionGroup
        {
            GroupName = group.Name,
            Rows = rows,
            Matches = matches
        };
    }

    /// <summary>
    /// Maps match numbers 1 to 72 to fixed home and away goals and builds a new dictionary on each
    /// call. Keys written with a leading zero are still plain decimal ints.
    /// </summary>
    private static IReadOnlyDictionary<int, (int HomeScore, int AwayScore)> GetGroupStageScores()
    {
        return new Dictionary<int, (int HomeScore, int AwayScore)>
        {
            [01] = (2, 1),
            [02] = (1, 1),
            [03] = (2, 1),
            [04] = (2, 1),
            [05] = (1, 1),
            [06] = (0, 2),
            [07] = (2, 1),
            [08] = (0, 2),
            [09] = (3, 0),
            [10] = (2, 1),
            [11] = (1, 1),
            [12] = (1, 0),
            [13] = (3, 0),
            [14] = (3, 1),
            [15] = (0, 2),
            [16] = (1, 0),
            [17] = (2, 1),
            [18] = (0, 2),
            [19] = (2, 0),
            [20] = (2, 0),
            [21] = (2, 0),
            [22] = (2, 1),
            [23] = (2, 0),
            [24] = (0, 2),
            [25] = (1, 0),
            [26] = (1, 1),
            [27] = (3, 0),
            [28] = (2, 1),
            [29] = (1, 1),
            [30] = (2, 0),
            [31] = (1, 1),
            [32] = (4, 0),
            [33] = (0, 2),
            [34] = (1, 1),
            [35] = (2, 1),
            [36] = (2, 0),
            [37] = (2, 0),
            [38] = (2, 0),
            [39] = (2, 1),
            [40] = (1, 1),
            [41] = (2, 1),
            [42] = (3, 1),
            [43] = (1, 1),
            [44] = (0, 2),
            [45] = (3, 0),
            [46] = (2, 1),
            [47] = (0, 2),
            [48] = (2, 0),
            [49] = (1, 1),
            [50] = (1, 0),
            [51] = (0, 2),
            [52] = (2, 0),
            [53] = (1, 2),
            [54] = (1, 2),
            [55] = (1, 1),
            [56] = (1, 2),
            [57] = (0, 2),
            [58] = (1, 1),
            [59] = (1, 2),
            [60] = (1, 0),
            [61] = (1, 2),
            [62] = (2, 0),
            [63] = (1, 1),
            [64] = (1, 1),
            [65] = (0, 2),
            [66] = (2, 1),
            [67] = (0, 3),
            [68] = (1, 1),
            [69] = (1, 1),
            [70] = (1, 1),
            [71] = (0, 3),
            [72] = (1, 1)
        };
    }

    /// <summary>
    /// Running totals for one team; the counters change only through Apply.
    /// </summary>
    private sealed class MutableStanding
    {
        public MutableStanding(string teamName)
        {
            TeamName = teamName;
        }

        public string TeamName { get; }
        public int Played { get; private set; }
        public int Won { get; private set; }
        public int Drawn { get; private set; }
        public int Lost { get; private set; }
        public int GoalsFor { get; private set; }
        public int GoalsAgainst { get; private set; }

        /// <summary>
        /// Apply(2, 1) on a fresh row gives Played 1, GoalsFor 2, GoalsAgainst 1, Won 1. Equal
        /// scores add to Drawn.
        /// </summary>
        public void Apply(int goalsFor, int goalsAgainst)
        {
            Played++;
            GoalsFor += goalsFor;
            GoalsAgainst += goalsAgainst;

            if (goalsFor > goalsAgainst)
            {
                Won++;
            }
            else if (goalsFor < goalsAgainst)
            {
                Lost++;
            }
            else
            {
                Drawn++;
            }
        }

        /// <summary>
        /// Copies the counters into a StandingRow; later Apply calls do not change a row already
        /// returned.
        /// </summary>
        public StandingRow ToStandingRow()
        {
            return new StandingRow
            {
                TeamName = TeamName,
                Played = Played,
                Won = Won,
                Drawn = Drawn,
                Lost = Lost,
                GoalsFor = GoalsFor,
                GoalsAgainst = GoalsAgainst
            };
        }
    }
}
