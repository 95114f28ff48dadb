/*
 * Returns a new NoopWearDataSyncService on every call.
 */
namespace Mundial2026.Services;

public static class WearDataSyncServiceFactory
{
    public static IWearDataSyncService Create()
    {
        return new NoopWearDataSyncService();
    }
}
