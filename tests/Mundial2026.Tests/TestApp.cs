/*
 * Swaps the MAUI platform services the app reads (Preferences, Browser and the dispatcher) for
 * in-process versions, and serves the scoreboard and checkout from local HTTP servers. The
 * scoreboard server reads a per-process temp JSON file that WriteScoreboard overwrites, and Reset
 * points the app's two address keys at the servers. The servers start once, lazily, on the first
 * Reset, and then run for the whole test run. Because all of this is shared static state, test
 * parallelization is turned off for the assembly.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Maui.Dispatching;
using Mundial2026.Models;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mundial2026.Tests;

/// <summary>
/// Plugs in what the platform gives the app (an in-memory Preferences, an inline dispatcher, a
/// Browser that records what it opens) and points the app's two address keys at the stand-ins,
/// started in-process on free loopback ports.
/// </summary>
public static class TestApp
{
    /// <summary>
    /// A single dictionary shared by every test; Reset clears it.
    /// </summary>
    private static readonly MemoryPreferences Store = new();
    /// <summary>
    /// The process id in the name keeps separate test processes from writing to the same file.
    /// </summary>
    private static readonly string ScoreboardFile = Path.Combine(Path.GetTempPath(), $"copa7-scoreboard-{Environment.ProcessId}.json");
    private static readonly Lazy<(string Scoreboard, string Checkout)> Servers = new(StartServers);

    public static List<Uri> OpenedPages { get; } = [];

    /// <summary>
    /// Runs before any TestApp member is first used, so app code reading Preferences.Default or
    /// Browser after that sees these versions.
    /// </summary>
    static TestApp()
    {
        DispatcherProvider.SetCurrent(new InlineDispatcherProvider());
        // The facades' SetDefault is static and non-public, so it is reached by reflection; the
        // null-forgiving operator means a missing method fails with an exception here.
        SetDefault(typeof(Preferences), Store);
        SetDefault(typeof(Browser), new RecordingBrowser());
    }

    /// <summary>
    /// A fresh phone: empty Preferences, the given scoreboard, both address keys set.
    /// </summary>
    public static void Reset(params object[] scoreboardEvents)
    {
        // Clearing Preferences also erases the two address keys, so they are set again after the
        // scoreboard is written.
        Store.Clear();
        OpenedPages.Clear();
        WriteScoreboard(scoreboardEvents);
        Preferences.Default.Set("copa7.espn.scoreboard_url", Servers.Value.Scoreboard + "/apis/site/v2/sports/soccer/fifa.world/scoreboard");
        Preferences.Default.Set("copa7.stripe.checkout_base_url", Servers.Value.Checkout);
    }

    public static void WriteScoreboard(params object[] events) =>
        File.WriteAllText(ScoreboardFile, JsonSerializer.Serialize(events));

    /// <summary>
    /// A scoreboard entry for a match of the app's calendar, its kickoff taken from the calendar.
    /// </summary>
    public static object Event(WorldCupMatch match, int homeScore, int awayScore, string state = "post", string? home = null, string? away = null, int? homeShootout = null, int? awayShootout = null, string id = "")
    {
        // Turns the calendar's label into a local time, for example "13 Jun 2026 9:00 PM" with the
        // format "d MMM yyyy h:mm tt".
        var kickoffEt = DateTime.ParseExact($"{match.DateLabel} {match.TimeEt}", "d MMM yyyy h:mm tt", CultureInfo.InvariantCulture);
        var eastern = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
        return new
        {
            id = string.IsNullOrEmpty(id) ? "9" + match.MatchNumber : id,
            kickoffUtc = TimeZoneInfo.ConvertTimeToUtc(kickoffEt, eastern),
            home = home ?? match.HomeTeam,
            homeAbbreviation = "HOM",
            away = away ?? match.AwayTeam,
            awayAbbreviation = "AWY",
            homeScore,
            awayScore,
            state,
            clock = state == "post" ? "90'" : "55'",
            detail = state == "post" ? "FT" : "Segundo tiempo",
            homeShootoutScore = homeShootout,
            awayShootoutScore = awayShootout,
            venue = "Estadio de prueba"
        };
    }

    /// <summary>
    /// The calendar as the app holds it (the scoreboard knows none of it yet).
    /// </summary>
    public static async Task<IReadOnlyList<WorldCupMatch>> CalendarAsync()
    {
        // Resets first, so a test that starts here has empty Preferences and an empty scoreboard.
        Reset();
        return await new Services.WorldCupDataService().GetTournamentMatchesAsync();
    }

    public static async Task UntilAsync(Func<bool> condition)
    {
        // Polls up to 200 times at 50 ms, about ten seconds in all.
        for (var i = 0; i < 200 && !condition(); i++)
        {
            await Task.Delay(50);
        }

        // Checking again after the loop makes a timeout fail the test.
        Assert.True(condition());
    }

    private static (string, string) StartServers()
    {
        // Creates the data file before the scoreboard server that is given its path starts.
        WriteScoreboard();
        // Port 0 lets the system pick a free port, which is why the addresses are read only after
        // the servers have started.
        var scoreboard = EspnScoreboard.ScoreboardServer.Create(["--urls", "http://127.0.0.1:0", "--data", ScoreboardFile]);
        var checkout = CheckoutServer.CheckoutStandIn.Create(["--urls", "http://127.0.0.1:0"]);
        // Blocks until both servers run, because the Lazy factory is synchronous.
        scoreboard.StartAsync().GetAwaiter().GetResult();
        checkout.StartAsync().GetAwaiter().GetResult();
        return (scoreboard.Urls.First(), checkout.Urls.First());
    }

    private static void SetDefault(Type facade, object implementation) =>
        facade.GetMethod("SetDefault", BindingFlags.Static | BindingFlags.NonPublic)!.Invoke(null, [implementation]);

    /// <summary>
    /// Ignores sharedName, so every shared name reads and writes the same dictionary.
    /// </summary>
    private sealed class MemoryPreferences : IPreferences
    {
        private readonly Dictionary<string, object?> values = [];

        public bool ContainsKey(string key, string? sharedName = null) => values.ContainsKey(key);

        public void Remove(string key, string? sharedName = null) => values.Remove(key);

        public void Clear(string? sharedName = null) => values.Clear();

        public void Set<T>(string key, T value, string? sharedName = null) => values[key] = value;

        /// <summary>
        /// Returns the stored object cast to T, and the default only for keys that are absent.
        /// </summary>
        public T Get<T>(string key, T defaultValue, string? sharedName = null) =>
            values.TryGetValue(key, out var value) ? (T)value! : defaultValue;
    }

    private sealed class RecordingBrowser : IBrowser
    {
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchOptions options)
        {
            // Records the address and reports success without opening anything.
            OpenedPages.Add(uri);
            return Task.FromResult(true);
        }
    }

    private sealed class InlineDispatcherProvider : IDispatcherProvider, IDispatcher
    {
        /// <summary>
        /// Reporting that no dispatch is needed lets callers run UI work on the current thread.
        /// </summary>
        public bool IsDispatchRequired => false;

        public IDispatcher? GetForCurrentThread() => this;

        public bool Dispatch(Action action)
        {
            // Runs the action synchronously on the caller's thread before returning.
            action();
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            // The delayed action runs in a continuation after the delay, not on the caller's
            // thread, and true is returned at once.
            Task.Delay(delay).ContinueWith(_ => action());
            return true;
        }

        /// <summary>
        /// Any code that creates a dispatcher timer throws here.
        /// </summary>
        public IDispatcherTimer CreateTimer() => throw new NotSupportedException();
    }
}
