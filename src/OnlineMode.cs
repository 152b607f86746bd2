/*
 * Enabling this object makes the network manager leave offline mode.
 */
using UnityEngine;

public class OnlineMode : MonoBehaviour {

	void OnEnable () {
        NetworkManagerTorrinex.Instance ().ExitOfflineMode ();
	}
}
