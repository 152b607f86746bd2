/*
 * Shows the number of players online and how many of them are in rooms. It updates on enable and
 * whenever Refresh is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerCount : MonoBehaviour {

	[SerializeField]
	private Text text;

	void OnEnable() {
		Refresh();
	}

	public void Refresh() {
		text.text = PhotonNetwork.countOfPlayers + " Players Online (" + PhotonNetwork.countOfPlayersInRooms + " In Battle)";
	}
}
