/*
 * Produces scripted snapshots for one match so live flows can be exercised without a feed. Each
 * event type gives a fixed score, minute, status and event list, and later stages repeat the
 * earlier events so the timeline grows from kickoff to final.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class MatchEventSimulationService
{
    public LiveMatchSnapshot CreateSnapshot(WorldCupMatch match, SimulatedMatchEventType eventType)
    {
        // The home team's code labels the scripted goal, so the simulation always credits it to
        // the home side.
        var teamCode = WearMatchPayloadMapper.TeamCode(match.HomeTeam);

        // Fixed script: Kickoff 0-0 at 00', Goal 1-0 at 22', Var still 1-0 at 44', Final 1-0 at
        // 90'; only the goal's label depends on the match.
        return eventType switch
        {
            SimulatedMatchEventType.Kickoff => new LiveMatchSnapshot(
                match,
                0,
                0,
                "00'",
                LiveMatchStatus.Live,
                "Inicio",
                new[] { new LiveMatchEvent("00'", "Inicio") }),
            SimulatedMatchEventType.Goal => new LiveMatchSnapshot(
                match,
                1,
                0,
                "22'",
                LiveMatchStatus.Goal,
                $"Gol {teamCode}",
                new[] { new LiveMatchEvent("00'", "Inicio"), new LiveMatchEvent("22'", $"Gol {teamCode}") }),
            SimulatedMatchEventType.Var => new LiveMatchSnapshot(
                match,
                1,
                0,
                "44'",
                LiveMatchStatus.Var,
                "Revision VAR",
                new[] { new LiveMatchEvent("00'", "Inicio"), new LiveMatchEvent("22'", $"Gol {teamCode}"), new LiveMatchEvent("44'", "VAR") }),
            SimulatedMatchEventType.Final => new LiveMatchSnapshot(
                match,
                1,
                0,
                "90'",
                LiveMatchStatus.Finished,
                "Final",
                new[] { new LiveMatchEvent("00'", "Inicio"), new LiveMatchEvent("22'", $"Gol {teamCode}"), new LiveMatchEvent("44'", "VAR"), new LiveMatchEvent("90'", "Final") }),
            _ => new LiveMatchSnapshot(
                match,
                0,
                0,
                match.TimeEt,
                LiveMatchStatus.Upcoming,
                "Partido favorito",
                Array.Empty<LiveMatchEvent>())
        };
    }
}
