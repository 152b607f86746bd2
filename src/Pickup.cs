/*
 * Handles a spinning pickup that the master client hands out. The local player touching it asks
 * the master client to use it. The master client applies its type to that player on all clients,
 * destroys the pickup for current and later clients, and asks the arena to spawn a new one.
 */
using UnityEngine;

public class Pickup : Photon.MonoBehaviour {

	public string prefabPath;
    [SerializeField]
    private PickupType pickupType;
    [SerializeField]
    private GameObject spawnEffect;
    private bool used = false;

    void OnTriggerEnter(Collider c){
		NetworkedPlayer networkedPlayer = c.gameObject.GetComponent<NetworkedPlayer> ();
		// Only the client that owns the touching player sends a request, so each touch is reported
		// once.
		if(networkedPlayer != null && networkedPlayer.photonView.isMine){
			photonView.RPC("RequestUse", PhotonTargets.MasterClient, networkedPlayer.photonView.viewID);
			PhotonNetwork.SendOutgoingCommands ();
        }
    } 


    // Use this for initialization
    void Start () {
        SoundManager.PlaySoundAt (GameSound.Gameplay_Pickup_Spawn, transform.position, 1f);
        if (spawnEffect != null) {
            Instantiate (spawnEffect, transform.position, transform.rotation);
        }
	}
	
	// Update is called once per frame
	void Update () {
        transform.Rotate (Vector3.up, 90f * Time.deltaTime);
	}

	[PunRPC]
	private void Destroy(){
        if (photonView.isMine) {
            // The owner removes the pickup across the network, and other clients destroy only
            // their local copy.
            PhotonNetwork.Destroy (gameObject);
        } else {
            Destroy (gameObject);//it doesnt belong to you
        }
    }

	[PunRPC]
	void RequestUse(int playerId){
		// The used flag makes a second request that arrives after the first one return early, so
		// only one player gets the pickup.
		if (used || !PhotonNetwork.isMasterClient) {
			return;
		}
		PhotonView pv = PhotonView.Find (playerId);
		if (pv != null) {
			pv.RPC ("ApplyPickup", PhotonTargets.All, (int)pickupType);
			// The destroy RPC is buffered, so clients that join later also remove the pickup.
			photonView.RPC ("Destroy", PhotonTargets.AllBuffered);
			used = true;
			Arena.Current().photonView.RPC ("SpawnNewPickup", PhotonTargets.All);
			PhotonNetwork.SendOutgoingCommands ();
		}
    }

    /// <summary>
    /// Each client sends destroy only for the pickups it owns.
    /// </summary>
    public static void KillAllPickups(){
        foreach (Pickup p in FindObjectsOfType<Pickup>()) {
            if(p.photonView.isMine){
                p.photonView.RPC ("Destroy", PhotonTargets.All);
            }
        }
    }
}
