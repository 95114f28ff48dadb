/*
 * Gives the pipeline its simulated snapshots: favorite selection is treated as the Upcoming
 * simulation state, and other event types pass straight to MatchEventSimulationService.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class LiveMatchStateService : ILiveMatchStateService
{
    private readonly MatchEventSimulationService simulationService = new();

    public LiveMatchSnapshot CreateFavoriteSnapshot(WorldCupMatch match)
    {
        return simulationService.CreateSnapshot(match, SimulatedMatchEventType.Upcoming);
    }

    public LiveMatchSnapshot CreateSimulatedSnapshot(WorldCupMatch match, SimulatedMatchEventType eventType)
    {
        return simulationService.CreateSnapshot(match, eventType);
    }
}
