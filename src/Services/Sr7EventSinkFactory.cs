/*
 * Create returns a new no-op event sink each call.
 */
namespace Mundial2026.Services;

public static class Sr7EventSinkFactory
{
    public static ISr7EventSink Create()
    {
        return new NoopSr7EventSink();
    }
}
