/*
 * Turns successive live-feed snapshots of a match into one pipeline event type plus a message. It
 * remembers the last snapshot seen for each match number, and only within this instance. Checks
 * run in a fixed order: first sighting, then a score rise, then a shootout rise, then the match
 * status.
 */
using Mundial2026.Models;

namespace Mundial2026.Services;

public sealed class RealMatchFeedChangeDetector
{
    private readonly Dictionary<int, RealMatchFeedSnapshot> lastSnapshots = new();

    public RealMatchFeedChange Detect(WorldCupMatch match, RealMatchFeedSnapshot snapshot)
    {
        // The previous snapshot is read before being overwritten, so the stored entry always
        // advances, even when this is the first call for the match.
        lastSnapshots.TryGetValue(match.MatchNumber, out var previous);
        lastSnapshots[match.MatchNumber] = snapshot;

        if (previous is null)
        {
            // A first snapshot always counts as kickoff; a snapshot already at 2-1 yields the
            // message "Marcador sincronizado 2-1" instead of LatestEvent.
            return new RealMatchFeedChange(
                snapshot,
                LiveMatchPipelineEventType.Kickoff,
                snapshot.HomeScore > 0 || snapshot.AwayScore > 0
                    ? $"Marcador sincronizado {snapshot.HomeScore}-{snapshot.AwayScore}"
                    : snapshot.LatestEvent);
        }

        // Any rise on either side is one Goal, with the flag true when home scored. If both rose
        // at once, the flag is still true. Score drops fall through to the later checks.
        if (snapshot.HomeScore > previous.HomeScore || snapshot.AwayScore > previous.AwayScore)
        {
            return new RealMatchFeedChange(
                snapshot,
                LiveMatchPipelineEventType.Goal,
                snapshot.LatestEvent,
                snapshot.HomeScore > previous.HomeScore);
        }

        // A missing shootout score counts as zero, so a first shootout value of 1 counts as an
        // increase.
        var homeShootoutAdded = (snapshot.HomeShootoutScore ?? 0) > (previous.HomeShootoutScore ?? 0);
        var awayShootoutAdded = (snapshot.AwayShootoutScore ?? 0) > (previous.AwayShootoutScore ?? 0);
        if (homeShootoutAdded || awayShootoutAdded)
        {
            return new RealMatchFeedChange(
                snapshot,
                LiveMatchPipelineEventType.Penalty,
                snapshot.LatestEvent,
                homeShootoutAdded);
        }

        // With no goal or shootout change, Live maps to Kickoff again, and any unlisted status
        // maps to FavoriteSelected.
        return snapshot.Status switch
        {
            LiveMatchStatus.Var => new RealMatchFeedChange(snapshot, LiveMatchPipelineEventType.Var, snapshot.LatestEvent),
            LiveMatchStatus.Finished => new RealMatchFeedChange(snapshot, LiveMatchPipelineEventType.Final, snapshot.LatestEvent),
            LiveMatchStatus.Live => new RealMatchFeedChange(snapshot, LiveMatchPipelineEventType.Kickoff, snapshot.LatestEvent),
            _ => new RealMatchFeedChange(snapshot, LiveMatchPipelineEventType.FavoriteSelected, snapshot.LatestEvent)
        };
    }
}
