/*
 * Stands in for the watch sync service when no watch link is present: it reports no connected
 * watches, a failed send with no node results, and ignores premium settings. Given an empty watch
 * list, the pipeline's DispatchAsync never calls the send method.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class NoopWearDataSyncService : IWearDataSyncService
{
    public Task<IReadOnlyList<string>> GetConnectedWatchNamesAsync(CancellationToken cancellationToken = default)
    {
        return Task.FromResult<IReadOnlyList<string>>(Array.Empty<string>());
    }

    public Task<WearFavoriteMatchSendResult> SendFavoriteMatchAsync(
        WearFavoriteMatchPayload payload,
        CancellationToken cancellationToken = default)
    {
        return Task.FromResult(new WearFavoriteMatchSendResult(
            false,
            string.Empty,
            Array.Empty<WearFavoriteMatchNodeResult>()));
    }

    public Task SendPremiumSettingsAsync(
        WearPremiumSettingsPayload payload,
        CancellationToken cancellationToken = default)
    {
        return Task.CompletedTask;
    }
}
