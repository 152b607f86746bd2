/// <summary>
/// The levels LevelManager loads. The arenas come first: NetworkManagerTorrinex draws 0 to 2 for a
/// new room's "map" property.
/// </summary>
public enum Level
{
    AIRPORT,
    DESERT,
    JUNGLE,
    TUTORIAL
}
