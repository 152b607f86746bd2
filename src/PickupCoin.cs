using UnityEngine;
using System.Collections;

public class PickupCoin : Photon.MonoBehaviour {

	[SerializeField]
	public Transform rotateContainer;
	
	private bool pickedUp;
	private Arena parentArena;
	private bool initialized = false;
	
	private Vector3 syncedPosition;
	protected Quaternion syncedRotation;

	void Start () {
		parentArena = Arena.Current();
		
		if(photonView.isMine) { 
			// I own this object and I can destroy it if necessary to avoid cluttering up everybody's devices
			GetComponent<Rigidbody>().isKinematic = false;
		} else { 
			// I do not own this object and don't want it to fall because no one else is simming it
			GetComponent<Rigidbody>().isKinematic = true;
		}
		
		// die off after no one collected it
		StartCoroutine(WaitThenDestroy(10f));
	}
	
	private IEnumerator WaitThenDestroy(float waitTime) {
		yield return new WaitForSeconds(waitTime);
		
		if (this != null && photonView != null && photonView.isMine) {
			PhotonNetwork.Destroy(photonView);
		}
	}

	void Update () {	
		rotateContainer.rotation = parentArena.pickupRotation;

		// remote pickups get synced
		if (!photonView.isMine) {
			if (Vector3.Distance(transform.position, syncedPosition) > 10.0f) {
				transform.position = syncedPosition;
			} else {
				transform.position = Vector3.Lerp(transform.position, syncedPosition, 10f * Time.deltaTime);
			}
			transform.rotation = Quaternion.Slerp(transform.rotation, syncedRotation, 10f * Time.deltaTime);
		}
	}
	
	// A player touching the coin, or its magnet reaching it, asks the coin's owner for it.
	void OnTriggerEnter(Collider c) {
		NetworkedPlayer networkedPlayer = c.gameObject.GetComponentInParent<NetworkedPlayer>();
		if(!pickedUp && networkedPlayer != null && networkedPlayer.photonView.isMine && networkedPlayer.IsAlive()) {
			photonView.RPC("PickUp", PhotonTargets.MasterClient, networkedPlayer.photonView.viewID, string.Equals(c.tag, "Magnet"));
		}
	}

	[PunRPC]
	private void PickUp(int playerPhotonViewId, bool magnet) {
		if(pickedUp || !photonView.isMine)
			return;
		
		PhotonView pView = PhotonView.Find(playerPhotonViewId);
		if(pView != null) {
			NetworkedPlayer networkedPlayer = pView.GetComponent<NetworkedPlayer>();
			
			if(networkedPlayer != null) {
				networkedPlayer.photonView.RPC("GiveCoins", PhotonTargets.All, 1);

				if(magnet) {	
					// I am destroyed and no longer here to start the magnet effect, so I need you,
					//	Arena, to do it for me, all players and times.
					// Everything could be simpler if AI were simulated and did not get ignored all the time.
					foreach(PhotonPlayer eachToldPlayer in PhotonNetwork.playerList) { 
						if (networkedPlayer.photonView.owner != eachToldPlayer || networkedPlayer.AiPhotonViewId() >= 0) { 
							Arena.Current().photonView.RPC("ShowMagnetCoin", eachToldPlayer, rotateContainer.position, rotateContainer.rotation, playerPhotonViewId);
						}
					}
				} else {
					networkedPlayer.photonView.RPC("ShowVisualEffect", PhotonTargets.All, (int)NetworkedPlayer.VisualEffectType.COIN_PICKUP);
				}
			}

			// destroy after all that DONE
			pickedUp = true;
			PhotonNetwork.Destroy(gameObject);
		}
	}
	
	protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
		if (stream.isWriting) {
			// syncPosition is the position to send to AI players AND remote players
			syncedPosition = transform.position;
			syncedRotation = transform.rotation;
			stream.SendNext(syncedPosition);
			stream.SendNext(syncedRotation);
		} else {
			syncedPosition = (Vector3)stream.ReceiveNext();
			syncedRotation = (Quaternion)stream.ReceiveNext();

			if (!initialized) {
				transform.position = syncedPosition;
				transform.rotation = syncedRotation;

				initialized = true;
			}
		}
	}
}
