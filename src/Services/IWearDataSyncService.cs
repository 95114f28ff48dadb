/*
 * Declares the watch sync calls: listing connected watch names, sending a favorite match that
 * returns a result, and sending premium settings with no result.
 */
namespace Mundial2026.Services;

public interface IWearDataSyncService
{
    Task<IReadOnlyList<string>> GetConnectedWatchNamesAsync(CancellationToken cancellationToken = default);

    Task<WearFavoriteMatchSendResult> SendFavoriteMatchAsync(
        WearFavoriteMatchPayload payload,
        CancellationToken cancellationToken = default);

    Task SendPremiumSettingsAsync(
        WearPremiumSettingsPayload payload,
        CancellationToken cancellationToken = default);
}
