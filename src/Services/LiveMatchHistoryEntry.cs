/*
 * Declares immutable records for the live match pipeline: a history entry with minute and score,
 * an incoming event, and a result that combines the snapshot, an optional wear result and the
 * Sr7Handled flag.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed record LiveMatchHistoryEntry(
    int MatchNumber,
    string MatchTitle,
    string EventName,
    LiveMatchPipelineEventType EventType,
    string Minute,
    int HomeScore,
    int AwayScore,
    DateTimeOffset OccurredAt);

public sealed record LiveMatchPipelineEvent(
    WorldCupMatch Match,
    LiveMatchPipelineEventType Type,
    string EventName,
    DateTimeOffset OccurredAt,
    bool? GoalByHomeTeam = null);

public sealed record LiveMatchPipelineResult(
    LiveMatchSnapshot Snapshot,
    LiveMatchSyncResult? WearResult,
    bool Sr7Handled,
    string Message);
