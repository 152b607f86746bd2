/*
 * Creates a projectile as a networked object and launches it in step on every client. Fire sends
 * one RPC that carries the shot's position, rotation, a fire time and the sender's network time.
 * Each copy then either waits before launching or starts partway along its path, and it moves at a
 * fixed speed through its Rigidbody. Only the owning copy reacts to triggers: it reports player
 * hits to that player's owner and makes the shot explode everywhere when it touches anything else.
 * The owner's copy is destroyed through the network three seconds after Awake or when it
 * explodes, so the room forgets it; other copies destroy themselves locally.
 */
using UnityEngine;

public class NetworkedProjectile : Photon.MonoBehaviour
{
    public SphereCollider sphereCollider;
    private Rigidbody rb;
    private Timeline<Vector3> timeline;
    [SerializeField]
    private float speed = 3f;

    public static NetworkedProjectile Create()
    {
        // The object is spawned at (0, -2, 0) with no rotation, and Fire later sets its real
        // position and rotation.
        GameObject newProj = PhotonNetwork.Instantiate("Prefabs/NetworkedProjectile", new Vector3(0, -2, 0), Quaternion.identity, 0);
        return newProj.GetComponent<NetworkedProjectile>();
    }
    

    public void Fire(Vector3 position, Quaternion rotation, double fireTime)
    {
        // The RPC also goes back to the sender, and the sender's PhotonNetwork.time travels with
        // it as the timestamp.
        photonView.RPC("FireRPC", PhotonTargets.All, position, rotation, fireTime, PhotonNetwork.time);
		PhotonNetwork.SendOutgoingCommands();
    }

    [PunRPC]
    private void FireRPC(Vector3 position, Quaternion rotation, double fireTime, double timeStamp){

		if (!photonView.isMine) {
			// Only remote copies add the timeline value for the sender's timestamp, so the owner
			// uses fireTime exactly as it was passed.
			fireTime += timeline.RelativeTime(timeStamp);
		}
		
		if (fireTime >= 0) {//late fire, start coro
			StartCoroutine(WaitThenFire (position, rotation, (float)fireTime));
		} else {//early fire, start at right place
			transform.position = position;
			transform.rotation = rotation;
			// A negative fireTime moves the shot forward by the distance it would already have
			// flown. For example, fireTime -0.2 at speed 3 places it 0.6 units ahead.
			transform.position += transform.forward * speed * (float)-fireTime;
			rb.velocity = transform.forward * speed;
		}
	}
	
	private System.Collections.IEnumerator WaitThenFire(Vector3 position, Quaternion rotation, float waitTime)
	{
		yield return new WaitForSeconds (waitTime);
		transform.position = position;
		transform.rotation = rotation;
		rb.velocity = transform.forward * speed;
    }

    [PunRPC]
    void Explode(){
        if (photonView.isMine) {
            PhotonNetwork.Destroy (gameObject);
        } else {
            Destroy (gameObject);
        }
    }

    private System.Collections.IEnumerator WaitThenExplode(float waitTime)
    {
        yield return new WaitForSeconds (waitTime);
        Explode ();
    }


    void Awake(){
        timeline = new Timeline<Vector3> ();
        rb = GetComponent<Rigidbody> ();
        // Only the owner enables the collider here, and OnTriggerEnter also returns early on
        // copies the client doesn't own.
        if (photonView.isMine) {
            Collider c = GetComponent<Collider> ();
            if (c != null) {
                c.enabled = true;
            }
        }

        StartCoroutine (WaitThenExplode (3f));
    }

    void OnTriggerEnter(Collider c)
    {
        if (!photonView.isMine){
            return;
        }

        NetworkedPlayer thingHit = c.gameObject.GetComponent<NetworkedPlayer> ();
        if (thingHit != null && !thingHit.photonView.isMine) {
			// The RPC goes to the hit player's owner, or to the master client when the view has no
			// owner. It carries the base shot damage, this shot's position and heading, its view ID, -1
			// (not a bot), 0.0, the send time and no lasting effect.
			thingHit.photonView.RPC ("HitCheck", thingHit.photonView.owner != null ? thingHit.photonView.owner : PhotonNetwork.masterClient,
			                         PerkManager.defaultHealthRegenSpeed, transform.position, transform.forward, photonView.viewID, -1, 0.0, PhotonNetwork.time, 0);

            // This keeps the shot from triggering again on the same player while it flies on.
            Physics.IgnoreCollision (sphereCollider, c, true);
        } else {
            // Anything that isn't a remote player, including the shooter's own player, destroys
            // the shot on all clients.
            photonView.RPC ("Explode", PhotonTargets.All);
        }

		PhotonNetwork.SendOutgoingCommands();
    }
}
