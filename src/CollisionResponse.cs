/// <summary>
/// Its only value is None, zero, so an unset field reads as None.
/// </summary>
public enum CollisionResponse
{
    None = 0
}
