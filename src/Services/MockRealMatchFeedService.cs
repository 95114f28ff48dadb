/*
 * Produces simulated score snapshots for the same service contract without any network access.
 * Every match gets null before its kickoff, which is built from DateLabel and TimeEt in Eastern
 * time, and again once 115 minutes have passed. Inside that window, match 1 follows the real clock
 * with a fixed 1-0 score, while every other match advances one step of a four-stage script on each
 * call, tracked per match number in stagesByMatchNumber.
 */
using System.Globalization;
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class MockRealMatchFeedService : IRealMatchFeedService
{
    /// <summary>
    /// Length of the window after kickoff during which snapshots are returned: 45 minutes of play,
    /// a 15-minute break and a 45-minute second half, plus spare time.
    /// </summary>
    private static readonly TimeSpan MatchDuration = TimeSpan.FromMinutes(115);
    private static readonly TimeSpan HalfTimeStart = TimeSpan.FromMinutes(45);
    private static readonly TimeSpan SecondHalfStart = TimeSpan.FromMinutes(60);
    /// <summary>
    /// Last stage returned per match number; it lasts as long as the instance, so polling the same
    /// match repeatedly cycles 1, 2, 3, 4, 1.
    /// </summary>
    private readonly Dictionary<int, int> stagesByMatchNumber = [];

    public Task<RealMatchFeedSnapshot?> GetSnapshotAsync(WorldCupMatch match, CancellationToken cancellationToken = default)
    {
        var kickoffEt = GetKickoffEt(match);
        // Both values are offsets for the same instants, so the difference is the real time
        // elapsed since kickoff.
        var elapsed = TimeZoneInfo.ConvertTime(DateTimeOffset.Now, EasternTimeZone) - kickoffEt;
        if (elapsed < TimeSpan.Zero)
        {
            return Task.FromResult<RealMatchFeedSnapshot?>(null);
        }

        if (elapsed >= MatchDuration)
        {
            return Task.FromResult<RealMatchFeedSnapshot?>(null);
        }

        if (match.MatchNumber == 1)
        {
            // Match 1 tracks the wall clock: e.g. 30 minutes after kickoff shows "30'" and "Primer
            // tiempo", and 50 minutes shows "45'" and "Entretiempo".
            var minute = MatchMinute(elapsed);
            var isHalfTimePause = elapsed >= HalfTimeStart && elapsed < SecondHalfStart;
            return Task.FromResult<RealMatchFeedSnapshot?>(new RealMatchFeedSnapshot(
                match.MatchNumber,
                1,
                0,
                minute,
                LiveMatchStatus.Live,
                isHalfTimePause ? "Entretiempo" : elapsed < HalfTimeStart ? "Primer tiempo" : "Segundo tiempo"));
        }

        var next = stagesByMatchNumber.TryGetValue(match.MatchNumber, out var current) ? current + 1 : 1;
        // The counter wraps from 4 back to 1.
        stagesByMatchNumber[match.MatchNumber] = next > 4 ? 1 : next;
        return Task.FromResult<RealMatchFeedSnapshot?>(CreateSnapshot(match, stagesByMatchNumber[match.MatchNumber]));
    }

    /// <summary>
    /// Tries the Windows zone id first and falls back to the IANA id when the system does not know
    /// it.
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

    private static DateTimeOffset GetKickoffEt(WorldCupMatch match)
    {
        // TimeEt must be a 12-hour time with AM or PM, appended to the date label; any other shape
        // makes ParseExact throw.
        var localKickoff = DateTime.ParseExact(match.DateLabel + " " + match.TimeEt, "d MMM yyyy h:mm tt", CultureInfo.InvariantCulture, DateTimeStyles.None);
        // The offset is the Eastern offset in effect at that local time, so daylight saving is
        // applied.
        return new DateTimeOffset(localKickoff, EasternTimeZone.GetUtcOffset(localKickoff));
    }

    /// <summary>
    /// E.g. 70 minutes after kickoff gives 45 + 10 = "55'", 20 seconds gives "1'", and 110 minutes
    /// would give 95, which is capped at "90'".
    /// </summary>
    private static string MatchMinute(TimeSpan elapsed)
    {
        if (elapsed >= HalfTimeStart && elapsed < SecondHalfStart)
        {
            return "45'";
        }

        var matchMinute = elapsed < SecondHalfStart
            ? Math.Max(1, (int)Math.Floor(elapsed.TotalMinutes))
            : Math.Min(90, 45 + (int)Math.Floor((elapsed - SecondHalfStart).TotalMinutes));
        return $"{matchMinute}'";
    }

    private static RealMatchFeedSnapshot CreateSnapshot(WorldCupMatch match, int stage)
    {
        // The team code from WearMatchPayloadMapper is used only in the goal label.
        var home = WearMatchPayloadMapper.TeamCode(match.HomeTeam);
        return stage switch
        {
            1 => new RealMatchFeedSnapshot(match.MatchNumber, 0, 0, "00'", LiveMatchStatus.Live, "Inicio"),
            2 => new RealMatchFeedSnapshot(match.MatchNumber, 1, 0, "22'", LiveMatchStatus.Goal, "Gol " + home),
            3 => new RealMatchFeedSnapshot(match.MatchNumber, 1, 0, "44'", LiveMatchStatus.Var, "Revision VAR"),
            _ => new RealMatchFeedSnapshot(match.MatchNumber, 1, 0, "90'", LiveMatchStatus.Finished, "Final")
        };
    }
}
