/*
 * A grid-indexed pickup that holds XP, health or nothing. When the local player or its AI touches
 * it, or that player's magnet reaches it, the pickup hides itself and reports the pickup to the
 * master client through the arena. While enabled, it joins itself by an off-mesh link to the
 * nearest other pickup that can be reached in a straight line on the nav mesh. When disabled, it
 * tells each pickup that linked to it to look for a new neighbour, and each time it is enabled
 * again it grows back out from a flat shape.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.AI;

public class PickupXP : MonoBehaviour {

	[SerializeField]
	LayerMask magnetOccludeMask;
	[SerializeField]
	GameObject xpContents;
	[SerializeField]
	GameObject healthContents;
	public enum State {
		OFF,
		XP,
		HEALTH
	}
	
	[SerializeField]
	OffMeshLink offMeshLink;
	public int xInd;
	public int zInd;


	Arena parentArena;
	Vector3 fullScale;
	List<PickupXP> linkedPickups = new List<PickupXP>();
	[HideInInspector]
	public State state = State.OFF;

	/// <summary>
	/// OFF deactivates the whole object, which runs OnDisable. XP and HEALTH activate it, which
	/// runs OnEnable if it was inactive, and switch which contents are shown.
	/// </summary>
	public void SetState(State state) {
		this.state = state;
		switch(state) {
		case State.OFF:
			gameObject.SetActive(false);
			break;
		case State.XP:
			gameObject.SetActive(true);
			xpContents.SetActive(true);
			healthContents.SetActive(false);
			break;
		case State.HEALTH:
			gameObject.SetActive(true);
			xpContents.SetActive(false);
			healthContents.SetActive(true);
			break;
		}
	}

	void Start() {
		parentArena = GetComponentInParent<Arena>();
		fullScale = Vector3.one;
	}

	void Update() {
		// OnDisable flattens the scale to (0,1,0), so a re-enabled pickup widens back out. At 60
		// fps the lerp factor is 0.25, so x goes 0, 0.25, 0.44 and so on.
		if(transform.localScale != fullScale) {
			transform.localScale = Vector3.Lerp(transform.localScale, fullScale, 15f * Time.deltaTime);
		}

		if(parentArena != null) {
			transform.rotation = parentArena.pickupRotation;
		}
	}

	void OnTriggerStay(Collider c) {
		var networkedPlayer = c.gameObject.GetComponentInParent<NetworkedPlayer>();
		
		// Only a player whose view is local and who is alive counts, so the client that owns the
		// collector is the one that sends the report.
		if(networkedPlayer != null && networkedPlayer.photonView != null && networkedPlayer.photonView.isMine
			&& networkedPlayer.IsAlive()) {

			// found magnet?
			if(string.Equals(c.tag, "Magnet")) {
				// picked up by magnet!
				if(state == State.XP) {
					// The ray is flattened to the horizontal plane and cast from half a unit above
					// the pickup. Height differences are ignored, and only geometry in
					// magnetOccludeMask between the pickup and the player blocks the magnet.
					Vector3 rayToPlayer = c.transform.position - transform.position;
					rayToPlayer.y = 0;
					if(!Physics.Raycast(transform.position + Vector3.up * 0.5f, rayToPlayer, rayToPlayer.magnitude, magnetOccludeMask)) {
						// The XP amount is ten times the player's multiplier, truncated to an int:
						// a multiplier of 1.5 gives 15. The last argument marks a magnet pickup.
						parentArena.photonView.RPC("PickUpXp", PhotonTargets.MasterClient, xInd, zInd, PhotonNetwork.player, networkedPlayer.AiPhotonViewId(), (int)(10 * networkedPlayer.XpMultiplier()), networkedPlayer.photonView.viewID, true);
						Arena.Current().ShowMagnetPickup(xInd, zInd, networkedPlayer.photonView.viewID, true);
						// Hiding at once stops OnTriggerStay from reporting the same pickup again
						// on the next physics step.
						gameObject.SetActive(false);
					}
				} else if(state == State.HEALTH) {
					Vector3 rayToPlayer = c.transform.position - transform.position;
					rayToPlayer.y = 0;
					if(!Physics.Raycast(transform.position + Vector3.up * 0.5f, rayToPlayer, rayToPlayer.magnitude, magnetOccludeMask)) {
						networkedPlayer.AddHealth(0.25f);
						// A health pickup reports an XP amount of 0, because the health is already
						// added locally just above.
						parentArena.photonView.RPC("PickUpXp", PhotonTargets.MasterClient, xInd, zInd, PhotonNetwork.player, networkedPlayer.AiPhotonViewId(), 0, networkedPlayer.photonView.viewID, true);
						Arena.Current().ShowMagnetPickup(xInd, zInd, networkedPlayer.photonView.viewID, false);
						gameObject.SetActive(false);
					}
				}
			} else {
				// goodbye world!
				switch (state) {
				case State.XP:
					// RPC visual for local environment (AI have no effect)
					networkedPlayer.photonView.RPC("ShowVisualEffect", PhotonTargets.All, (int)NetworkedPlayer.VisualEffectType.XP_PICKUP);

					// Checkin this boss's xp with mummy
					parentArena.photonView.RPC("PickUpXp", PhotonTargets.MasterClient, xInd, zInd, PhotonNetwork.player, networkedPlayer.AiPhotonViewId(), (int)(10 * networkedPlayer.XpMultiplier()), networkedPlayer.photonView.viewID, false);

					break;
				case State.HEALTH:
					// RPC visual for local environment (AI have no effect)
					networkedPlayer.photonView.RPC("ShowVisualEffect", PhotonTargets.All, (int)NetworkedPlayer.VisualEffectType.HEALTH_PICKUP);

					// Checkin this boss with mummy
					networkedPlayer.AddHealth(0.25f);
					parentArena.photonView.RPC("PickUpXp", PhotonTargets.MasterClient, xInd, zInd, PhotonNetwork.player, networkedPlayer.AiPhotonViewId(), 0, networkedPlayer.photonView.viewID, false);
					break;
				}
				// Deactivating after either case stops the trigger from firing again while the
				// master client handles the report.
				gameObject.SetActive(false);
			}
		}
	}

	void OnDisable() {
		transform.localScale = Vector3.up;
		offMeshLink.activated = false;
		foreach(var linked in linkedPickups) {
			linked.UnLink(this);
		}
	}

	void OnEnable() {
		PickupXP closestPickup = null;
		var closestDist = float.PositiveInfinity;
		// Searches a 100-unit sphere on this object's own layer. It skips itself and any pickup
		// already linked to this one, so that a pair does not link back to each other.
		foreach(var o in Physics.OverlapSphere(transform.position, 100.0f, 1 <<gameObject.layer)) {
			if(o.gameObject == gameObject)
				continue;

			var p = o.GetComponent<PickupXP>();
			if(p != null && !linkedPickups.Contains(p)) {
				NavMeshHit hit;
				// NavMesh.Raycast returns true when the straight path is blocked, so only pickups
				// with a clear straight nav-mesh line are candidates.
				if(!NavMesh.Raycast(transform.position, p.transform.position, out hit, NavMesh.AllAreas)) {
					var dist = Vector3.Distance(transform.position, p.transform.position);
					if(dist < closestDist) {
						closestDist = dist;
						closestPickup = p;
					}
				}
			}
		}

		if(closestPickup != null) {
			// The chosen pickup records this one, so that when it is disabled it can tell this one
			// to relink.
			closestPickup.Link(this);
			offMeshLink.endTransform = closestPickup.transform;
			offMeshLink.activated = true;
		}
	}

	public void Link(PickupXP pickup) {
		if(!linkedPickups.Contains(pickup)) {
			linkedPickups.Add(pickup);
		}
	}

	/// <summary>
	/// Called by a pickup that is being disabled. If this pickup's link ended there, the link is
	/// switched off and OnEnable searches again for the nearest reachable pickup.
	/// </summary>
	public void UnLink(PickupXP pickup) {
		linkedPickups.Remove(pickup);
		if(offMeshLink.activated && offMeshLink.endTransform == pickup.transform) {
			offMeshLink.activated = false;
			OnEnable();
		}
	}
}
