/*
 * Declares a cancellable fetch of a match's feed snapshot, which may return null.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public interface IRealMatchFeedService
{
    Task<RealMatchFeedSnapshot?> GetSnapshotAsync(WorldCupMatch match, CancellationToken cancellationToken = default);
}
