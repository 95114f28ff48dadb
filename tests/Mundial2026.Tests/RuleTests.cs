/*
 * Tests the app's rules one case at a time: live-feed change detection, goal checkpoints that
 * outlive a view model, reading the scoreboard feed, bracket-slot names, live score text, watch
 * sync results, the event history cap, the premium test lock and best-third ranking. Most tests
 * first call TestApp.Reset or TestApp.CalendarAsync, which empty Preferences and the scoreboard
 * file, and then write the scoreboard they need. The app code under test then reads that file
 * through the local scoreboard server.
 */
using Mundial2026.Models;
using Mundial2026.Services;
using Mundial2026.ViewModels;

namespace Mundial2026.Tests;

/// <summary>
/// The rules the jobs rest on, each case once.
/// </summary>
public class RuleTests
{
    /// <summary>
    /// Builds a match that needs no calendar or feed; only number, teams and date vary, so tests
    /// that use it stay independent of the served scoreboard.
    /// </summary>
    private static WorldCupMatch Match(int number, string home, string away, string date = "13 Jun 2026") => new()
    {
        MatchNumber = number,
        GroupName = "Grupo C",
        DateLabel = date,
        TimeEt = "9:00 PM",
        HomeTeam = home,
        AwayTeam = away,
        Venue = "Gillette Stadium"
    };

    [Fact]
    public void ChangeDetector_NamesFirstSightGoalShootoutVarAndFinal()
    {
        // One detector serves every call below because it remembers the snapshot it saw before:
        // the same 1-1 score yields Goal once and Penalty on the next call, so the order of these
        // steps matters.
        var detector = new RealMatchFeedChangeDetector();
        var match = Match(73, "Mexico", "Canada");
        // Every snapshot is for match 73 at "50'" with the same event text; only the scores,
        // status and shootout counts change between calls.
        RealMatchFeedChange Next(int home, int away, LiveMatchStatus status, int? homePens = null, int? awayPens = null) =>
            detector.Detect(match, new RealMatchFeedSnapshot(73, home, away, "50'", status, "evento", homePens, awayPens));

        // With no earlier snapshot, even a live 1-0 is reported as Kickoff with the synced score,
        // not as a goal.
        var first = Next(1, 0, LiveMatchStatus.Live);
        Assert.Equal((LiveMatchPipelineEventType.Kickoff, "Marcador sincronizado 1-0"), (first.EventType, first.EventName));

        // The away score rises from 0 to 1, so the goal is credited to the away side.
        var goal = Next(1, 1, LiveMatchStatus.Live);
        Assert.Equal((LiveMatchPipelineEventType.Goal, false), (goal.EventType, goal.GoalByHomeTeam));

        // The scores stay 1-1 but the home shootout count goes from none to 1, which is classed as
        // Penalty for the home side.
        var penalty = Next(1, 1, LiveMatchStatus.Live, 1, 0);
        Assert.Equal((LiveMatchPipelineEventType.Penalty, true), (penalty.EventType, penalty.GoalByHomeTeam));

        // Scores and shootout stay as they were; only the status changes, first to Var and then to
        // Finished.
        Assert.Equal(LiveMatchPipelineEventType.Var, Next(1, 1, LiveMatchStatus.Var, 1, 0).EventType);
        Assert.Equal(LiveMatchPipelineEventType.Final, Next(1, 1, LiveMatchStatus.Finished, 1, 0).EventType);
    }

    [Fact]
    public async Task MatchesViewModel_TurnsARiseOverTheSavedCheckpointIntoAGoal()
    {
        var calendar = await TestApp.CalendarAsync();
        // State "in" marks the first calendar match as live at 1-0.
        TestApp.WriteScoreboard(TestApp.Event(calendar[0], 1, 0, "in"));
        await new MatchesViewModel().LoadMatchesAsync();

        // A new instance (as after a restart) has no earlier snapshot: only the checkpoint saved
        // in Preferences tells it that the score rose.
        TestApp.WriteScoreboard(TestApp.Event(calendar[0], 2, 0, "in"));
        await new MatchesViewModel().LoadMatchesAsync();

        // Single also shows that the first load at 1-0 wrote no history entry; only the rise to
        // 2-0 did.
        var entry = Assert.Single(new LiveMatchEventHistoryStore().GetRecent());
        Assert.Equal((LiveMatchPipelineEventType.Goal, "Gol MEX", 2, 0), (entry.EventType, entry.EventName, entry.HomeScore, entry.AwayScore));
    }

    [Fact]
    public async Task EspnFeed_ReadsAliasesShootoutsThePreferredEventAndSkipsPre()
    {
        var calendar = await TestApp.CalendarAsync();
        var haitiScotland = calendar.Single(match => match.MatchNumber == 5);
        var usaParaguay = calendar.Single(match => match.MatchNumber == 4);
        var australiaTurkiye = calendar.Single(match => match.MatchNumber == 6);
        // Match 5 appears twice; the entry with id 760421 must win over the 7-7 entry with id 111.
        // The other entries use feed spellings for team names, a pre-match state and a 4-3
        // shootout.
        TestApp.WriteScoreboard(
            TestApp.Event(haitiScotland, 7, 7, id: "111"),
            TestApp.Event(haitiScotland, 0, 2, id: "760421"),
            TestApp.Event(usaParaguay, 0, 0, "pre", home: "United States"),
            TestApp.Event(australiaTurkiye, 1, 1, home: "Australia", away: "Türkiye", homeShootout: 4, awayShootout: 3));
        var feed = new EspnRealMatchFeedService();

        // Both reads return 0-2, so the 7-7 entry is passed over every time, not just on the first
        // read.
        Assert.Equal((0, 2), ((await feed.GetSnapshotAsync(haitiScotland))!.HomeScore, (await feed.GetSnapshotAsync(haitiScotland))!.AwayScore));
        // A "pre" entry gives no live snapshot, yet the schedule snapshot is still found under the
        // name "United States".
        Assert.Null(await feed.GetSnapshotAsync(usaParaguay));
        Assert.NotNull(await feed.GetScheduleSnapshotAsync(usaParaguay));

        var shootout = await feed.GetSnapshotAsync(australiaTurkiye);
        // A finished shootout shows "Pen." as the minute and puts the shootout score before
        // "Final" in the latest event.
        Assert.Equal(("Pen.", "Penaltis 4-3 | Final", LiveMatchStatus.Finished), (shootout!.Minute, shootout.LatestEvent, shootout.Status));
    }

    [Fact]
    public void TechnicalCatalog_MatchesBracketSlotsToTheProvidersRoundNames()
    {
        // The provider's second round-of-32 slot matches app match 74 and no other number, as the
        // false case for 75 shows.
        Assert.True(MatchTechnicalCatalog.TeamMatches(["Round of 32 2 Winner"], "Ganador 74"));
        Assert.True(MatchTechnicalCatalog.TeamMatches(["Semifinal 1 Loser"], "Perdedor 101"));
        Assert.False(MatchTechnicalCatalog.TeamMatches(["Round of 32 2 Winner"], "Ganador 75"));
        Assert.Equal("Korea Republic", MatchTechnicalCatalog.ToAppTeamName("South Korea"));
    }

    [Fact]
    public void WorldCupMatch_WritesTheLiveScoreWithAndWithoutShootout()
    {
        var match = Match(73, "Mexico", "Canada");
        // Before any live snapshot the score text is empty.
        Assert.Equal(string.Empty, match.LiveScoreText);
        var changed = new List<string?>();
        match.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        // The arguments are home score, away score, minute, status and event, as the summary
        // asserted below shows.
        match.ApplyLiveSnapshot(2, 2, "120'", "Final", "Penaltis");
        // Superset allows extra property names but requires these five to have been raised.
        Assert.Superset(new HashSet<string?> { "HomeScore", "AwayScore", "LiveMinute", "LiveStatus", "LatestEvent" }, changed.ToHashSet());
        match.ApplyShootoutScore(4, 3);
        Assert.Equal("Mexico 2 - 2 Canada (Pen. 4-3)", match.LiveScoreText);
        Assert.Equal("Final | 120' | Penaltis", match.LiveSummary);

        // Clearing the shootout score removes the "(Pen. x-y)" suffix again.
        match.ApplyShootoutScore(null, null);
        Assert.Equal("Mexico 2 - 2 Canada", match.LiveScoreText);
    }

    [Fact]
    public async Task AutoSync_ReportsASendTheWatchRejectedAsNotSent()
    {
        // Empty Preferences, so no favorite has been saved before this send.
        TestApp.Reset();
        var sync = new LiveMatchAutoSyncService(new FavoriteMatchStore(), new LiveMatchStateService(), new RejectingWatch());

        var result = await sync.SaveAndSyncFavoriteAsync(Match(1, "Mexico", "South Africa"));

        Assert.False(result.Sent);
        // "Mensajes 0/1" counts accepted sends against connected watches: the one node reports
        // false, so zero of one.
        Assert.Equal("No se pudo enviar al reloj: Mexico vs South Africa | Datos sin enviar | Mensajes 0/1", result.Message);
    }

    /// <summary>
    /// A connected watch that takes no message.
    /// </summary>
    private sealed class RejectingWatch : IWearDataSyncService
    {
        /// <summary>
        /// Exactly one watch is reported as connected, so there is one node to send to.
        /// </summary>
        public Task<IReadOnlyList<string>> GetConnectedWatchNamesAsync(CancellationToken cancellationToken = default) =>
            Task.FromResult<IReadOnlyList<string>>(["Reloj"]);

        /// <summary>
        /// The overall flag is false and the single node result is false as well.
        /// </summary>
        public Task<WearFavoriteMatchSendResult> SendFavoriteMatchAsync(WearFavoriteMatchPayload payload, CancellationToken cancellationToken = default) =>
            Task.FromResult(new WearFavoriteMatchSendResult(false, string.Empty, [new WearFavoriteMatchNodeResult("Reloj", false)]));

        public Task SendPremiumSettingsAsync(WearPremiumSettingsPayload payload, CancellationToken cancellationToken = default) =>
            Task.CompletedTask;
    }

    [Fact]
    public void HistoryStore_KeepsTheNewest25AndSurvivesBadJson()
    {
        TestApp.Reset();
        var store = new LiveMatchEventHistoryStore();
        // Adds thirty entries numbered 1 to 30, each newer than the one before.
        for (var i = 1; i <= 30; i++)
        {
            store.Add(new LiveMatchHistoryEntry(i, "A vs B", "Gol " + i, LiveMatchPipelineEventType.Goal, "10'", i, 0, DateTimeOffset.UtcNow));
        }

        var recent = store.GetRecent();
        Assert.Equal(25, recent.Count);
        // Newest first: entry 30 leads, and the 25th entry is 30 - 25 + 1 = 6.
        Assert.Equal((30, 6), (recent[0].MatchNumber, recent[^1].MatchNumber));

        // Malformed JSON is written straight under the store's key; reading then returns an empty
        // list instead of throwing.
        Preferences.Default.Set("pelverex.live_event_history", "{not json");
        Assert.Empty(store.GetRecent());
    }

    [Fact]
    public void PremiumTestLock_StaysOffInThisBuild()
    {
        TestApp.Reset();
        var store = new PremiumBillingStateStore();
        store.Save(new PremiumEntitlement(true, false, "copa7_premium", "token", null));

        store.SetTestingForceLocked(true);

        // The force-lock request is ignored: the flag reads false and the saved entitlement stays
        // active.
        Assert.False(store.IsTestingForceLocked());
        Assert.True(store.LoadEffective().IsActive);
    }

    [Fact]
    public async Task Qualification_RanksTheEightBestThirdsByGoalDifferenceThenGoals()
    {
        var calendar = await TestApp.CalendarAsync();
        var groups = await new WorldCupDataService().GetGroupsAsync();
        // Draw order is table order; the third beats the fourth by a group's own score.
        var thirdVsFourth = new[] { (5, 0), (4, 0), (5, 1), (3, 0), (4, 1), (2, 0), (3, 1), (1, 0), (2, 1), (3, 2), (1, 0), (4, 3) };
        // Every group match (numbers up to 72) gets a result in which the team listed earlier in
        // its group wins, so the final table follows the listed order.
        var events = calendar.Where(match => match.MatchNumber <= 72).Select(match =>
        {
            var groupIndex = groups.ToList().FindIndex(group => group.Name == match.GroupName);
            var teams = groups[groupIndex].Teams.Select(team => team.Name).ToList();
            var (home, away) = (teams.IndexOf(match.HomeTeam), teams.IndexOf(match.AwayTeam));
            // A lower index of 2 can only mean third against fourth. Each third then scores w,
            // concedes l + 2 over its two 1-0 defeats, and ranks by w - l, then by w. For example,
            // (4,3) and (3,2) both give -1, and 4 goals beat 3.
            var (winner, loser) = Math.Min(home, away) == 2 ? thirdVsFourth[groupIndex] : (1, 0);
            return home < away ? TestApp.Event(match, winner, loser) : TestApp.Event(match, loser, winner);
        });
        TestApp.WriteScoreboard([.. events]);

        var overview = await new WorldCupDataService().GetQualificationOverviewAsync();

        // Twelve groups give 24 top-two teams plus eight best thirds.
        Assert.Equal(32, overview.QualifiedTeams.Count);
        Assert.Equal(
            ["Korea Republic", "Haiti", "Qatar", "Cote d'Ivoire", "Australia", "IR Iran", "Sweden", "Ghana"],
            overview.QualifiedTeams.Where(team => team.QualificationType == "Mejor tercero").Select(team => team.TeamName));
    }
}
