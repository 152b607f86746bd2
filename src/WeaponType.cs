// 0 is the standard weapon (NetworkedPlayer resets to it); the enum names no values.
public enum WeaponType
{
}
