/// <summary>
/// Grass is first, zero, so an unset surface reads as Grass.
/// </summary>
public enum SurfaceType
{
    Grass,
    Snow,
    Sand,
    Tile,
    Wood
}
