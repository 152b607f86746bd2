using UnityEngine;

/// <summary>
/// LevelManager does level switching.
/// </summary>
public class LevelManager
{
    /// <summary>
    /// Load a specific level.  This function should be the only way anyone loads a level or returns to the main menu.
    /// </summary>
    /// <param name="level">The level to load</param>
    public static void LoadLevel(Level level)
    {
        switch (level)
        {
            case Level.AIRPORT:
                Application.LoadLevel("level_AirportA");
                break;
            case Level.DESERT:
                Application.LoadLevel("level_DesertB");
                break;
            case Level.JUNGLE:
                Application.LoadLevel("level_JungleC");
                break;
            case Level.TUTORIAL:
                Application.LoadLevel("Tutorial");
                break;
            default:
                ConnectionOverlay.Instance().HideAll();
                PhotonNetwork.LeaveRoom();
                MenusManager.Instance().OpenMenu(MenuType.START);
                break;

        }
    }
}
