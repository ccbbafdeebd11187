/// <summary>
/// Google Play Games Services achievement and leaderboard ids, kept as constants so every call uses
/// the same spelling.
/// </summary>
public static class GPGSIds
{
    public const string achievement_new_skin = "YOUR_ACHIEVEMENT_NEW_SKIN_ID";
    public const string achievement_cool_trail = "YOUR_ACHIEVEMENT_COOL_TRAIL_ID";
    public const string achievement_completed = "YOUR_ACHIEVEMENT_COMPLETED_ID";
    public const string achievement_looser = "YOUR_ACHIEVEMENT_LOOSER_ID";
    public const string achievement_winner = "YOUR_ACHIEVEMENT_WINNER_ID";
    /// <summary>
    /// The castle and forrest levels each have both a score table and a separate high-score board.
    /// </summary>
    public const string leaderboard_castle_score_table = "YOUR_LEADERBOARD_CASTLE_SCORE_TABLE_ID";
    public const string leaderboard_forrest_score_table = "YOUR_LEADERBOARD_FORREST_SCORE_TABLE_ID";
    public const string leaderboard_castle_high_scores = "YOUR_LEADERBOARD_CASTLE_HIGH_SCORES_ID";
    public const string leaderboard_forrest_high_scores = "YOUR_LEADERBOARD_FORREST_HIGH_SCORES_ID";
}
