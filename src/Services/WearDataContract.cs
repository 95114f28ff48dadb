/*
 * Names the data paths and field keys for watch messages. The favorite-match and premium-settings
 * paths each carry their body under "payload". The other keys name the fields of a match update:
 * teams, team codes, scores, minute, status, latest event, update time and goal alert id.
 */
namespace Mundial2026.Services;

public static class WearDataContract
{
    public const string FavoriteMatchPath = "/copa7/favorite_match";
    public const string GoalAlertPath = "/copa7/goal_alert";
    public const string FavoriteMatchPayloadKey = "payload";
    public const string PremiumSettingsPath = "/copa7/premium_settings";
    public const string PremiumSettingsPayloadKey = "payload";
    public const string UpdatedAtKey = "updatedAt";
    public const string HomeTeamKey = "homeTeam";
    public const string AwayTeamKey = "awayTeam";
    public const string HomeCodeKey = "homeCode";
    public const string AwayCodeKey = "awayCode";
    public const string HomeScoreKey = "homeScore";
    public const string AwayScoreKey = "awayScore";
    public const string MinuteKey = "minute";
    public const string StatusKey = "status";
    public const string LatestEventKey = "latestEvent";
    public const string GoalAlertIdKey = "goalAlertId";
}

public enum WearMatchStatus
{
    Upcoming,
    Live,
    Goal,
    Var,
    Finished
}
