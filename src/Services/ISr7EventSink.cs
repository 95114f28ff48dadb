using Mundial2026.Models;

namespace Mundial2026.Services;

public interface ISr7EventSink
{
    /// <summary>
    /// Each call receives both the pipeline event and the snapshot it refers to.
    /// </summary>
    Task<bool> HandleAsync(
        LiveMatchPipelineEvent pipelineEvent,
        LiveMatchSnapshot snapshot,
        CancellationToken cancellationToken = default);
}

public enum LiveMatchPipelineEventType
{
    FavoriteSelected,
    Kickoff,
    Goal,
    Var,
    Final,
    Penalty,
    /// <summary>
    /// Penalty, Qualification and RedCard have no matching member in the status enums.
    /// </summary>
    Qualification,
    RedCard
}
