namespace Mundial2026.Models;

/// <summary>
/// The first five members and their order mirror WearMatchStatus and SimulatedMatchEventType.
/// </summary>
public enum LiveMatchStatus
{
    Upcoming,
    Live,
    Goal,
    Var,
    Finished,
    Halftime,
    ExtraTime
}
