/// <summary>
/// Single value INSTANT_HEALTH is zero, the default of any field.
/// </summary>
public enum PickupType
{
    INSTANT_HEALTH
}
