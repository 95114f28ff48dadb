/*
 * Declares how a match is turned into a snapshot, either for a favorite or for a simulated event.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public interface ILiveMatchStateService
{
    LiveMatchSnapshot CreateFavoriteSnapshot(WorldCupMatch match);

    LiveMatchSnapshot CreateSimulatedSnapshot(WorldCupMatch match, SimulatedMatchEventType eventType);
}
