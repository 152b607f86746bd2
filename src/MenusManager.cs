/*
 * Keeps one manager alive across scene loads that shows one menu at a time. OpenMenu opens the
 * entries in menus whose type matches and closes the rest, recording the previous type in the
 * static lastMenu.
 */
using UnityEngine;

public class MenusManager : MonoBehaviour {
	
	private static MenusManager instance;

	public Menu[] menus = new Menu[5];
	public static MenuType lastMenu = MenuType.COUNT;

	public GameObject menuLight;

	/// <summary>
	/// COUNT means no menu is open, so the first OpenMenu(START) always goes ahead.
	/// </summary>
	private MenuType curMenu = MenuType.COUNT;

	void Awake()
	{
		DontDestroyOnLoad(gameObject);

		instance = this;
	}

	void Start () 
	{
		OpenMenu(MenuType.START);
	}

	public static MenusManager Instance()
	{
		return instance;
	}

	public void OpenMenu(MenuType menuType)
	{
		// Reopening the current menu is ignored, which leaves lastMenu unchanged.
		if(menuType == curMenu)
		{
			return;
		}
		lastMenu = curMenu;
		curMenu = menuType;
		foreach(Menu m in menus)
		{
			if(m.menuType == menuType)
			{
				m.OpenMenu();
			}else
			{
				m.CloseMenu();
			}
		}
		menuLight.SetActive(true);
	}

	public void CloseAllMenus()
	{
		foreach(Menu m in menus)
		{
			m.CloseMenu();
		}
		SoundManager.StopMenuMusic();
		// Resetting to COUNT lets the next OpenMenu of any type proceed.
		curMenu = MenuType.COUNT;
		menuLight.SetActive(false);
		MenuArena.Instance().Hide();
	}

	public MenuType GetCurMenuType()
	{
		return curMenu;
	}
}
