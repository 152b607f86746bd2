/*
 * Sets the game-name label each time it is enabled. Offline it shows "Offline Mode"; in a Photon
 * room it shows "Game: " plus the room name. Online with no room, the object deactivates itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameNameScript : MonoBehaviour
{

    [SerializeField]
    private Text text;

    void OnEnable()
    {
        if (NetworkManagerTorrinex.IsInOfflineMode())
        {
            text.text = "Offline Mode";
        }
        else
        {
            Room room = PhotonNetwork.room;
            if (room == null)
            {
                gameObject.SetActive(false);
            }
            else
            {
                text.text = "Game: " + room.name;
            }
        }
    }
}
