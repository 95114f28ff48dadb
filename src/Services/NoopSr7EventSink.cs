/*
 * Implements ISr7EventSink by ignoring every event and always reporting it as not handled.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class NoopSr7EventSink : ISr7EventSink
{
    public Task<bool> HandleAsync(
        LiveMatchPipelineEvent pipelineEvent,
        LiveMatchSnapshot snapshot,
        CancellationToken cancellationToken = default)
    {
        return Task.FromResult(false);
    }
}
