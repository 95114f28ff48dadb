/*
 * Immutable records for a live match moment: one timeline event, and a snapshot holding the score,
 * minute, status, latest event text and the full event list.
 */
namespace Mundial2026.Models;

public sealed record LiveMatchEvent(string Minute, string Label);

public sealed record LiveMatchSnapshot(
    WorldCupMatch Match,
    int HomeScore,
    int AwayScore,
    string Minute,
    LiveMatchStatus Status,
    string LatestEvent,
    IReadOnlyList<LiveMatchEvent> Events);
