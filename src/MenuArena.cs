/*
 * Scene-persistent singleton that shows or hides its own object; Instance() returns the copy
 * registered last in Awake.
 */
using UnityEngine;

public class MenuArena : MonoBehaviour
{
	private static MenuArena _instance;

	public static MenuArena Instance()
	{
		return _instance;
	}

	void Awake()
	{
		DontDestroyOnLoad(gameObject);
		_instance = this;
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
