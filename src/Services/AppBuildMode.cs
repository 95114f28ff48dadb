/*
 * Exposes a fixed build flag that always reports internal testing as disabled.
 */
namespace Mundial2026.Services;

public static class AppBuildMode
{
    public static bool InternalTestingEnabled => false;
}
