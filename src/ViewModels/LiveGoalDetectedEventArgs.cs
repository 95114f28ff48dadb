namespace Mundial2026.ViewModels;

/// <summary>
/// HomeTeamScored is null when the feed change does not say which side scored.
/// </summary>
public sealed class LiveGoalDetectedEventArgs(bool? homeTeamScored) : EventArgs
{
    public bool? HomeTeamScored { get; } = homeTeamScored;
}
