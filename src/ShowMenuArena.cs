/*
 * Shows the menu arena whenever this object is enabled, if one exists.
 */
using UnityEngine;

public class ShowMenuArena : MonoBehaviour {
    void OnEnable()
    {
        if(MenuArena.Instance() != null)
        {
            MenuArena.Instance().Show();
        }
    }
}
