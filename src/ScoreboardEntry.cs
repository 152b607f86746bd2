// One row of the match scoreboard; a value type, so MatchManager copies a row, changes it and writes it back.
public struct ScoreboardEntry
{
    public PhotonPlayer player;
    public int aiPhotonViewId;
    public int xp;
    public int kills;
    public int deaths;
    public int ping;
    public int performanceRating;
    public string name;
}
