/*
 * Runs a computer-controlled player on top of NetworkedPlayer. Create runs only on the master
 * client: it instantiates a scene object, turns on its NavMeshAgent with automatic position and
 * rotation updates off, sends its looks and name to everyone, and gives it perk levels relative to
 * the first human on the scoreboard. Each frame the owner calls AIMovement, which takes the
 * agent's next position, smooths the aim toward the AIController's target, starts firing over RPC
 * after a delay, and writes the transform and bodyRotation. PosePlayer then applies that rotation
 * and the leg direction, while other clients call SyncedMovement. OnMasterClientSwitched moves
 * this authority to whichever client becomes master.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.AI;
using UnityEngine.SceneManagement;

public class AIPlayer : NetworkedPlayer
{
	[SerializeField] private LineRenderer destLR;
	[SerializeField] private AIController aiController;
	
	[HideInInspector] public NavMeshAgent navAgent;

	[SerializeField] private float fireDelay = 2.0f;
	[SerializeField] private float maxAimOffset = 30f;
	[SerializeField] private float aimOffsetChangeSpeed = 1f; //degrees per second
	[SerializeField] private float behaviour = 0.5f; // 0 --> fierce and unpredictable; 1 --> cautious && predictable // used to calculate idle times and change in aim
	
	/// <summary>
	/// Masks chosen by ConsiderPickups and set in Awake: pickupsNavMask is every area, and
	/// regularNavMask is every area except the "Pickups" one.
	/// </summary>
	private int regularNavMask;
	private int pickupsNavMask;
	
	private const string prefabPath = "Prefabs/AIPlayer";
	
	private float nextMoveTime;
	
	[HideInInspector] public float aimStrength;
	
	private bool isStopped;
	
	/// <summary>
	/// Time at which a shootable target first gave a firing direction, or -1 when there is none;
	/// firing starts only fireDelay seconds after it.
	/// </summary>
	private float fireIntentStart = -1f;
	/// <summary>
	/// Facing that AIMovement turns toward at a capped rate and that PosePlayer writes to the body
	/// pivot on the owner.
	/// </summary>
	private Quaternion bodyRotation = Quaternion.identity;
	
	//smoothing funny business
	private bool cancelOffMeshLink;
	/// <summary>
	/// End of the last activated off-mesh link, kept so the bot keeps heading there after the link
	/// data stops reporting activated.
	/// </summary>
	private Vector3 lastOffMeshEndPos;
	/// <summary>
	/// Lagging copy of the target position that the body faces, so the aim trails the real target
	/// at a speed driven by noise.
	/// </summary>
	private Vector3 smoothedTarget;
	private float smoothSpeed;
	/// <summary>
	/// Random offsets into Perlin noise, drawn on the first AIMovement call so each bot's aim lag
	/// varies differently; 0 means not drawn yet.
	/// </summary>
	private float smoothTimeOffset;
	private float smoothPerlinOffset;
	
	public string fakeName = string.Empty;
	
	/// <summary>
	/// Other clients get null. The bot starts on the navigation-mesh point nearest the world
	/// origin, if one is found. With start true, xp is drawn from 1 to 8 because Range's integer
	/// upper bound is exclusive, and no perks are applied. Otherwise, outside the tutorial and once
	/// the scoreboard has rows, xp is drawn relative to the first human and turned into perk picks.
	/// Every call ends by sending a scoreboard row for the bot to all clients.
	/// </summary>
	public static NetworkedPlayer Create(bool start = false)
	{
		if(!PhotonNetwork.isMasterClient)
			return null;

		Vector3 pos = Vector3.zero;
		NavMeshHit nmHit;
		if(NavMesh.SamplePosition(pos, out nmHit, float.PositiveInfinity, NavMesh.AllAreas))
		{
			pos = nmHit.position;
		}
	
		// Scene objects are controlled by the current master client, which is why
		// OnMasterClientSwitched moves the bot's authority to a new master.
		GameObject g = PhotonNetwork.InstantiateSceneObject(prefabPath, pos, Quaternion.identity, 0, new object[0]);
		AIPlayer p = g.GetComponent<AIPlayer>();
		p.hasSpawned = false;
		p.fireEffect.isAuthority = true;
        p.navAgent = g.GetComponent<NavMeshAgent>();
        p.navAgent.enabled = true;
        // The agent only plans the path; AIMovement reads nextPosition and moves the transform
        // itself, which also lets it cross off-mesh links by hand.
        p.navAgent.updatePosition = p.navAgent.updateRotation = false;
        p.aiController.enabled = true;
		
		NetworkedPlayer n = g.GetComponent<NetworkedPlayer>();
		
		if(n.photonView.isMine)
			n.RequestSpawn();
		
		//this event should only be raised by the master client whilst in the networking lobby
		//the below randomly chooses a character before any players are spawned or levelling up has occurred to give variety to the AI players
		bool maleHead = UnityEngine.Random.Range(0, 2) == 0;
		string headId = maleHead ? PrefabFactory.Instance().RandomMaleHeadPrefabId() : PrefabFactory.Instance().RandomFemaleHeadPrefabId();
		string bodyId = maleHead ? PrefabFactory.Instance().RandomMaleBodyPrefabId() : PrefabFactory.Instance().RandomFemaleBodyPrefabId();
		
		n.photonView.RPC("SetUpPlayer", PhotonTargets.All, bodyId, headId, GameController.RandomName(), false);
		// Sends the queued SetUpPlayer RPC at once instead of waiting for the next send cycle.
		PhotonNetwork.SendOutgoingCommands();
		
		int xp = 0;
		
		if(start) //initial spawns are lower level
		{
			xp = UnityEngine.Random.Range(1, 9);
		}
		else
		{
			xp = 0;
		}
		
		if(!start && TutorialManager.Current() == null) //not while tutoring and at start of match
		{	
			MatchManager matchManager = MatchManager.Instance();
			
			if(matchManager != null)
			{
				if(matchManager.ScoresList().Count > 0)
				{	
					//xp of first actual player, if any
					int firstPlayerXp = 9;
					
					// Human rows have a negative aiPhotonViewId. If no human row exists, the
					// default of 9 xp is used.
					foreach(ScoreboardEntry e in matchManager.ScoresList())
					{
						if(e.aiPhotonViewId < 0)
						{
							firstPlayerXp = e.xp;
							break;
						}
					}
					
					// With firstPlayerXp 20, offline play gives half the time xp from 8 to 19, and
					// otherwise xp from 0 to 3, since RoundToInt(4) is the exclusive bound.
					// Online, a third of the time xp is from 0 to 19, and otherwise from 0 to 3.
					if(NetworkManagerTorrinex.IsInOfflineMode())
					{
						if(UnityEngine.Random.Range(0, 2) == 0)
							xp = UnityEngine.Random.Range(Mathf.RoundToInt(firstPlayerXp * 0.4f), firstPlayerXp);
						else
							xp = UnityEngine.Random.Range(0, Mathf.RoundToInt(firstPlayerXp * 0.2f));
					}
					else
					{
						if(UnityEngine.Random.Range(0, 3) == 0) //ignoring my weighting method for online mode caused lvled 7 bots to be destroyed after only 5 lvls after the player
							xp = UnityEngine.Random.Range(0, firstPlayerXp);
						else
							xp = UnityEngine.Random.Range(0, Mathf.RoundToInt(firstPlayerXp * 0.2f));
					}

					// The level reached by that xp becomes the number of random perk picks made in
					// LevelUp.
					int level = GameController.XpToLevel(xp);
					(n as AIPlayer).LevelUp(level);
				}
			}
		}
		
		// Sent for every bot, at match start or not, so each client's scoreboard gets a row with
		// this bot's view id and xp under the master's player.
		MatchManager.Instance().photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, 0, PhotonNetwork.player, p.AiPhotonViewId(), xp, 0, 0);
		
		return n;
	}
	
	/// <summary>
	/// SetUpPlayer was sent unbuffered to the clients present at creation, so the owner sends the
	/// looks, name and alive state again to each client that joins later. Nothing is sent until
	/// bodyId has been set.
	/// </summary>
	public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
	{
		if(photonView.isMine && !string.IsNullOrEmpty(bodyId))
		{
			photonView.RPC("SetUpPlayer", newPlayer, bodyId, headId, fakeName, IsAlive());
		}
		
		base.OnPhotonPlayerConnected(newPlayer);
	}
	
	/// <summary>
	/// The new master turns on fire authority, the agent and the AIController, and every other
	/// client turns them off. A bot that is already dead is destroyed instead, once this client
	/// owns its view.
	/// </summary>
	private void OnMasterClientSwitched(PhotonPlayer newMaster)
	{
		if(PhotonNetwork.player == newMaster)
		{
			if(!IsAlive() || isDead)
			{
				StartCoroutine(WaitThenDestroyOnceMaster());
				return;
			}
			
			fireEffect.isAuthority = true;
			navAgent = GetComponent<NavMeshAgent>();
			if(navAgent != null)
			{
				navAgent.enabled = true;
				navAgent.updatePosition = navAgent.updateRotation = false;
			}
			if(aiController != null)
				aiController.enabled = true;
		}
		else
		{
			fireEffect.isAuthority = false;
			navAgent = GetComponent<NavMeshAgent>();
			if(navAgent != null)
				navAgent.enabled = false;
			if(aiController != null)
				aiController.enabled = false;
		}
	}
	
	private IEnumerator WaitThenDestroyOnceMaster()
	{
		// Checks once per frame until this client both owns the view and is master, and only then
		// calls PhotonNetwork.Destroy. The loop stops early if the object is already gone.
		while(this != null && gameObject != null && photonView != null && !(photonView.isMine && PhotonNetwork.isMasterClient))
			yield return new WaitForEndOfFrame();
			
		if(this != null && gameObject != null && photonView != null)
			PhotonNetwork.Destroy(gameObject);
	}
	
	public void WaitThenDestroy(float waitTime)
	{
		StartCoroutine(WaitThenDestroyCR(waitTime));
	}
	
	private IEnumerator WaitThenDestroyCR(float waitTime)
	{
		yield return new WaitForSeconds(waitTime);
		PhotonNetwork.Destroy(gameObject);
	}
	
	public bool IsFiring()
	{
		if(fireEffect == null)
			return false;
		
		return fireEffect.IsPlaying();
	}
	
	//called on all clients so no need for RPC version of the below method
	[PunRPC]
	protected override void HitCheck(float damage, Vector3 hitPosition, Vector3 hitDirection, int shooterId, int shooterAiPhotonViewId, double hitTime, double timeStamp, int lastingEffectMask = 0)
	{
		// Only the owner applies damage, so a hit is counted once even though this runs on every
		// client.
		if(!photonView.isMine || isDead)
			return;
		
		// Bots at level 5 or below take extra damage from human shooters: 1.7 times at level 0,
		// falling linearly to 1 times at level 5. At level 2 the factor is Lerp(1.7, 1, 0.4) =
		// 1.42.
		if(level <= 5 && shooterAiPhotonViewId < 0)
			damage *= Mathf.Lerp(1.7f, 1f, Mathf.InverseLerp(0f, 5f, level));
		
		base.HitCheck(damage, hitPosition, hitDirection, shooterId, shooterAiPhotonViewId, hitTime, timeStamp, lastingEffectMask);
		
		if(aiController != null)
		{
			// The shooter is looked up by view id and the NetworkedPlayer above it is passed to
			// AIController.Hit; if that view is already gone, nothing is reported.
			PhotonView shooterPV = PhotonView.Find(shooterId);
			if(shooterPV != null)
			{
				NetworkedPlayer shooter = shooterPV.GetComponentInParent<NetworkedPlayer>();
				if(shooter != null)
					aiController.Hit(shooter);
			}
		}
	}
	
	/// <summary>
	/// Base Awake is not called. This sets the mines mask, keeps the bot across scene loads and
	/// hides it. The XOR clears the Pickups area bit from the all-areas mask.
	/// </summary>
	protected override void Awake()
	{
		minesLayerMask = (1 << LayerMask.NameToLayer("Mines"));
		DontDestroyOnLoad(gameObject);
		Hide();
		pickupsNavMask = NavMesh.AllAreas;
		regularNavMask = pickupsNavMask ^ (1 << NavMesh.GetAreaFromName("Pickups"));
	}
	
	/// <summary>
	/// Running the death handling without destroying also turns off the agent until Spawn turns it
	/// on again.
	/// </summary>
	private void Start()
	{
		MatchManager.Instance().AddNetworkedPlayer(this);
		DieStuff(false);
	}

	public void ConsiderPickups(bool allow)
	{
		if(navAgent == null)
			return;
		
		if(allow) //allows agent to go after pickups
		{
			navAgent.areaMask = pickupsNavMask;
		}
		else
		{
			navAgent.areaMask = regularNavMask;
		}
	}
	
	/// <summary>
	/// The crown check runs on every client, and only when the leader fields have changed since the
	/// last check. A bot wears the crown when the leader view id is its own and the leader player
	/// is the current master, whose player holds the bots' scoreboard rows.
	/// </summary>
	protected override void Update()
	{
		//check if need to toggle crown
		if(NetworkedPlayer.leaderPhotonPlayer != leaderPhotonPlayer_last || NetworkedPlayer.leaderAiPhotonViewId != leaderAiPhotonViewId_last)
		{
			if(NetworkedPlayer.leaderAiPhotonViewId == AiPhotonViewId() && PhotonNetwork.masterClient == NetworkedPlayer.leaderPhotonPlayer)
				ShowCrown();
			else
				HideCrown();
			
			leaderPhotonPlayer_last = NetworkedPlayer.leaderPhotonPlayer;
			leaderAiPhotonViewId_last = NetworkedPlayer.leaderAiPhotonViewId;
		}
		
		if(!IsAlive())
			return;
		
		// The owner simulates the bot; other clients call SyncedMovement instead.
		if(photonView.isMine)
		{
			avgDmg = Mathf.MoveTowards(avgDmg, 0f, dmgFalloff * Time.deltaTime);
			
			DoLastingEffects();
			RegenHealth();
			
			AIMovement();
			
			DropMines();
		}
		else
		{
			SyncedMovement();
		}
		
		PosePlayer();
		
		AimUpOrDown();
	}
	
	/// <summary>
	/// The agent was turned off on death, so Warp puts its internal position back in step with the
	/// spawn position that base.Spawn chose.
	/// </summary>
	protected override void Spawn()
	{
		base.Spawn();
		
		if(PhotonNetwork.isMasterClient)
		{
			navAgent.enabled = true;
			navAgent.Warp(transform.position);
		}
	}
	
	/// <summary>
	/// Ignored unless the agent is enabled and on the mesh. On a link the flag makes AIMovement
	/// warp the agent to where it stands instead.
	/// </summary>
	public void SetDestination(Vector3 destination)
	{
		if(navAgent != null && navAgent.isActiveAndEnabled && navAgent.isOnNavMesh)
		{
			if(navAgent.isOnOffMeshLink)
			{
				cancelOffMeshLink = true; //Any changes i make to navAgent.destination will be ignored whilst on an offmeshlink
			}
			
			navAgent.destination = destination;
		}
	}
	
	public void DoDie()
	{
		if(aiController != null)
			aiController.Die();
	}
	
	/// <summary>
	/// Turns off the agent on every death; with destroy set, the master removes the object after 3
	/// seconds.
	/// </summary>
	protected override void DieStuff(bool destroy = false)
	{
		base.DieStuff(destroy);
		
		if(navAgent != null)
			navAgent.enabled = false;
		
		if(destroy)
			StartCoroutine(WaitThenDestroy());
	}
	
	IEnumerator WaitThenDestroy()
	{
		yield return new WaitForSeconds(3f);
		
		if(PhotonNetwork.isMasterClient && this != null && photonView != null)
			PhotonNetwork.Destroy(gameObject);
	}
	
	/// <summary>
	/// Calling with true toggles the same bit each time, so two such calls restore the mask;
	/// calling with false does nothing.
	/// </summary>
	public void GetPickups(bool allow)
	{
		if(navAgent == null)
			return;
		
		if(allow) //allows agent to go after pickups
		{
			//flips the flag
			navAgent.areaMask ^= 8; //xor
		}
	}
	
	/// <summary>
	/// Puts the aim point 6 units ahead of the body, or 6 units away in a random level direction
	/// when there is no body yet.
	/// </summary>
	public void ZeroSmoothedTarget()
	{
		if(body != null && body.bodyPivot != null)
			smoothedTarget = transform.position + body.bodyPivot.forward.normalized * 6f; //some distance away, to avoid aiming right in the middle of the obstacle when spawning
		else
			smoothedTarget = transform.position + Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward * 6f; //can't do body pivot so do a random dir
	}
	
	/// <summary>
	/// Steps run in this order: choose the next position, set speed and facing from the target,
	/// update the firing state, move the transform, and finally turn bodyRotation.
	/// </summary>
	private void AIMovement()
	{
		if(aiController == null)
			return;
		
		if(smoothTimeOffset == 0f)
			smoothTimeOffset = UnityEngine.Random.Range(0f, 100f);
		if(smoothPerlinOffset == 0f)
			smoothPerlinOffset = UnityEngine.Random.Range(0f, 100f);
		
		Vector3 nextPosition;
		// On a link the agent's own nextPosition is not used. The bot moves straight toward the
		// link end at agent speed, and uses the saved end once the link is no longer reported as
		// activated.
		if(navAgent.isOnOffMeshLink)
		{		
			if(navAgent.currentOffMeshLinkData.activated)
			{
				nextPosition = Vector3.MoveTowards(transform.position, navAgent.currentOffMeshLinkData.endPos, navAgent.speed * Time.deltaTime);
				lastOffMeshEndPos = navAgent.currentOffMeshLinkData.endPos;
			}
			else				
			{
				nextPosition = Vector3.MoveTowards(transform.position, lastOffMeshEndPos, navAgent.speed * Time.deltaTime);
			}
		}
		else
		{
			nextPosition = navAgent.nextPosition;
		}
		
		// This frame's step. A zero step keeps the current rotation, which avoids LookRotation on
		// a zero vector.
		Vector3 movement = nextPosition - transform.position;
		
		//rotate towards where moving
		Quaternion rotation = movement == Vector3.zero ? bodyRotation : Quaternion.LookRotation(movement.normalized, Vector3.up);
		float rotSpeed = 240.0f;
		
		//anim
		bool moving = false;
		
		//speed
		navAgent.speed = speedMultiplier * sizeSpeedMultiplier * perkSpeedMultiplier * runSpeed;
		
		// Stays zero unless a target is in range and in sight; a non-zero value is what starts the
		// firing logic below.
		Vector2 aiFwdDir = Vector2.zero;
		
		if(aiController.target != null)
		{
			//smooth the target pos to make aim look more natural
			smoothSpeed = Mathf.Lerp(0f, 10f, Mathf.InverseLerp(0f, 1f, Mathf.PerlinNoise(smoothPerlinOffset, Time.time + smoothTimeOffset)));
			
			// The Perlin value is clamped to 0..1 and scaled to 0..10, then multiplied by 1 to 10
			// according to aimStrength. At 6 or more the aim snaps to the target; below that it
			// lerps. For example, noise 0.3 gives 3, and aimStrength 0.5 multiplies it by 5.5 to
			// 16.5, so the aim snaps; with aimStrength 0 it stays 3 and the aim trails.
			smoothSpeed *= Mathf.Lerp(1f, 10f, aimStrength);
			
			if(smoothSpeed >= 6f)
				smoothedTarget = aiController.target.transform.position;
			else
				smoothedTarget = Vector3.Lerp(smoothedTarget, aiController.target.transform.position, smoothSpeed * Time.deltaTime);
			
			Vector3 toTargetDir = aiController.target.transform.position - transform.position;
			Vector3 toSmoothedTargetDir = smoothedTarget - transform.position;
			
			float toTargetDist = toTargetDir.magnitude;
			
			// The distance was taken before y is zeroed, so height difference counts toward range,
			// while the wall ray is cast level.
			toTargetDir.y = 0;
			if(toTargetDist < range)
			{
				// Anything on layer 10 blocks sight unless ignoreWalls is set. With a clear line
				// the bot slows to walkSpeed and turns at 200 degrees per second toward the
				// smoothed target instead of along its path.
				if(ignoreWalls || !Physics.Raycast(transform.position + Vector3.up * 0.5f, toTargetDir.normalized, toTargetDist, 1 << 10))
				{
					aiFwdDir = new Vector2(toSmoothedTargetDir.x, toSmoothedTargetDir.z).normalized;
					
					navAgent.speed = walkSpeed;
					
					//do smoothing
					rotation = toSmoothedTargetDir == Vector3.zero ? bodyRotation : Quaternion.LookRotation(toSmoothedTargetDir.normalized, Vector3.up);
					rotSpeed = 200.0f;
				}
			}
			
			moving = true;
		}
		else
		{
			// With no target the aim point moves with the bot, keeping its offset from the body.
			smoothedTarget += movement;
		}
		
		//stop shooting on no_look for some frames
		if(aiFwdDir != Vector2.zero)
		{
			// With fireDelay 2 and first sight at 10 s, StartFireEffect goes to all clients on the
			// first frame after 12 s. Losing the direction resets the timer and stops the effect.
			if(fireIntentStart == -1f)
				fireIntentStart = Time.time;
			
			if(Time.time > fireIntentStart + fireDelay && !fireEffect.IsPlaying())
			{
				photonView.RPC("StartFireEffect", PhotonTargets.All);
			}
			
			lastAim = Time.time;
		}
		else if(fireEffect.IsPlaying())
		{
			fireIntentStart = -1f;
			photonView.RPC("StopFireEffect", PhotonTargets.All);
		}
		else if(fireIntentStart != -1f)
		{
			fireIntentStart = -1f;
		}
		
		if(fireIntentStart != -1f)
		{
			rotSpeed = 200.0f;
		}
			
		//set destination, movement and rotation
		if(navAgent.isOnOffMeshLink)
		{	
			if(cancelOffMeshLink) //this master client code changed destination midway through an offmesh link
			{
				navAgent.Warp(transform.position); //so instead do the warp
				cancelOffMeshLink = false;
			}
			else if(navAgent.currentOffMeshLinkData.activated) //is activated but not yet on other side of link... therefor it's currently transversing the offmeshlink
			{		
				transform.position = nextPosition;
				// Exact equality works because MoveTowards returns the end point itself once it is
				// within one step of it.
				if(transform.position == navAgent.currentOffMeshLinkData.endPos) //since called from master client the complete will apply to all clients
				{
					navAgent.CompleteOffMeshLink();
				}
			}
			else //i deem the agent should be considered to be on an offmeshlink
			{
				transform.position = nextPosition;
				if(transform.position == lastOffMeshEndPos)
				{
					navAgent.CompleteOffMeshLink();
				}
			}
		}
		else
		{
			// Off a link the pending flag is cleared, so a later link is not warped out of because
			// of an older SetDestination.
			transform.position = nextPosition;
			cancelOffMeshLink = false;
		}
		
		// Turns at most rotSpeed degrees per second: 240 when following the path, and 200 when
		// facing a target.
		bodyRotation = Quaternion.RotateTowards(bodyRotation, rotation, Time.deltaTime * rotSpeed);
	}
	
	/// <summary>
	/// Runs on all clients after movement. A level step under 0.01 units counts as standing still,
	/// and moveDirection moves 20% of the way toward each frame's step to damp jitter. The legs
	/// turn toward the movement direction relative to the body, or toward the body's facing when
	/// standing still.
	/// </summary>
	protected override void PosePlayer()
	{
		Vector3 movement = transform.position - lastPos;
		movement.y = 0;
		
		if(movement.magnitude < 0.01f)
			movement = Vector3.zero;
		
		moveDirection = Vector3.Lerp(moveDirection, movement, 0.2f);
		
		//Fix body and legs position
		if(photonView.isMine && body != null && body.bodyPivot != null)
		{
			// Only the owner writes bodyRotation here; other clients leave the pivot rotation
			// untouched.
			body.bodyPivot.rotation = bodyRotation;
		}
		
		if(body != null && body.headPivot != null)
		{
			body.headPivot.localRotation = Quaternion.identity;
		}
		
		if(movement != Vector3.zero)
		{
			if(body != null && body.bodyPivot != null)
			{
				targetLegDirection = ComputeLegDirection(moveDirection, body.bodyPivot.forward);
			}
		}
		else
		{
			if(fireEffect.IsPlaying())
			{
				AnimTransition(AnimationState.IDLE_SHOOT);
			}
			else
			{
				AnimTransition(AnimationState.IDLE);
			}
			if(body != null && body.bodyPivot != null)
			{
				targetLegDirection = body.bodyPivot.forward;
			}
		}
		
		if(body != null && body.legsPivot != null)
			body.legsPivot.forward = Vector3.MoveTowards(body.legsPivot.forward, targetLegDirection, 40.0f * Time.deltaTime);
		
		lastPos = transform.position;
	}
	
	/// <summary>
	/// Runs on every client where the bot is destroyed, so each client's MatchManager drops it.
	/// </summary>
	protected override void OnDestroy()
	{
		base.OnDestroy();
		
		MatchManager.Instance().OnAILeft(this);
	}

	/// <summary>
	/// Only the owner levels a bot. Each level picks one random perk, leaving out perks that cannot
	/// stack or have reached their limit. A single level goes out as one ApplyPerk RPC, and several
	/// levels are batched into one JSON ApplyPerks RPC. A new stackable perk starts at level 1 and
	/// a new non-stackable one at 0.
	/// </summary>
	public void LevelUp(int times = 1)
	{
		if(times <= 0 || photonView == null || !photonView.isMine || this == null || activePerks == null)
			return;
		
		List<PerkType> currentMaxedOutPerks = new List<PerkType>();
		
		//initial to establish maxed out perks
		foreach(KeyValuePair<PerkType, int> perk in activePerks)
		{
			PerkManager.PerkDefinition def = PerkManager.Instance().GetDefinition(perk.Key);
			if(def != null)
			{
				// A stackLimit of 0 or less puts no cap on a stackable perk in this first pass.
				if(!def.stackable || (def.stackLimit > 0 && perk.Value >= def.stackLimit))
					currentMaxedOutPerks.Add(def.type);
			}
		}
		
		if(times == 1)
		{		
			PerkManager.PerkDefinition curRandom = PerkManager.Instance().GetRandomDefinition(currentMaxedOutPerks.ToArray());
			if(curRandom != null)
			{
				int startingLevel;
				if(activePerks.TryGetValue(curRandom.type, out startingLevel))
				{
					photonView.RPC("ApplyPerk", PhotonTargets.All, (int)curRandom.type, startingLevel + 1, true);
				}
				else
				{
					photonView.RPC("ApplyPerk", PhotonTargets.All, (int)curRandom.type, curRandom.stackable ? 1 : 0, true);
				}
			}
		}
		else
		{
			List<PerkType> perkTypes = new List<PerkType>();
			List<int> perkLevels = new List<int>();

			for(int i = 0; i < times; i++)
			{
				PerkManager.PerkDefinition curRandom = PerkManager.Instance().GetRandomDefinition(currentMaxedOutPerks.ToArray());
				if(curRandom != null)
				{
					int startingLevel;
					if(activePerks.TryGetValue(curRandom.type, out startingLevel))
					{
						int levelOverride = startingLevel;
						// Within a batch the latest queued level for the same perk replaces the
						// owned level, so picking a perk owned at level 2 twice queues 3 and then
						// 4.
						for(int j = 0; j < perkTypes.Count; j++)
						{
							if(perkTypes[j] == curRandom.type)
								levelOverride = perkLevels[j];
						}
							
						perkTypes.Add(curRandom.type);
						perkLevels.Add(levelOverride + 1);

						// Once a pick reaches the stack limit, the perk is left out of later picks
						// in this batch.
						if(!curRandom.stackable || (curRandom.stackable && ((levelOverride + 1) >= curRandom.stackLimit)))
							currentMaxedOutPerks.Add(curRandom.type);
					}
					else
					{
						int levelOverride = 0;
						for(int j = 0; j < perkTypes.Count; j++)
						{
							if(perkTypes[j] == curRandom.type)
								levelOverride = perkLevels[j];
						}
						
						perkTypes.Add(curRandom.type);
						// A new non-stackable perk is queued at level 0, matching the single-level
						// path.
						perkLevels.Add(curRandom.stackable ? levelOverride + 1 : 0);

						if(!curRandom.stackable || (curRandom.stackable && ((levelOverride + 1) >= curRandom.stackLimit)))
							currentMaxedOutPerks.Add(curRandom.type);
					}
				}
			}

			if(perkTypes.Count > 0)
			{
				BatchedPerkStates batchedPerks = new BatchedPerkStates();
				batchedPerks.types = perkTypes.ToArray();
				batchedPerks.levels = perkLevels.ToArray();
				// The two arrays are parallel: entry i of types goes with entry i of levels.
				string json = JsonUtility.ToJson(batchedPerks);

				if(!string.IsNullOrEmpty(json))
				{
					photonView.RPC("ApplyPerks", PhotonTargets.All, json, true);
				}
			}

			perkTypes.Clear();
			perkLevels.Clear();
		}

		currentMaxedOutPerks.Clear();
	}
}
