/*
 * Base for menus: keeps its object across scene loads and shows or hides a separate menuObj, so
 * the host object stays active.
 */
using UnityEngine;

public abstract class Menu : MonoBehaviour
{
    public MenuType menuType;
    public GameObject menuObj;

    protected virtual void Awake()
    {
        DontDestroyOnLoad(gameObject);
    }

    public virtual void OpenMenu()
    {
        menuObj.SetActive(true);
    }

    public virtual void CloseMenu()
    {
        menuObj.SetActive(false);
    }
}
