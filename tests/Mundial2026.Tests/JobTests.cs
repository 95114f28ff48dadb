/*
 * Runs each user-facing job through the app's real view models and services. Most tests start from
 * TestApp.Reset or TestApp.CalendarAsync and write scoreboard events with TestApp.WriteScoreboard.
 * They then load a view model and check the texts and lists it exposes. Asynchronous commands are
 * awaited by polling with TestApp.UntilAsync.
 */
using Mundial2026.Models;
using Mundial2026.Pages;
using Mundial2026.Services;
using Mundial2026.ViewModels;

namespace Mundial2026.Tests;

/// <summary>
/// One test a job, through the app's own classes as the app joins them.
/// </summary>
public class JobTests
{
    [Fact]
    public async Task Start_ShowsTheSplashThenTheSevenTabs()
    {
        TestApp.Reset();
        var app = MauiProgram.CreateMauiApp().Services.GetRequiredService<IApplication>();
        var window = (Window)app.CreateWindow(null);
        Assert.IsType<WindowsSplashPage>(window.Page);

        ((IPageController)window.Page!).SendAppearing();
        // SendAppearing raises the splash page's Appearing event. After that, the test waits until
        // the window's page has become AppShell.
        await TestApp.UntilAsync(() => window.Page is AppShell);

        // Flattens shell items into sections and sections into content, so the titles come out in
        // tab order whatever their grouping.
        var tabs = ((Shell)window.Page!).Items.SelectMany(item => item.Items).SelectMany(section => section.Items).Select(content => content.Title);
        Assert.Equal(["Grupos", "Partidos", "Tabla", "Pronostico", "Historial", "Premium", "Clasificados"], tabs);
    }

    [Fact]
    public async Task Groups_LoadsTwelveGroupsOfFourTeams()
    {
        TestApp.Reset();
        var viewModel = new GroupsViewModel();

        await viewModel.LoadGroupsAsync();

        Assert.Equal(12, viewModel.Groups.Count);
        Assert.All(viewModel.Groups, group => Assert.Equal(4, group.Teams.Count));
        // 12 groups of 4 teams give the 48 teams in the summary.
        Assert.Equal("12 grupos | 48 selecciones", viewModel.Summary);
    }

    [Fact]
    public async Task Matches_ShowsTheScoreboardsLiveScoreOnItsMatch()
    {
        var calendar = await TestApp.CalendarAsync();
        // The feed spells the teams "South Korea" and "Czech Republic", while the assertion
        // expects "Korea Republic" and "Czechia", so the test also checks that feed names are
        // mapped to the app's names.
        TestApp.WriteScoreboard(TestApp.Event(calendar[1], 1, 1, "in", home: "South Korea", away: "Czech Republic"));
        var viewModel = new MatchesViewModel();

        await viewModel.LoadMatchesAsync();

        // 12 groups with 6 matches each give 72.
        Assert.Equal("72 partidos de fase de grupos", viewModel.MatchSummary);
        Assert.Equal("Korea Republic 1 - 1 Czechia", viewModel.Matches.Single(match => match.MatchNumber == 2).LiveScoreText);
        Assert.Equal(1, viewModel.Matches.Count(match => match.HasLiveScore));
        Assert.Equal("Calendario: FIFA | Marcadores: ESPN", viewModel.SourceSummary);
    }

    [Fact]
    public async Task Standings_FollowTheScoreboardsResults()
    {
        var calendar = await TestApp.CalendarAsync();
        // Group A: Mexico 2-1 South Africa, Korea Republic 0-3 Czechia.
        TestApp.WriteScoreboard(TestApp.Event(calendar[0], 2, 1), TestApp.Event(calendar[1], 0, 3));
        var viewModel = new StandingsViewModel();

        await viewModel.LoadStandingsAsync();

        var groupA = viewModel.Standings.Single(group => group.GroupName == "Grupo A").Rows;
        // Czechia and Mexico both have 3 points, and Czechia ranks first on goal difference, +3 to
        // +1. On 0 points, South Africa (-1) ranks above Korea Republic (-3).
        Assert.Equal(["Czechia", "Mexico", "South Africa", "Korea Republic"], groupA.Select(row => row.TeamName));
        Assert.Equal([3, 3, 0, 0], groupA.Select(row => row.Points));
        Assert.Equal(3, groupA[0].GoalDifference);
        Assert.Equal("12 grupos | 2 partidos aplicados", viewModel.Summary);
    }

    [Fact]
    public async Task Projection_IsLockedForFreeUsersAndShownToPremiumOnes()
    {
        TestApp.Reset();
        var free = new ProjectionViewModel();
        await free.LoadProjectionAsync();
        Assert.Empty(free.ProjectionGroups);
        Assert.Equal("Activa Copa 7 Premium para ver el Pronostico SR7.", free.SourceSummary);

        // The entitlement is saved before the second view model is created. The free one above
        // loaded before it existed.
        new PremiumBillingStateStore().Save(new PremiumEntitlement(true, false, "copa7_premium", "test-token", DateTimeOffset.UtcNow));
        var premium = new ProjectionViewModel();
        await premium.LoadProjectionAsync();

        Assert.Equal(12, premium.ProjectionGroups.Count);
        var groupA = premium.ProjectionGroups[0];
        Assert.Equal(["Mexico", "Korea Republic", "Czechia", "South Africa"], groupA.Rows.Select(row => row.TeamName));
        // 9 points is three projected wins at 3 points each, and 6 matches is each pair of the
        // four teams playing once.
        Assert.Equal(9, groupA.Rows[0].Points);
        Assert.Equal(6, groupA.Matches.Count);
    }

    [Fact]
    public async Task History_ShowsAGoalTheLivePipelineRecordedAndClearEmptiesIt()
    {
        var calendar = await TestApp.CalendarAsync();
        TestApp.WriteScoreboard(TestApp.Event(calendar[0], 1, 0, "in"));
        var matches = new MatchesViewModel();
        await matches.LoadMatchesAsync();
        // The first load at 1-0 records nothing that the history shows. The second load sees the
        // score move to 1-1 and records one goal.
        TestApp.WriteScoreboard(TestApp.Event(calendar[0], 1, 1, "in"));
        await matches.LoadMatchesAsync();

        var history = new EventHistoryViewModel();
        history.LoadHistory();

        var goal = Assert.Single(history.Events);
        Assert.Equal("Gol", goal.EventTypeLabel);
        Assert.Equal("Gol RSA", goal.EventName);
        Assert.Equal("1 - 1", goal.Score);
        Assert.Equal(string.Empty, history.EmptyMessage);

        // The command empties both the view model's list and the store, which a fresh store
        // instance confirms.
        history.ClearCommand.Execute(null);
        Assert.Empty(history.Events);
        Assert.Empty(new LiveMatchEventHistoryStore().GetRecent());
        Assert.NotEqual(string.Empty, history.EmptyMessage);
    }

    [Fact]
    public async Task Premium_ShowsThePriceStaysUnpaidAndGoesPendingOnBuy()
    {
        TestApp.Reset();
        var viewModel = new PremiumViewModel();

        await viewModel.RefreshBillingAsync();
        Assert.Equal("Compra unica: US$1.99", viewModel.ProductPrice);
        Assert.Equal("Premium aun no esta activo en esta cuenta.", viewModel.BillingStatus);

        viewModel.RestoreCommand.Execute(null);
        // The billing commands run asynchronously, so the test polls IsBillingBusy instead of
        // awaiting Execute.
        await TestApp.UntilAsync(() => !viewModel.IsBillingBusy);
        Assert.Equal("No encontramos una compra Premium activa.", viewModel.BillingStatus);

        viewModel.PurchaseCommand.Execute(null);
        await TestApp.UntilAsync(() => !viewModel.IsBillingBusy);
        Assert.True(viewModel.IsPurchasePending);
        Assert.False(viewModel.IsPremiumActive);
        // Buying opens exactly one page, the checkout URL returned by the server, and premium
        // stays inactive because payment is never reported.
        Assert.Contains("/checkout/", Assert.Single(TestApp.OpenedPages).AbsolutePath);

        await viewModel.RefreshBillingAsync();
        Assert.False(viewModel.IsPremiumActive);
        Assert.Equal("Stripe informa una compra pendiente.", viewModel.BillingStatus);
    }

    [Fact]
    public async Task Premium_ReportsACheckoutServerThatCannotBeReached()
    {
        TestApp.Reset();
        // Port 1 on the loopback address has nothing listening, so the request fails and the view
        // model shows its error text instead of throwing.
        Preferences.Default.Set("copa7.stripe.checkout_base_url", "http://127.0.0.1:1");
        var viewModel = new PremiumViewModel();

        await viewModel.RefreshBillingAsync();

        Assert.StartsWith("No se pudo consultar Stripe:", viewModel.BillingStatus);
        Assert.False(viewModel.IsPremiumActive);
    }

    [Fact]
    public async Task Qualified_ListsAFinishedGroupsFirstTwoAndTheBracket()
    {
        var calendar = await TestApp.CalendarAsync();
        var groupB = calendar.Where(match => match.GroupName == "Grupo B").ToArray();
        // Canada wins 2-1 at home and 0-2 away, and every other Group B match ends 0-1 to the away
        // side. Canada therefore tops the group on 9 points ahead of the second place expected
        // below.
        var events = groupB.Select(match => TestApp.Event(match, match.HomeTeam == "Canada" ? 2 : 0, match.AwayTeam == "Canada" ? 2 : 1)).ToList();
        var round32 = calendar.Single(match => match.MatchNumber == 73);
        // This is match 73 with both teams named. The feed's "Bosnia-Herzegovina" is expected back
        // as "Bosnia and Herzegovina".
        events.Add(TestApp.Event(round32, 0, 0, "pre", home: "Mexico", away: "Bosnia-Herzegovina", id: "760486"));
        TestApp.WriteScoreboard([.. events]);
        var viewModel = new QualifiedViewModel();

        await viewModel.LoadQualifiedAsync();

        Assert.Equal(
            ["Canada Primero", "Bosnia and Herzegovina Segundo"],
            viewModel.QualifiedTeams.Select(team => team.TeamName + " " + team.QualificationType));
        // 32 matches run from the round of 32 to the final: 16 + 8 + 4 + 2, plus the third-place
        // match and the final. Only match 73 has both teams confirmed.
        Assert.Equal(32, viewModel.BracketMatches.Count);
        var confirmed = Assert.Single(viewModel.BracketMatches, match => match.IsConfirmed);
        Assert.Equal("Mexico vs Bosnia and Herzegovina", confirmed.MatchTitle);
        Assert.Equal("1A vs 3C/E/F/H/I", viewModel.BracketMatches.Single(match => match.MatchNumber == 79).SlotName);
        // Canada, as the finished group's winner, replaces its slot name in match 85, while the
        // opponent stays a third-place slot.
        Assert.Equal("Canada vs 3E/F/G/I/J", viewModel.BracketMatches.Single(match => match.MatchNumber == 85).MatchTitle);
    }

    [Fact]
    public async Task LiveMatch_ShowsTheScoreAndCelebratesTheSideThatScored()
    {
        var calendar = await TestApp.CalendarAsync();
        TestApp.WriteScoreboard(TestApp.Event(calendar[0], 1, 0, "in"));
        var viewModel = new LiveMatchViewModel();
        var goals = new List<bool?>();
        viewModel.GoalDetected += (_, e) => goals.Add(e.HomeTeamScored);

        await viewModel.InitializeAsync(1);
        Assert.Equal("Mexico vs South Africa", viewModel.MatchTitle);
        Assert.Equal("1 - 0", viewModel.ScoreText);
        // The score present at the first load raises no goal event; only a change between
        // refreshes does.
        Assert.Empty(goals);

        TestApp.WriteScoreboard(TestApp.Event(calendar[0], 1, 1, "in"));
        await viewModel.RefreshAsync();

        Assert.Equal("1 - 1", viewModel.ScoreText);
        // Going from 1-0 to 1-1 is an away goal, so HomeTeamScored is false.
        Assert.Equal([false], goals);
    }
}
