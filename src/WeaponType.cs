// 0 is the standard weapon (NetworkedPlayer resets to it); src/ names no value.
public enum WeaponType
{
}
