/*
 * A flying visual that carries a collected XP, health or coin pickup from where it was toward the
 * player who took it. On arrival it plays the matching pickup effect on that player and destroys
 * itself. Go must set the start pose and the target before the first Update, or Update finds no
 * target and destroys the object. When isCoin is not set, ShowXp or ShowHealth decides which
 * visual is active and, through that, which effect plays.
 */
using UnityEngine;

public class PickupXpMagnet : MonoBehaviour {
	[SerializeField]
	GameObject xpVisual;
	[SerializeField]
	GameObject healthVisual;
	[SerializeField]
	bool isCoin;

	NetworkedPlayer targetPlayer;
	float dist;

	public void Go(Vector3 position, Quaternion rotation, NetworkedPlayer target) {
		transform.position = position;
		transform.rotation = rotation;
		targetPlayer = target;
	}

	public void ShowXp() {
		if(xpVisual != null) {
			xpVisual.SetActive(true);
		}
		if(healthVisual != null) {
			healthVisual.SetActive(false);
		}
	}

	public void ShowHealth() {
		if(xpVisual != null) {
			xpVisual.SetActive(false);
		}
		if(healthVisual != null) {
			healthVisual.SetActive(true);
		}
	}

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		if(targetPlayer == null || targetPlayer.transform == null || !targetPlayer.IsAlive() || targetPlayer.isDead) {
			// target dead? destroy!
			Destroy(gameObject);
		} else {
			// Get close? Goodbye world!
			dist = Vector3.Distance(transform.position, targetPlayer.transform.position);
			// The visual homes in at 20 units per second and counts as arrived within 0.5 units.
			// If the player is 20 units or more away, it is dropped rather than chased.
			if(dist > 0.5f) {
				if(dist < 20f) {
					// homing in
					transform.position = Vector3.MoveTowards(transform.position, targetPlayer.transform.position, 20f * Time.deltaTime);
				} else {
					// too far, must have been killed locally
					Destroy(gameObject);
				}
			} else {
				// arrived: show the pickup effect
				if(isCoin) {
					targetPlayer.ShowVisualEffect((int)NetworkedPlayer.VisualEffectType.COIN_PICKUP);
				} else if(xpVisual != null && xpVisual.activeSelf) {
					targetPlayer.ShowVisualEffect((int)NetworkedPlayer.VisualEffectType.XP_PICKUP);
				} else if(healthVisual != null && healthVisual.activeSelf) {
					targetPlayer.ShowVisualEffect((int)NetworkedPlayer.VisualEffectType.HEALTH_PICKUP);
				}
				Destroy(gameObject);
			}
		}
	}
}
