// Stand-in for ESPN's public soccer scoreboard (site.api.espn.com), which cannot be reached from
// these machines. It answers the one call the app makes,
//   GET /apis/site/v2/sports/soccer/fifa.world/scoreboard?dates=YYYYMMDD
// with the events of that date in US Eastern time, built from a data file that it reads again on
// every request, so that editing the file while the app runs changes what the app sees.
using System.Globalization;
using System.Text.Json;

namespace EspnScoreboard;

public static class ScoreboardServer
{
    private static readonly JsonSerializerOptions FileOptions = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Takes --urls (default http://127.0.0.1:5080) and --data FILE (default scoreboard.json).
    /// </summary>
    public static WebApplication Create(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls(builder.Configuration["urls"] ?? "http://127.0.0.1:5080");
        var dataFile = Path.GetFullPath(builder.Configuration["data"] ?? "scoreboard.json");
        var app = builder.Build();

        app.MapGet("/apis/site/v2/sports/soccer/fifa.world/scoreboard", (string? dates) =>
        {
            var entries = JsonSerializer.Deserialize<ScoreboardEntry[]>(File.ReadAllText(dataFile), FileOptions) ?? [];
            var events = entries
                .Where(entry => dates is null || EasternDate(entry.KickoffUtc) == dates)
                .Select(ToEspnEvent);
            return Results.Json(new { events });
        });

        return app;
    }

    private static string EasternDate(DateTimeOffset kickoffUtc)
    {
        var eastern = TimeZoneInfo.FindSystemTimeZoneById("America/New_York");
        return TimeZoneInfo.ConvertTime(kickoffUtc, eastern).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
    }

    private static object ToEspnEvent(ScoreboardEntry entry) => new
    {
        id = entry.Id,
        date = entry.KickoffUtc.UtcDateTime.ToString("yyyy-MM-dd'T'HH:mm'Z'", CultureInfo.InvariantCulture),
        competitions = new[]
        {
            new
            {
                competitors = new[]
                {
                    Competitor("home", entry.Home, entry.HomeAbbreviation, entry.HomeScore, entry.HomeShootoutScore),
                    Competitor("away", entry.Away, entry.AwayAbbreviation, entry.AwayScore, entry.AwayShootoutScore)
                },
                status = new
                {
                    displayClock = entry.Clock,
                    type = new
                    {
                        state = entry.State,
                        completed = entry.State == "post",
                        detail = entry.Detail,
                        shortDetail = entry.Detail
                    }
                },
                venue = new { fullName = entry.Venue }
            }
        }
    };

    private static object Competitor(string homeAway, string team, string abbreviation, int score, int? shootoutScore) => new
    {
        homeAway,
        score = score.ToString(CultureInfo.InvariantCulture),
        shootoutScore,
        team = new
        {
            displayName = team,
            name = team,
            shortDisplayName = team,
            abbreviation,
            location = team
        }
    };

    /// <summary>
    /// One match of the data file: teams as the provider spells them, state "pre", "in" or "post".
    /// </summary>
    private sealed record ScoreboardEntry(
        string Id,
        DateTimeOffset KickoffUtc,
        string Home,
        string HomeAbbreviation,
        string Away,
        string AwayAbbreviation,
        int HomeScore,
        int AwayScore,
        string State,
        string Clock,
        string Detail,
        int? HomeShootoutScore,
        int? AwayShootoutScore,
        string Venue);
}
