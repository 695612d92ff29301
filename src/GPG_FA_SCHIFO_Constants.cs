/// <summary>
/// String constants for achievement and leaderboard IDs, the kind of value that SocialManager's
/// ReportProgress and ReportScore take. The running-distance achievements from 1000 to 5000 meters
/// are declared out of numeric order.
/// </summary>
public static class GPG_FA_SCHIFO_Constants
{
    public const string achievement_become_king_of_hell = "YOUR_ACHIEVEMENT_ID_BECOME_KING_OF_HELL";
    public const string leaderboard_kings_of_hell = "YOUR_LEADERBOARD_ID_KINGS_OF_HELL";
    public const string achievement_run_for_2000_meters = "YOUR_ACHIEVEMENT_ID_RUN_2000";
    public const string achievement_run_for_5000_meters = "YOUR_ACHIEVEMENT_ID_RUN_5000";
    public const string achievement_run_for_4000_meters = "YOUR_ACHIEVEMENT_ID_RUN_4000";
    public const string achievement_run_for_1000_meters = "YOUR_ACHIEVEMENT_ID_RUN_1000";
    public const string leaderboard_best_score = "YOUR_LEADERBOARD_ID_BEST_SCORE";
    public const string achievement_run_for_3000_meters = "YOUR_ACHIEVEMENT_ID_RUN_3000";
}
