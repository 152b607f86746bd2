/// <summary>
/// COUNT is last and equals the number of menus, four.
/// </summary>
public enum MenuType
{
	START,
	CHARACTER,
	MP_JOIN,
	MP_MATCH_OVER,
	COUNT
}
