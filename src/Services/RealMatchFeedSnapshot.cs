/*
 * Records for a live match feed: one match's score and status, a detected change with its pipeline
 * event type, and a match's kickoff time.
 */
using System.Collections.Concurrent;
using System.Net.Http;
using System.Text.Json;
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed record RealMatchFeedSnapshot(
    int MatchNumber,
    int HomeScore,
    int AwayScore,
    string Minute,
    LiveMatchStatus Status,
    string LatestEvent,
    int? HomeShootoutScore = null,
    int? AwayShootoutScore = null);

public sealed record RealMatchFeedChange(
    RealMatchFeedSnapshot Snapshot,
    LiveMatchPipelineEventType EventType,
    string EventName,
    bool? GoalByHomeTeam = null);

public sealed record RealMatchScheduleSnapshot(int MatchNumber, DateTimeOffset KickoffUtc);
