/// <summary>
/// Plain data row for one leaderboard entry (position, username, rating); the parameterless
/// constructor lets packets start with an empty placeholder entry.
/// </summary>
public class LeaderboardPlayer
{
    public LeaderboardPlayer() { }
    public LeaderboardPlayer(int position, string username, int rating)
    {
        Position = position;
        Username = username;
        Rating = rating;
    }
    
    public int Position { get; set; }
    
    public string Username { get; set; }
    
    public int Rating { get; set; }
}
