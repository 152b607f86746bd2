/// <summary>
/// UpdateScores is zero and Remove, numbered after it, is one.
/// </summary>
public enum ScoreboardOp
{
    UpdateScores = 0,
    Remove
}
