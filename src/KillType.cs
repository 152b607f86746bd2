/// <summary>
/// STANDARD is first, zero, so an unset kill type reads STANDARD.
/// </summary>
public enum KillType
{
    STANDARD,
    ANGRY_DUDE,
    CRIT,
    CRIT_AOE,
    CRIT_SLIDING,
    BULLET,
    CRASH,
    BLOWUP
}
