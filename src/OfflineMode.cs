/*
 * Enabling this object switches the network manager into offline mode, passing false.
 */
using UnityEngine;

public class OfflineMode : MonoBehaviour {

    void OnEnable(){
        NetworkManagerTorrinex.Instance ().EnterOfflineMode (false);
    }
}
