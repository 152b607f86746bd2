/*
 * Deactivates this object when any collider belonging to a NetworkedPlayer enters its trigger.
 */
using UnityEngine;

public class Waypoint : MonoBehaviour {

    void OnTriggerEnter(Collider c)
    {
        if(c.gameObject.GetComponentInParent<NetworkedPlayer>() != null)
        {
            gameObject.SetActive(false);
        }
    }
}
