/*
 * Runs one player character, human or AI subclass, over Photon PUN. It covers creation, spawning,
 * movement, damage, perks, burning and tar effects, the leader crown and animation. The owning
 * client does the simulation in Update: input movement, lasting-effect damage, health regen and
 * mine dropping. It streams position, body rotation, health and the death flag through
 * OnPhotonSerializeView, and other clients ease toward those values. Discrete changes travel as
 * RPCs. SetUpPlayer builds the Body and Head visuals that most other steps need, so applyPerk and
 * SpawnRPC defer themselves until the body exists. HitCheck and DoLastingEffects on the owner cut
 * health and broadcast Die and ReportKill. Static fields such as the leader identity, myPlayer and
 * the selected body and head ids are shared by all instances.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class NetworkedPlayer : Photon.PunBehaviour
{
    /// <summary>
    /// Together with leaderAiPhotonViewId this names the current leader. Each instance compares
    /// both against its own _last copies in Update, so changing these statics makes every live
    /// instance re-evaluate its crown on its next frame. The -2 defaults match no player, because
    /// AiPhotonViewId returns -1 or a view ID.
    /// </summary>
    public static PhotonPlayer leaderPhotonPlayer =null;
    protected PhotonPlayer leaderPhotonPlayer_last =null;
    public static int leaderAiPhotonViewId = -2;
    protected int leaderAiPhotonViewId_last = -2;

    public float health = 1;
    public float maxHealth = 1;
    public WeaponType weaponType = 0;
    /// <summary>
    /// Seconds that must pass after lastHitTime before RegenHealth adds health. lastHitTime is
    /// refreshed by HitCheck and by every frame of fire damage in DoLastingEffects.
    /// </summary>
    private float initialRegenWait = 4;
    [SerializeField] protected float walkSpeed = 1.5f;
    [SerializeField] protected float runSpeed = 3;
    [SerializeField] private string attackAnim = string.Empty;
    [SerializeField] private string drawAnim = string.Empty;
    [SerializeField] private string walkAnim = string.Empty;
    private float lastHitTime;
    [HideInInspector] public float closestSqDistToRealPlayer;

    protected Vector3 moveDirection = Vector3.zero;

    protected string bodyId = string.Empty;
    protected string headId = string.Empty;

    /// effects that persist over time
    // e.g. fire effect that persists for 3 seconds
    private List<LastingEffect> activeLastingEffects = new List<LastingEffect>();
    [SerializeField] private GameObject spawnEffect;
    [SerializeField] private ParticleSystem healthParticles;
    [SerializeField] private GameObject gibsObject;
    [SerializeField] private GameObject aimIndicator;
    [SerializeField] private AudioClip startSound;
    [SerializeField] private AudioClip stopSound;

    [SerializeField] private Animation anim;

    [SerializeField] protected SphereCollider sphereCollider;

    // perks
    protected Dictionary<PerkType, int> activePerks = new Dictionary<PerkType, int>();
    [SerializeField] protected FireEffect fireEffect;

    [SerializeField] private HealthBar healthBar;
    /// <summary>
    /// Health per second added by RegenHealth. A PLAYER_REGEN perk replaces it with
    /// PerkManager.HealthRegenSpeed for that perk level.
    /// </summary>
    private float healthRegenSpeed = PerkManager.defaultHealthRegenSpeed;

    [SerializeField] private GameObject flameEffect;

    [SerializeField] private GameObject tarEffect;
    
    [SerializeField] private GameObject healthDrainEffect_take;
    [SerializeField] private GameObject healthDrainEffect_give_1;
    [SerializeField] private GameObject healthDrainEffect_give_2;
    [SerializeField] private GameObject healthDrainEffect_give_3;

    public bool hasSpawned = false;

    public bool isDead = false;

    /// <summary>
    /// Vector3.zero acts as a "not captured yet" marker that applyPerk checks before scaling. Awake
    /// normally fills it first, so perk scaling is always relative to the prefab's own scale rather
    /// than compounding.
    /// </summary>
    private Vector3 defaultLocalScale = Vector3.zero;
    /// <summary>
    /// Both multipliers feed the movement speed in InputMovement and the animator speed in
    /// applyPerk. The size factor shrinks as level grows, and the perk factor is set by
    /// PLAYER_SPEED.
    /// </summary>
    protected float sizeSpeedMultiplier = 1;
    protected float perkSpeedMultiplier = 1;
    private float xpMultiplier = 1;

    protected float range = PerkManager.Range(0);

    /// <summary>
    /// Assigned only in Create, and only when the new instance is owned by this client.
    /// </summary>
    public static NetworkedPlayer myPlayer;

    [SerializeField] private Collider magnetCollider;

    /// <summary>
    /// -1 means no arena spawn slot is reserved. SetSpawn stores the index, and Spawn consumes it
    /// once and tells the arena through UseSpawn.
    /// </summary>
    private int nextSpawnIndex = -1;
    private Vector3 nextSpawnPosition = Vector3.zero;
    private Quaternion nextSpawnRotation = Quaternion.identity;

    [SerializeField] private GameObject coinPickupEffect;
    [SerializeField] private GameObject healthPickupEffect;
    [SerializeField] private GameObject xpPickupEffect;
    [SerializeField] private GameObject levelUpEffect;
    [SerializeField] private GameObject perkSelectEffect;
    [SerializeField] private GameObject crownEffect;
    [SerializeField] private GameObject crownPoofEffect;

    /// <summary>
    /// Sent as an int through the ShowVisualEffect RPC, so the order of these values must match on
    /// every client.
    /// </summary>
    public enum VisualEffectType
    {
        COIN_PICKUP,
        HEALTH_PICKUP,
        XP_PICKUP,
        LEVEL_UP,
        PERK_SELECT,
        CROWN_SHOW,
        CROWN_HIDE,
    }

    /// <summary>
    /// Filled in Create from the aim indicator's prefab scale. The hidden scale keeps x and y but
    /// sets z to zero, so InputMovement grows the indicator along its length when aiming starts.
    /// </summary>
    private Vector3 aimIndicatorFullScale;
    private Vector3 aimIndicatorHiddenScale;
    /// <summary>
    /// Besides scaling the indicator, this value of 10 is also the special cooldown in seconds
    /// returned by TrySpecial and the interpolation rate in SyncedMovement.
    /// </summary>
    private const float aimIndicatorScaleSpeed = 10;
    protected Body body;
    protected Head head;

    /// <summary>
    /// Pending audio fade-outs for the flame and tar effects. UpdateLastingEffects kills them when
    /// the effect restarts, so an old fade cannot silence the new sound.
    /// </summary>
    private List<Job> flameAudioJobs = new List<Job>();
    private List<Job> tarAudioJobs = new List<Job>();

    /// <summary>
    /// Saved by HitCheck and passed to Die, including deaths from fire damage, so the ragdoll flies
    /// away from the last hit.
    /// </summary>
    private Vector3 lastHitDirection = Vector3.zero;
    
    /// <summary>
    /// Counts successful applyPerk calls of any perk type. It drives body scale and the size speed
    /// factor, and it is sent to MakeCoins on death.
    /// </summary>
    [HideInInspector] public int level;
    /// <summary>
    /// Reset to 1 every owner frame by DoLastingEffects, then multiplied by speedmul_tar once per
    /// active tar effect.
    /// </summary>
    protected float speedMultiplier = 1;

    /// <summary>
    /// Rate per second at which Update decays avgDmg toward zero.
    /// </summary>
    protected float dmgFalloff = 0.2f;

    /// <summary>
    /// Returns -1 for a human player and the view ID for an AIPlayer. The "AiPhotonViewId() &lt; 0
    /// together with isMine" test throughout this class picks out the local human player.
    /// </summary>
    public int AiPhotonViewId()
    {
        return (this is AIPlayer ? photonView.viewID : -1);
    }
    
    /// <summary>
    /// A player counts as alive only after a spawn and before death. Before the first spawn,
    /// hasSpawned is false, so this returns false.
    /// </summary>
    public bool IsAlive()
    {
        return hasSpawned && !isDead;
    }

    private const string prefabPath = "Prefabs/NetworkedPlayer";

    private TutorialManager tutorialManager;

    protected LayerMask minesLayerMask;
    private bool dropMines = false;
    private float nextMineDropTime = 0;
    private Transform mineDropTransform;
    private Transform rightArmTransform;
    protected bool ignoreWalls = false;
    [HideInInspector] public bool aimingUp = false;
    private int aimUpMask;

    public string BodyId()
    {
        return bodyId;
    }

    public string HeadId()
    {
        return headId;
    }

    public Dictionary<PerkType, int> ActivePerks()
    {
        return activePerks;
    }

    public float XpMultiplier()
    {
        return xpMultiplier;
    }

    /// <summary>
    /// Looks up the Head lazily because SetUpPlayer builds it later. It returns false when no Head
    /// exists yet.
    /// </summary>
    public bool IsFemale()
    {
        if (head == null)
        {
            head = GetComponentInChildren<Head>();
        }

        if (head != null)
        {
            return head.isFemale;
        }

        return false;
    }

    /// <summary>
    /// Instantiates the networked prefab 100 units below the floor and marks it unspawned. Only an
    /// owned instance asks the master for a spawn point and becomes myPlayer.
    /// </summary>
    public static NetworkedPlayer Create()
    {
        GameObject pRef = PhotonNetwork.Instantiate(
            prefabPath,
            new Vector3(0, -100, 0),
            Quaternion.identity,
            0);

        NetworkedPlayer pRefScript = pRef.GetComponent<NetworkedPlayer>();
        pRefScript.hasSpawned = false;
        pRefScript.isDead = false;
        // Only the instance built here gets authority on its fire effect. Copies that Photon
        // creates on other clients do not run Create.
        pRefScript.fireEffect.isAuthority = true;
        pRefScript.aimIndicatorFullScale = pRefScript.aimIndicator.transform.localScale;
        pRefScript.aimIndicatorHiddenScale = new Vector3(pRefScript.aimIndicatorFullScale.x, pRefScript.aimIndicatorFullScale.y, 0);
        
        if (pRefScript.photonView.isMine)
        {
            pRefScript.RequestSpawn();
            myPlayer = pRefScript;
        }

        // The call is buffered, so clients joining later also build this player's body and head.
        // It passes show=false, so the player stays hidden until Spawn or SpawnRPC calls Show.
        // SendOutgoingCommands flushes the RPC immediately instead of waiting for the next send
        // tick.
        pRefScript.photonView.RPC("SetUpPlayer", PhotonTargets.AllBuffered, Body.SelectedBodyId(), Head.SelectedHeadId(), string.Empty, false);
        PhotonNetwork.SendOutgoingCommands();

        PlayerIndicators.myPlayer = pRefScript;

        return pRefScript;
    }

    /// <summary>
    /// Registers with MatchManager. Die and OnDestroy unregister.
    /// </summary>
    private void Start()
    {
        MatchManager.Instance().AddNetworkedPlayer(this);
        StartCoroutine(OrphanCheck());
        tutorialManager = TutorialManager.Current();
    }

    /// <summary>
    /// Every 3 seconds it checks that the owning PhotonPlayer is still in the room's player list.
    /// Once the view, its owner or the list entry is gone, it leaves the loop and hides the
    /// character without destroying it.
    /// </summary>
    private IEnumerator OrphanCheck()
    {
        while (true)
        {
            if (photonView == null || photonView.owner == null)
            {
                break;
            }

            bool playerExists = false;
            foreach (PhotonPlayer photonPlayer in PhotonNetwork.playerList)
            {
                if (photonPlayer == photonView.owner)
                {
                    playerExists = true;
                    break;
                }
            }

            if (!playerExists)
            {
                break;
            }

            yield return new WaitForSeconds(3);
        }
        
        Hide();
    }

    /// <summary>
    /// Receives the JSON batch sent by OnPhotonPlayerConnected and applies its perks over several
    /// frames rather than all at once.
    /// </summary>
    [PunRPC]
    protected void ApplyPerks(string jsonBatch, bool now)
    {
        BatchedPerkStates batch = JsonUtility.FromJson<BatchedPerkStates>(jsonBatch);
        StartCoroutine(ApplyPerksAmortized(batch, now));
    }

    /// <summary>
    /// Parallel arrays: types[i] is paired with levels[i]. The class is marked Serializable so
    /// JsonUtility can read and write it.
    /// </summary>
    [Serializable]
    public class BatchedPerkStates
    {
        public PerkType[] types;
        public int[] levels;
    }

    private IEnumerator ApplyPerksAmortized(BatchedPerkStates batch, bool now)
    {
        // A batch whose arrays differ in length is dropped entirely, because the pairing would be
        // ambiguous.
        if (batch == null || batch.types.Length != batch.levels.Length)
        {
            yield break;
        }
        
        for (int i = 0; i < batch.types.Length; i++)
        {
            ApplyPerk((int) batch.types[i], batch.levels[i], now);

            // Applies one perk per frame, because each applyPerk rigs the body and scans child
            // components.
            yield return new WaitForEndOfFrame();
        }
    }

    [PunRPC]
    protected void ApplyPerk(int perkType, int perkLevel, bool now)
    {
        applyPerk((PerkType) perkType, perkLevel, now);
    }

    /// <summary>
    /// Polls every frame until the player is alive and its body, fire effect and health bar are
    /// ready, or the timeout passes. If the player is still not alive at timeout, applyPerk starts
    /// another 15-second wait, so a perk received before spawning keeps retrying. If the player is
    /// alive but the body or health bar is still not ready, the perk is dropped.
    /// </summary>
    private IEnumerator WaitThenApplyPerk(PerkType perkType, int perkLevel, bool showCreateEffect, float timeout)
    {
        float timeoutTime = Time.time + timeout;
        while (Time.time < timeoutTime && (!IsAlive() || body == null || fireEffect == null || !healthBar.IsReady()))
        {
            yield return new WaitForEndOfFrame();
        }
        
        if ((!IsAlive() || (body != null && fireEffect != null && healthBar.IsReady())))
        {
            applyPerk(perkType, perkLevel, showCreateEffect);
        }
    }

    /// <summary>
    /// Records the perk level and then applies that perk's effect to the body, stats, camera,
    /// crown, drones, mines or magnet. Every successful call also raises level by one, which grows
    /// the model and slows its animation.
    /// </summary>
    protected void applyPerk(PerkType perkType, int perkLevel, bool showCreateEffect)
    {
        if (!IsAlive() || body == null || fireEffect == null || !healthBar.IsReady())
        {
            StartCoroutine(WaitThenApplyPerk(perkType, perkLevel, showCreateEffect, 15));
            return;
        }
        
        // After the readiness check IsAlive is already true, so this in effect catches a health of
        // zero or less.
        if (isDead || health <= 0)
        {
            return;
        }

        ShowVisualEffect((int) VisualEffectType.PERK_SELECT);

        // Perk levels replace the stored value rather than add to it: receiving level 3 after
        // level 2 stores 3.
        if (activePerks.ContainsKey(perkType))
        {
            activePerks[perkType] = perkLevel;
        }
        else
        {
            activePerks.Add(perkType, perkLevel);
        }

        // note if crown effects were visible
        var wasCrownShowing = false;
        // Records whether a crown was visible before body.ApplyPerk runs. The armor crown swap
        // below then re-shows a crown only if one was already on display.
        foreach (var crown in GetComponentsInChildren<Crown>(true))
        {
            if (crown.IsVisible())
            {
                wasCrownShowing = true;
            }
        }

        body.ApplyPerk(perkType, perkLevel);
        fireEffect.SetAttackOrigin(body.attackTransform);
        fireEffect.critMuzzleEffect = body.CritMuzzleEffect();

        // The camera zoom applies only to the local human player, never to AI players or remote
        // copies.
        if (perkType == PerkType.PLAYER_WIDE_VIEW && photonView.isMine && AiPhotonViewId() < 0)
        {
            if (wideViewJob != null)
            {
                wideViewJob.Kill();
            }

            // Kills any earlier zoom coroutine so two lerps toward different sizes do not fight
            // over the camera.
            wideViewJob = new Job(MakeCameraWideView(PerkManager.WideViewOrthographicSize(perkLevel)));
        }

        if (perkType == PerkType.PLAYER_HP)
        {
            float healthAdvantage = 0;
            // MaxHealth returns the new maximum and, through its out parameter, the amount to add
            // to current health, so an upgrade also heals.
            maxHealth = PerkManager.MaxHealth(perkLevel, out healthAdvantage);
            healthBar.IncreaseMaxHealth(maxHealth);
            health += healthAdvantage;
        }

        if (perkType == PerkType.PLAYER_SPEED)
        {
            perkSpeedMultiplier = PerkManager.SpeedMultiplier();
        }

        if (perkType == PerkType.PLAYER_REGEN)
        {
            healthRegenSpeed = PerkManager.HealthRegenSpeed(perkLevel);
        }

        if (perkType == PerkType.PLAYER_XP)
        {
            xpMultiplier = PerkManager.XpMultiplier();
        }

        if (perkType == PerkType.WEAPON_RANGE)
        {
            range = PerkManager.Range(perkLevel);
        }

        if (perkType == PerkType.WEAPON_PIERCING)
        {
            ignoreWalls = true;
        }

        // Every successful call adds one, whatever the perk type or level.
        level += 1;

        // Captures the scale lazily if Awake has not. Example: at level 5,
        // InverseLerp(0,10,5)=0.5, so the scale becomes 1.1 times default. Level 10 and above
        // clamps to 1.2.
        if (defaultLocalScale == Vector3.zero)
        {
            defaultLocalScale = transform.localScale;
        }

        // scaled up to max at level 10
        transform.localScale = defaultLocalScale * Mathf.Lerp(1f, 1.2f, Mathf.InverseLerp(0, 10, level));

        // Slows the player as it grows: level 10 gives Lerp(1,0.4,0.5)=0.7, and level 20 or more
        // gives 0.4.
        sizeSpeedMultiplier = Mathf.Lerp(1f, 0.4f, Mathf.InverseLerp(0, 20, level));

        // Found lazily among the body's children, because the body is created in SetUpPlayer.
        if (animator == null)
        {
            animator = body.GetComponentInChildren<Animator>();
        }

        if (animator != null)
        {
            animator.speed = sizeSpeedMultiplier * perkSpeedMultiplier;
        }

        // crown stuffs

        int playerArmorLevel = 0;
        // Maps armor level to crown priority: levels 0 to 2 give 0, level 3 gives 1, level 4 gives
        // 2, and 5 or higher gives 3. This runs on every perk application while an armor perk is
        // present, not only on armor perks.
        if (activePerks.TryGetValue(PerkType.PLAYER_ARMOR, out playerArmorLevel))
        {
            switch (playerArmorLevel)
            {
                case 0:
                case 1:
                case 2:
                    crownPriority = 0;
                    break;
                case 3:
                    crownPriority = 1;
                    break;
                case 4:
                    crownPriority = 2;
                    break;
                default:
                    crownPriority = 3;
                    break;
            }

            // show the right crown for player armor
            foreach (var crown in GetComponentsInChildren<Crown>(true))
            {
                // Only the crown matching the new priority is shown, and only if some crown was
                // showing before. All other crowns are hidden.
                if (crown.priority == crownPriority && wasCrownShowing)
                {
                    crown.Show();

                    if (crownEffect != null)
                    {
                        crownEffect.transform.position = crown.Top();
                        crownPoofEffect.transform.position = crownEffect.transform.position;
                    }
                }
                else
                {
                    crown.Hide();
                }
            }
        }

        if (perkType == PerkType.PLAYER_DRONES)
        {
            var drones = GetComponentInChildren<Drones>();
            if (drones != null)
            {
                drones.AddDrone(perkLevel);
            }
        }

        if (perkType == PerkType.PLAYER_MINES)
        {
            dropMines = true;
        }

        if (perkType == PerkType.PLAYER_MAGNET)
        {
            magnetCollider.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Each frame it moves the orthographic size by a 3×deltaTime fraction of the remaining gap,
    /// about 5% per frame at 60 fps, so the zoom eases out. applyPerk kills this job before
    /// starting a new one.
    /// </summary>
    private IEnumerator MakeCameraWideView(float targetOrthographicSize)
    {
        Camera mainCam = Camera.main;
        if (mainCam == null)
        {
            yield break;
        }

        while (mainCam.orthographicSize != targetOrthographicSize)
        {
            mainCam.orthographicSize = Mathf.Lerp(mainCam.orthographicSize, targetOrthographicSize, 3f * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }
    }

    private Job wideViewJob;
    private int crownPriority = 0;

    /// <summary>
    /// Copies of the local human player's body and head ids, written only by SetUpPlayer on that
    /// player's own instance.
    /// </summary>
    public static string staticBodyId = string.Empty;
    public static string staticHeadId = string.Empty;

    /// <summary>
    /// Buffered RPC that builds this player's visuals on each client. It creates the Body, rigs the
    /// head and perks, and re-parents the fire effect and pickup effects under the body. It also
    /// refreshes the UI player list and hides the player when show is false.
    /// </summary>
    [PunRPC]
    protected void SetUpPlayer(string bodyId, string headId, string name, bool show)
    {
        this.bodyId = bodyId;
        this.headId = headId;

        if (photonView.isMine && AiPhotonViewId() < 0)
        {
            staticBodyId = bodyId;
            staticHeadId = headId;
        }

        if (this is AIPlayer)
        {
            ((AIPlayer) this).fakeName = name;
        }

        body = Body.Create(bodyId);
        body.RigHead(headId);

        body.transform.position = transform.position;
        body.transform.parent = transform;

        // Parenting the fire effect to the body pivot makes shots follow the aim rotation set in
        // InputMovement and SyncedMovement.
        fireEffect.transform.parent = body.bodyPivot;
        fireEffect.SetStandardAttack(body.StandardAttack());

        body.RigPerks();

        rightArmTransform = body.RightArmPivot();

        // The true argument keeps each effect's world position while moving it under the body, so
        // the effects follow the body from where they were placed.
        coinPickupEffect.transform.SetParent(body.transform, true);
        xpPickupEffect.transform.SetParent(body.transform, true);
        healthPickupEffect.transform.SetParent(body.transform, true);
        levelUpEffect.transform.SetParent(body.transform, true);
        perkSelectEffect.transform.SetParent(body.transform, true);

        if (!show)
        {
            Hide();
        }
        
        if (UIManager.Instance() != null)
        {
            UIManager.Instance().RefreshPlayerList(MatchManager.Instance().ScoresList());
        }

        if (body != null)
        {
            fireEffect.SetAttackOrigin(body.attackTransform);
        }
    }

    public Body GetBody()
    {
        return body;
    }

    /// <summary>
    /// Sends a newly joined client this player's spawn pose, weapon and full perk set directly.
    /// There is no ownership check, so each client holding a live copy of this player sends these
    /// RPCs.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        if (hasSpawned && !isDead)
        {
            photonView.RPC("SpawnRPC", newPlayer, transform.position, body == null || body.bodyPivot == null ? Quaternion.identity : body.bodyPivot.rotation);
            photonView.RPC("SetWeaponType", newPlayer, (int)weaponType);

            List<PerkType> perkTypes = new List<PerkType>();
            List<int> perkLevels = new List<int>();
            
            foreach (KeyValuePair<PerkType, int> kvp in activePerks)
            {
                perkTypes.Add(kvp.Key);
                perkLevels.Add(kvp.Value);
            }

            // Sends all perks as one JSON batch instead of one RPC per perk. The receiver spreads
            // them over frames in ApplyPerksAmortized.
            if (perkTypes.Count > 0)
            {
                string json = JsonUtility.ToJson(new BatchedPerkStates() {types = perkTypes.ToArray(), levels = perkLevels.ToArray()});
                if (!string.IsNullOrEmpty(json))
                {
                    photonView.RPC("ApplyPerks", newPlayer, json, false);
                }
            }
            
            perkTypes.Clear();
            perkLevels.Clear();
            PhotonNetwork.SendOutgoingCommands();
        }
    }

    [PunRPC]
    protected void ApplyPickup(int pickupType)
    {
        switch ((PickupType) pickupType)
        {
            case PickupType.INSTANT_HEALTH:
                if (isDead || health <= 0)
                {
                    return;
                }

                if (photonView.owner == PhotonNetwork.player)
                {
                    return;
                }
                break;
            default:
                break;
        }
    }

    private bool specialCoolingDown = false;
    
    /// <summary>
    /// Returns the cooldown length, 10 seconds, when the special is granted and 0 while still
    /// cooling down. Death ends the cooldown early in ClearSpecialCooldown.
    /// </summary>
    public float TrySpecial()
    {
        if (specialCoolingDown)
        {
            return 0;
        }
        specialCoolingDown = true;
        StartCoroutine(ClearSpecialCooldown(aimIndicatorScaleSpeed));
        return aimIndicatorScaleSpeed;
    }

    /// <summary>
    /// Checks every frame, so the cooldown clears as soon as the player dies or the time runs out,
    /// whichever comes first.
    /// </summary>
    private IEnumerator ClearSpecialCooldown(float waitTime)
    {
        float endTime = Time.time + waitTime;
        while (!isDead && Time.time < endTime)
        {
            yield return new WaitForEndOfFrame();
        }

        specialCoolingDown = false;
    }

    [PunRPC]
    protected void DoSpecial()
    {
    }

    /// <summary>
    /// Turns at angle/time degrees per second until the accumulated angle reaches the target, then
    /// snaps to the identity rotation. Example: 360 degrees over 0.5 seconds turns at 720 degrees
    /// per second.
    /// </summary>
    private IEnumerator SpinAround(float angle, float time)
    {
        float speed = angle / time;

        float totalAngle = 0;

        while (totalAngle < angle)
        {
            totalAngle += speed * Time.deltaTime;
            transform.Rotate(Vector3.up * speed * Time.deltaTime);
            
            yield return new WaitForEndOfFrame();
        }

        transform.rotation = Quaternion.identity;
    }

    [PunRPC]
    protected void SetShieldEffect(int value)
    {
    }

    /// <summary>
    /// Fades volume at 1 unit per second, so a source at 0.5 falls silent in about half a second,
    /// then stops it. It skips sources already stopped, and the null checks cover a source
    /// destroyed mid-fade.
    /// </summary>
    private IEnumerator StopAudioSource(AudioSource a)
    {
        if (a == null || !a.isPlaying)
        {
            yield break;
        }

        while (a != null && a.volume > 0)
        {
            a.volume = Mathf.MoveTowards(a.volume, 0f, 1f * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }

        if (a != null)
        {
            a.Stop();
        }
    }

    private IEnumerator WaitThenResetShieldEffects(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);

        photonView.RPC("SetShieldEffect", PhotonTargets.All, 0);
    }

    /// <summary>
    /// Resets the weapon only if neither the weapon type nor applyPickupId has changed since
    /// scheduling, so a newer pickup is not cut short by an older timer.
    /// </summary>
    private IEnumerator WaitThenResetWeapon(float waitTime, WeaponType fromType, int apID)
    {
        yield return new WaitForSeconds(waitTime);

        if (weaponType == fromType && applyPickupId == apID)
        {
            photonView.RPC("SetWeaponType", PhotonTargets.All, 0);

            if (!isDead)
            {
                SoundManager.PlaySoundAt(GameSound.Menu_Error, transform.position);
            }
        }
    }

    private int applyPickupId = 0;

    /// <summary>
    /// Only the owner acts on this, and only before spawning. The y of the position is forced to 0,
    /// and t is a delay in seconds before Spawn, with zero or less spawning at once.
    /// </summary>
    [PunRPC]
    protected void SetSpawn(int spawnIndex, Vector3 position, Quaternion rotation, double t, double timeStamp)
    {
        if (!photonView.isMine || hasSpawned)
        {
            return;
        }

        nextSpawnIndex = spawnIndex;
        nextSpawnPosition = new Vector3(position.x, 0, position.z);
        nextSpawnRotation = rotation;

        if (t <= 0)
        {
            Spawn();
        }
        else
        {
            StartCoroutine(WaitAndSpawn((float) t));
        }
    }

    /// <summary>
    /// Owner-side spawn. It frees the reserved arena slot, places and orients the body, and tells
    /// others through SpawnRPC. It also resets the weapon, clears lasting effects and shows the
    /// player.
    /// </summary>
    protected virtual void Spawn()
    {
        if (hasSpawned || isDead)
        {
            return;
        }

        int oldSpawnIndex = nextSpawnIndex;
        // Clears the reserved index before using it, so the slot is released through UseSpawn only
        // once.
        nextSpawnIndex = -1;

        if (hasSpawned && !isDead)
        {
            return;
        }

        if (oldSpawnIndex != -1)
        {
            Arena.Current().photonView.RPC("UseSpawn", PhotonTargets.All, oldSpawnIndex);
        }

        transform.position = nextSpawnPosition;

        if (body != null && body.legsPivot != null && body.bodyPivot != null && body.headPivot != null)
        {
            body.legsPivot.rotation = body.headPivot.rotation = body.bodyPivot.rotation = nextSpawnRotation;
        }

        if (body != null && body.legsPivot != null)
        {
            targetLegDirection = body.legsPivot.forward;
        }

        if (photonView != null)
        {
            photonView.RPC("SpawnRPC", PhotonTargets.Others, nextSpawnPosition, nextSpawnRotation);
            photonView.RPC("SetWeaponType", PhotonTargets.All, 0);
            photonView.RPC("ClearLastingEffects", PhotonTargets.All);
            PhotonNetwork.SendOutgoingCommands();
        }

        hasSpawned = true;
        isDead = false;

        PhotonNetwork.FetchServerTimestamp();

        // Resetting the offsets and lastPos stops the camera and PosePlayer from treating the
        // spawn teleport as movement.
        moveOffset = attackOffset = Vector3.zero;
        moveDirection = Vector3.zero;
        lastPos = transform.position;

        if (UIManager.Instance() != null)
        {
            UIManager.Instance().HideSpawnMessage();
        }

        Show();

        SoundManager.PlaySoundAt(GameSound.Gameplay_Player_Spawn, transform.position);
        if (spawnEffect != null)
        {
            GameObject effect = Instantiate(spawnEffect, transform.position, transform.rotation);
            effect.transform.parent = transform;
        }

        if (!(this is AIPlayer))
        {
            StartCoroutine(WaitThenCapture(1));

        }
        if (photonView != null)
        {
            photonView.RPC("ClearLastingEffects", PhotonTargets.All);
            PhotonNetwork.SendOutgoingCommands();
        }
        specialCoolingDown = false;

        // Seeds the synced pose with the spawn pose, so streamed values start from where the
        // player appeared.
        syncedPosition = transform.position;
        if (body != null && body.bodyPivot != null)
        {
            syncedBodyRotation = body.bodyPivot.rotation;
        }
        else
        {
            syncedBodyRotation = Quaternion.identity;
        }
    }

    private IEnumerator WaitThenCapture(float waitTime)
    {
        yield break;
    }

    [PunRPC]
    protected void SetWeaponType(int wt)
    {
    }

    /// <summary>
    /// Waits the full timeout rather than polling, then retries SpawnRPC only if the body has been
    /// built by then.
    /// </summary>
    private IEnumerator WaitThenSpawnRPC(Vector3 position, Quaternion rotation, float timeout)
    {
        float timeoutTime = Time.time + timeout;
        while (Time.time < timeoutTime)
        {
            yield return new WaitForEndOfFrame();
        }

        if (body != null)
        {
            SpawnRPC(position, rotation);
        }
    }

    /// <summary>
    /// Runs on the receiving clients. If SetUpPlayer has not yet built the body, it retries after 5
    /// seconds. Remote copies take the given pose and become alive. Every receiver, the owner
    /// included, calls Show.
    /// </summary>
    [PunRPC]
    protected void SpawnRPC(Vector3 position, Quaternion rotation)
    {
        if (body == null)
        {
            StartCoroutine(WaitThenSpawnRPC(position, rotation, 5));
            return;
        }

        if (!photonView.isMine)
        {
            transform.position = position;

            syncedPosition = position;

            if (body.bodyPivot != null)
            {
                body.bodyPivot.rotation = rotation;
            }

            syncedBodyRotation = rotation;

            if (body.legsPivot != null && body.bodyPivot != null && body.headPivot != null)
            {
                body.legsPivot.rotation = body.headPivot.rotation = body.bodyPivot.rotation = rotation;
            }

            if (body.legsPivot != null)
            {
                targetLegDirection = body.legsPivot.forward;
            }

            hasSpawned = true;
            isDead = false;

            moveDirection = Vector3.zero;
            lastPos = transform.position;

            SoundManager.PlaySoundAt(GameSound.Gameplay_Player_Spawn, transform.position);

            if (spawnEffect != null)
            {
                GameObject effect = Instantiate(spawnEffect, transform.position, transform.rotation);
                effect.transform.parent = transform;
            }
        }
        Show();
    }

    protected Vector3 lastPos;
    protected Vector3 targetLegDirection;

    protected float avgDmg = 0;

    /// <summary>
    /// Runs on every client. Sound, ragdoll, drone removal and AIPlayer.DoDie happen only if this
    /// copy was not already dead. A remote copy may already have isDead set from streamed state,
    /// and then those steps are skipped.
    /// </summary>
    [PunRPC]
    public void Die(Vector3 direction, float damage)
    {
        // Only the owner asks the master client to drop coins, one unit above the body, scaled by
        // level.
        if (photonView.isMine)
        {
            Arena.Current().photonView.RPC("MakeCoins", PhotonTargets.MasterClient, transform.position + Vector3.up, level);
        }

        HideCrown();

        if (animator == null && body != null)
        {
            animator = body.GetComponentInChildren<Animator>();
        }

        if (animator != null)
        {
            animator.Stop();
            animator.enabled = false;
        }

        if (!isDead)
        {
            if (IsFemale())
            {
                SoundManager.PlaySoundAt(GameSound.Gameplay_Player_DieFemale, transform.position, 10f);
            }
            else
            {
                SoundManager.PlaySoundAt(GameSound.Gameplay_Player_Die, transform.position, 10f);
            }
            // Ragdoll launch speed comes from recent damage. InverseLerp(0,0.8,avgDmg) is clamped
            // to between 0.1 and 1 and then maps speed from 0.5 to 15. Example: avgDmg 0.4 gives
            // 0.5, so speed 7.75. avgDmg 0 is clamped to 0.1, so speed 1.95.
            DropRagdoll(direction.normalized * Mathf.Lerp(0.5f, 15f, Mathf.Clamp(Mathf.InverseLerp(0, 0.8f, damage), 0.1f, 1f)));

            GetComponentInChildren<Drones>().KillDrones();
            DieStuff(true);

            if (this is AIPlayer)
            {
                ((AIPlayer) this).DoDie();
            }
        }

        isDead = true;

        if (fireEffect != null)
        {
            fireEffect.StopEffect();
            fireEffect.StopSpecial();
            fireEffect.enabled = false;
        }

        // Passing true clears the flame and tar particles immediately instead of letting them
        // fade.
        activeLastingEffects.Clear();
        UpdateLastingEffects(true);

        Hide();

        // Only the local human player gets the screen cover and the match end after 3 seconds.
        if (photonView.isMine && AiPhotonViewId() < 0)
        {
            UIManager.Instance().CoverScreen();
            StartCoroutine(WaitThenEndGame(3));
        }

        MatchManager.Instance().RemoveNetworkedPlayer(this);
    }

    private IEnumerator WaitThenEndGame(float waitTime)
    {
        SoundManager.PlaySound2D(GameSound.Gameplay_MatchEnd);

        UIManager.Instance().HideGameplayUI();
        
        yield return new WaitForSeconds(waitTime);

        MatchManager.Instance().EndMatch();
    }

    /// <summary>
    /// Uses unscaled delta time because the time scale it drives toward zero would otherwise stall
    /// the lerp.
    /// </summary>
    private IEnumerator SlowTimeScaleThenEnd()
    {
        UIManager.Instance().HideGameplayUI();

        while (Time.timeScale != 0)
        {
            Time.timeScale = Mathf.Lerp(Time.timeScale, 0, 5f * Time.unscaledDeltaTime);

            yield return new WaitForEndOfFrame();
        }
    }

    protected virtual void DieStuff(bool destroy = false)
    {
        AnimTransition(AnimationState.IDLE);

        if (fireEffect != null)
        {
            fireEffect.StopAllCoroutines();
        }
    }

    /// <summary>
    /// Owner asks the master client for a spawn point. GuaranteeSpawn is the fallback if no answer
    /// arrives.
    /// </summary>
    public void RequestSpawn()
    {
        if (photonView.isMine && !hasSpawned)
        {
            Arena.Current().photonView.RPC("RequestSpawn", PhotonTargets.MasterClient, photonView.viewID);
            PhotonNetwork.SendOutgoingCommands();
            StartCoroutine(GuaranteeSpawn());
        }
    }

    /// <summary>
    /// After 7 seconds without a spawn, this client makes itself master client and spawns at a
    /// random arena point. If the arena returns no point, it keeps the stored nextSpawnPosition.
    /// </summary>
    private IEnumerator GuaranteeSpawn()
    {
        yield return new WaitForSeconds(7);

        if (!hasSpawned)
        {
            PhotonNetwork.SetMasterClient(PhotonNetwork.player);

            SpawnPoint point = Arena.Current().RandomSpawnPoint();
            if (point != null)
            {
                nextSpawnPosition = new Vector3(point.transform.position.x, 0, point.transform.position.z);
                nextSpawnRotation = point.Rotation();
            }

            Spawn();
        }
    }

    /// <summary>
    /// One entry per effect type and shooter. ApplyLastingEffect refreshes an existing entry
    /// instead of adding a duplicate.
    /// </summary>
    public class LastingEffect
    {
        public FireEffect.LastingEffectType effectType;
        public int shooterId;
        public int shooterAiPhotonViewId;
        public float timeRemaining;
    }

    /// <summary>
    /// Seconds a fire or tar effect lasts after its latest hit.
    /// </summary>
    public static float lastingDuration_fire = 3f;
    public static float lastingDuration_tar = 3f;

    /// <summary>
    /// For fire and tar, a hit from the same shooter resets the existing timer, while another
    /// shooter adds a separate entry that stacks. Health drain types only play visuals. Unknown
    /// types return without refreshing visuals.
    /// </summary>
    [PunRPC]
    protected void ApplyLastingEffect(int lastingEffect, int shooterId, int shooterAiPhotonViewId)
    {
        FireEffect.LastingEffectType let = (FireEffect.LastingEffectType)lastingEffect;
        switch (let)
        {
            case FireEffect.LastingEffectType.FIRE:
            case FireEffect.LastingEffectType.TAR:
                foreach (LastingEffect effect in activeLastingEffects)
                {
                    if (effect.effectType == let && effect.shooterId == shooterId)
                    {
                        if (let == FireEffect.LastingEffectType.FIRE)
                        {
                            effect.timeRemaining = lastingDuration_fire;
                        }
                        else
                        {
                            effect.timeRemaining = lastingDuration_tar;
                        }
                        return;
                    }
                }

                LastingEffect newEffect = new LastingEffect();
                newEffect.effectType = let;
                if (let == FireEffect.LastingEffectType.FIRE)
                {
                    newEffect.timeRemaining = lastingDuration_fire;
                }
                else
                {
                    newEffect.timeRemaining = lastingDuration_tar;
                }
                newEffect.shooterId = shooterId;
                newEffect.shooterAiPhotonViewId = shooterAiPhotonViewId;
                activeLastingEffects.Add(newEffect);
                break;
            case FireEffect.LastingEffectType.HEALTH_DRAIN_GIVE:
                // Defaults to level 1 when the player has no drain perk. Level 3 uses the third
                // effect and level 2 the second. Any other level, or a missing higher effect,
                // falls back to the first.
                int drainLevel = 1;
                if (activePerks.ContainsKey(PerkType.WEAPON_HEALTH_DRAIN))
                {
                    drainLevel = activePerks[PerkType.WEAPON_HEALTH_DRAIN];
                }

                if (drainLevel == 3 && healthDrainEffect_give_3 != null)
                {
                    foreach (var p in healthDrainEffect_give_3.GetComponentsInChildren<ParticleSystem>())
                    {
                        p.Play();
                    }

                    foreach (var a in healthDrainEffect_give_3.GetComponentsInChildren<AudioSource>())
                    {
                        a.volume = 0.5f;
                        a.Play();
                    }
                }
                else if (drainLevel == 2 && healthDrainEffect_give_2 != null)
                {
                    foreach (var p in healthDrainEffect_give_2.GetComponentsInChildren<ParticleSystem>())
                    {
                        p.Play();
                    }

                    foreach (var a in healthDrainEffect_give_2.GetComponentsInChildren<AudioSource>())
                    {
                        a.volume = 0.5f;
                        a.Play();
                    }
                }
                else if (healthDrainEffect_give_1 != null)
                {
                    foreach (var p in healthDrainEffect_give_1.GetComponentsInChildren<ParticleSystem>())
                    {
                        p.Play();
                    }

                    foreach (var a in healthDrainEffect_give_1.GetComponentsInChildren<AudioSource>())
                    {
                        a.volume = 0.5f;
                        a.Play();
                    }
                }

                break;
            case FireEffect.LastingEffectType.HEALTH_DRAIN_TAKE:
                if (healthDrainEffect_take != null)
                {
                    foreach (var p in healthDrainEffect_take.GetComponentsInChildren<ParticleSystem>())
                    {
                        p.Play();
                    }

                    foreach (var a in healthDrainEffect_take.GetComponentsInChildren<AudioSource>())
                    {
                        a.volume = 0.5f;
                        a.Play();
                    }
                }

                break;
            default:
                return;
        }

        UpdateLastingEffects();
    }

    /// <summary>
    /// Removes the first fire or tar entry matching type and shooter, then refreshes visuals. Other
    /// types are ignored.
    /// </summary>
    [PunRPC]
    protected void RemoveLastingEffect(int lastingEffect, int shooterId)
    {
        FireEffect.LastingEffectType let = (FireEffect.LastingEffectType)lastingEffect;
        switch (let)
        {
            case FireEffect.LastingEffectType.FIRE:
            case FireEffect.LastingEffectType.TAR:
                LastingEffect e = null;

                foreach (LastingEffect effect in activeLastingEffects)
                {
                    if (effect.effectType == let && effect.shooterId == shooterId)
                    {
                        e = effect;
                        break;
                    }
                }

                if (e != null)
                {
                    activeLastingEffects.Remove(e);
                }
                break;
            default:
                return;
        }

        UpdateLastingEffects();
    }

    /// <summary>
    /// Works out whether any fire or tar entry is active and starts or stops the matching visuals.
    /// clearParticles wipes particles at once instead of letting them die out.
    /// </summary>
    private void UpdateLastingEffects(bool clearParticles = false)
    {
        bool fire = false;
        bool tar = false;

        foreach (LastingEffect le in activeLastingEffects)
        {
            switch (le.effectType)
            {
                case FireEffect.LastingEffectType.FIRE:
                    fire = true;
                    break;
                case FireEffect.LastingEffectType.TAR:
                    tar = true;
                    break;
                default:
                    break;
            }
        }

        if (flameEffect != null)
        {
            if (fire)
            {
                foreach (Job job in flameAudioJobs)
                {
                    job.Kill();
                }
                flameAudioJobs.Clear();

                foreach (ParticleSystem p in flameEffect.GetComponentsInChildren<ParticleSystem>())
                {
                    p.Play();
                }

                foreach (AudioSource a in flameEffect.GetComponentsInChildren<AudioSource>())
                {
                    a.volume = 0.5f;
                    a.Play();
                }
                
            }
            else
            {
                foreach (ParticleSystem p in flameEffect.GetComponentsInChildren<ParticleSystem>())
                {
                    StartCoroutine(StopParticleSystem(p, clearParticles));
                }

                // New audio fades are queued only when none are pending, so repeated calls while
                // the effect is off do not stack fades on the same source.
                if (flameAudioJobs.Count == 0)
                {
                    foreach (AudioSource a in flameEffect.GetComponentsInChildren<AudioSource>())
                    {
                        flameAudioJobs.Add(new Job(StopAudioSource(a)));
                    }
                }
            }
        }

        if (tarEffect != null)
        {
            if (tar)
            {
                foreach (Job job in tarAudioJobs)
                {
                    job.Kill();
                }
                tarAudioJobs.Clear();

                foreach (ParticleSystem p in tarEffect.GetComponentsInChildren<ParticleSystem>())
                {
                    p.Play();
                }

                foreach (AudioSource a in tarEffect.GetComponentsInChildren<AudioSource>())
                {
                    a.volume = 0.5f;
                    a.Play();
                }
            }
            else
            {
                foreach (ParticleSystem p in tarEffect.GetComponentsInChildren<ParticleSystem>())
                {
                    StartCoroutine(StopParticleSystem(p, clearParticles));
                }

                if (tarAudioJobs.Count == 0)
                {
                    foreach (var a in tarEffect.GetComponentsInChildren<AudioSource>())
                    {
                        tarAudioJobs.Add(new Job(StopAudioSource(a)));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps calling Stop each frame until the system reports it is no longer playing.
    /// </summary>
    private IEnumerator StopParticleSystem(ParticleSystem p, bool clearParticles)
    {
        p.Stop();
        if (clearParticles)
        {
            p.Clear();
        }
        while (p.isPlaying)
        {
            p.Stop();

            if (clearParticles)
            {
                p.Clear();
            }
            yield return new WaitForEndOfFrame();
        }
    }

    /// <summary>
    /// Only the owner of this player applies the heal, then broadcasts the drain-give visual to all
    /// clients.
    /// </summary>
    [PunRPC]
    protected void GiveHealth(float amount)
    {
        if (!photonView.isMine)
        {
            return;
        }

        if (!isDead && amount > 0)
        {
            // The lower clamp bound is the current health, so healing never lowers it. Example:
            // health 0.8, max 1, amount 0.5 gives 1.0.
            health = Mathf.Clamp(health + amount, health, maxHealth);

            photonView.RPC("ApplyLastingEffect", PhotonTargets.All, (int)FireEffect.LastingEffectType.HEALTH_DRAIN_GIVE, -1, -1);
        }
    }

    /// <summary>
    /// For the local human player, adds one to the coins counter shown on the match-over menu for
    /// each call.
    /// </summary>
    [PunRPC]
    protected void GiveCoins(int numCoins)
    {
        if (photonView.isMine && AiPhotonViewId() < 0)
        {
            MenuMatchOverMP.coinsCollected += 1;
        }
    }

    /// <summary>
    /// Local heal with the same clamp as GiveHealth but without broadcasting an effect.
    /// </summary>
    public void AddHealth(float amount)
    {
        if (!isDead && amount > 0)
        {
            health = Mathf.Clamp(health + amount, health, maxHealth);
        }
    }

    /// <summary>
    /// Only the owner processes hits. It applies armor, starts lasting effects on all clients and
    /// subtracts health. At zero health it broadcasts Die and reports the kill. For drain hits it
    /// sends health back to the shooter.
    /// </summary>
    [PunRPC]
    protected virtual void HitCheck(float damage, Vector3 hitPosition, Vector3 hitDirection, int shooterId, int shooterAiPhotonViewId, double hitTime, double timeStamp, int lastingEffectMask = 0)
    {
        if (!photonView.isMine || isDead)
        {
            return;
        }

        lastHitDirection = hitDirection;

        // Accumulates the raw damage before armor. Update decays it, and Die uses it for ragdoll
        // force.
        avgDmg += damage;

        // A missing armor perk counts as level 0.
        int armorLevel = activePerks.ContainsKey(PerkType.PLAYER_ARMOR) ? activePerks[PerkType.PLAYER_ARMOR] : 0;
        // Bit LASER of the mask marks laser damage, which PerkManager may resist differently.
        // Example: a resistance of 0.25 leaves 75% of the damage.
        bool isLaser = !((lastingEffectMask & (1 << (int)FireEffect.LastingEffectType.LASER)) == 0);
        float dmgResistance = PerkManager.ArmorDamageResistance(armorLevel, isLaser);
        damage *= 1 - dmgResistance;

        if (photonView.isMine && AiPhotonViewId() < 0)
        {
            UIManager.Instance().ShakeCamera(0.5f, 0.3f);
        }

        if (body != null)
        {
            // The body always receives a fixed 100, whatever the actual damage.
            body.TakeDamage(100f, hitDirection);
        }

        // Each set bit i below COUNT starts the lasting effect of type i on all clients. Example:
        // mask 0b101 applies types 0 and 2.
        for (int i = 0; i < (int)FireEffect.LastingEffectType.COUNT; i++)
        {
            if ((lastingEffectMask & (1 << i)) != 0)
            {
                photonView.RPC("ApplyLastingEffect", PhotonTargets.All, i, shooterId, shooterAiPhotonViewId);
            }
        }

        health -= damage;
        lastHitTime = Time.time;
        // On death, health is pinned to 0 before Die is broadcast, so streamed health never goes
        // negative.
        if (health <= 0)
        {
            health = 0;
            photonView.RPC("Die", PhotonTargets.All, lastHitDirection, avgDmg);

            // whom do we report the kill to?
            PhotonView shooterPhotonView = PhotonView.Find(shooterId);

            if (shooterPhotonView != null && MatchManager.Instance() != null)
            {
                // The killer is the master client when the shooter is an AI, otherwise the owner
                // of the shooter's view. The victim is resolved the same way from this player's
                // own id.
                MatchManager.Instance().photonView.RPC("ReportKill", PhotonTargets.All,
                    (shooterAiPhotonViewId >= 0 ? PhotonNetwork.masterClient : shooterPhotonView.owner), shooterAiPhotonViewId,
                    AiPhotonViewId() < 0 ? photonView.owner : PhotonNetwork.masterClient, AiPhotonViewId(), (int)KillType.STANDARD);
            }
        }

        if ((lastingEffectMask & (1 << (int)FireEffect.LastingEffectType.HEALTH_DRAIN_TAKE)) != 0)
        {
            // health is drained
        
            // give back health to the shooter
            PhotonView shooterPhotonView = PhotonView.Find(shooterId);

            if (shooterPhotonView != null)
            {
                NetworkedPlayer shooterScript = shooterPhotonView.GetComponent<NetworkedPlayer>();
                if (shooterScript != null)
                {
                    // The heal amount uses damage after armor. It is sent to whichever client owns
                    // the shooter, the master client for AI shooters, because GiveHealth acts only
                    // there.
                    shooterPhotonView.RPC("GiveHealth", (shooterAiPhotonViewId >= 0 ? PhotonNetwork.masterClient : shooterPhotonView.owner), PerkManager.HealthDrainAmount(this, shooterScript, damage));
                }
            }
        }

        // Flushes all RPCs queued above right away, so hit effects and deaths are not held until
        // the next send tick.
        PhotonNetwork.SendOutgoingCommands();
    }

    [PunRPC]
    protected void PlayHealthStealSound()
    {
        SoundManager.PlaySoundAt(GameSound.Gameplay_Impact_HealthDrain, transform.position, 0.7f);
    }

    [PunRPC]
    protected void DoShieldHit(Vector3 position)
    {
    }

    [PunRPC]
    protected void DoHealthRegen(Vector3 position)
    {
        if (healthParticles != null)
        {
            healthParticles.Play();
        }
        SoundManager.PlaySoundAt(GameSound.Gameplay_HealthRegen, position);
    }

    /// <summary>
    /// Also swaps in the shooting head, and StopFireEffect swaps back, so the head shows the firing
    /// state.
    /// </summary>
    [PunRPC]
    protected void StartFireEffect()
    {
        fireEffect.StartEffect();
        if (body != null)
        {
            body.ShowShootingHead();
        }
    }

    [PunRPC]
    protected void StopFireEffect()
    {
        fireEffect.StopEffect();
        if (body != null)
        {
            body.ShowNormalHead();
        }
    }
    
    private IEnumerator WaitAndSpawn(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        Spawn();
    }

    /// <summary>
    /// Moves the body into a fresh ragdoll at the player's position, launched with the given
    /// velocity.
    /// </summary>
    protected void DropRagdoll(Vector3 velocity)
    {
        if (body == null)
        {
            return;
        }

        GameObject ragdoll = PrefabFactory.Instance().CreateRagdoll();

        ragdoll.transform.position = transform.position;
        ragdoll.transform.rotation = transform.rotation;

        body.Ragdollify(ragdoll.transform, velocity);

        // Ragdolls of remote players and AI players are removed after 4 to 5 seconds. The local
        // human player's ragdoll is kept.
        if (!photonView.isMine || AiPhotonViewId() >= 0)
        {
            Destroy(ragdoll, UnityEngine.Random.Range(4.0f, 5.0f));
        }
    }

    private Vector3 syncedPosition = Vector3.zero;
    protected Quaternion syncedBodyRotation = Quaternion.identity;

    private bool isInitialized = false;

    /// <summary>
    /// Owner writes and others read. The order of the four SendNext calls must match the four
    /// ReceiveNext calls exactly: position, rotation, health, death flag.
    /// </summary>
    protected void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.isWriting)
        {
            syncedPosition = transform.position;

            syncedBodyRotation = (body == null || body.bodyPivot == null ? Quaternion.identity : body.bodyPivot.rotation);

            stream.SendNext(syncedPosition);
            stream.SendNext(syncedBodyRotation);

            stream.SendNext(health);
            stream.SendNext(isDead);
        }
        else
        {
            syncedPosition = (Vector3) stream.ReceiveNext();
            syncedBodyRotation = (Quaternion) stream.ReceiveNext();

            health = (float) stream.ReceiveNext();
            isDead = (bool) stream.ReceiveNext();

            // The first received update snaps the position, so a new remote copy does not glide in
            // from its spawn point at y = -100.
            if (!isInitialized)
            {
                transform.position = syncedPosition;

                isInitialized = true;
            }
        }
    }

    protected enum AnimationState
    {
        IDLE,
        IDLE_SHOOT,
        WALK_LEFT_SHOOT,
        WALK_RIGHT_SHOOT,
        WALK_FORWARD_SHOOT,
        WALK_BACKWARD_SHOOT,
        RUN
    }

    private AnimationState animationState;

    /// <summary>
    /// Sets up the mines layer mask and default scale. DontDestroyOnLoad keeps the player across
    /// scene loads. The owner expects an object named MainCameraTarget with a FollowPlayer
    /// component.
    /// </summary>
    protected virtual void Awake()
    {
        minesLayerMask = 1 << LayerMask.NameToLayer("Mines");

        defaultLocalScale = transform.localScale;

        DontDestroyOnLoad(gameObject);

        if (photonView.isMine)
        {
            GameObject.Find("MainCameraTarget").GetComponent<FollowPlayer>().SetPlayer(this);
        }
    }

    #region Lasting Effects

    /// <summary>
    /// Owner-only per-frame tick of fire and tar. Fire deals dps_fire per second: 0.05 over a full
    /// 3 seconds is 0.15 health per shooter. Each tar entry multiplies speed by 0.6, so two give
    /// 0.36. Expired entries are removed on all clients through RPC.
    /// </summary>
    protected void DoLastingEffects()
    {
        speedMultiplier = 1;

        List<LastingEffect> toRemove = new List<LastingEffect>();
        foreach (LastingEffect effect in activeLastingEffects)
        {
            bool die = false;
            switch (effect.effectType)
            {
                case FireEffect.LastingEffectType.FIRE:
                    effect.timeRemaining -= Time.deltaTime;
                    if (effect.timeRemaining <= 0)
                    {
                        toRemove.Add(effect);
                    }
                    else
                    {
                        lastHitTime = Time.time;

                        health -= dps_fire * Time.deltaTime;
                        if (health <= 0)
                        {
                            die = true;
                        }
                    }
                    break;
                case FireEffect.LastingEffectType.TAR:
                    effect.timeRemaining -= Time.deltaTime;
                    if (effect.timeRemaining <= 0)
                    {
                        toRemove.Add(effect);
                    }
                    else
                    {
                        speedMultiplier *= speedmul_tar;
                    }
                    break;
                default:
                    break;
            }
            // A fire death reports the kill to that effect's shooter and clears all effects. AI
            // victims are reported with kill type ANGRY_DUDE. The early return skips the removal
            // loop for this frame.
            if (die)
            {
                health = 0;
                photonView.RPC("Die", PhotonTargets.All, lastHitDirection, avgDmg);

                // whom do we report the kill to?
                PhotonView shooterPhotonView = PhotonView.Find(effect.shooterId);

                if (shooterPhotonView != null && MatchManager.Instance() != null)
                {
                    MatchManager.Instance().photonView.RPC("ReportKill", PhotonTargets.All,
                        (effect.shooterAiPhotonViewId >= 0 ? PhotonNetwork.masterClient : shooterPhotonView.owner), effect.shooterAiPhotonViewId,
                        AiPhotonViewId() < 0 ? photonView.owner : PhotonNetwork.masterClient, AiPhotonViewId(), (this is AIPlayer ? (int) KillType.ANGRY_DUDE : (int) KillType.STANDARD));
                }

                photonView.RPC("ClearLastingEffects", PhotonTargets.All);
                PhotonNetwork.SendOutgoingCommands();
                return;
            }
        }
        foreach (LastingEffect effect in toRemove)
        {
            photonView.RPC("RemoveLastingEffect", PhotonTargets.All, (int)effect.effectType, effect.shooterId);
        }
        PhotonNetwork.SendOutgoingCommands();
    }

    public static float dps_fire = 0.05f;

    public static float speedmul_tar = 0.6f;
    #endregion

    /// <summary>
    /// Empties the effect list on each receiving client and stops the flame and tar visuals.
    /// </summary>
    [PunRPC]
    protected void ClearLastingEffects()
    {
        activeLastingEffects.Clear();
        UpdateLastingEffects();
    }

    /// <summary>
    /// The leader check runs even when the player is dead, but it acts only when the static leader
    /// values change. The owner simulates, while remote copies interpolate. Posing and arm aiming
    /// run on all clients.
    /// </summary>
    protected virtual void Update()
    {
        if (leaderPhotonPlayer != leaderPhotonPlayer_last || leaderAiPhotonViewId != leaderAiPhotonViewId_last)
        {
            if (leaderAiPhotonViewId == AiPhotonViewId() && photonView.owner == leaderPhotonPlayer)
            {
                ShowCrown();

                if (body != null)
                {
                    body.AimUp();
                }
            }
            else
            {
                HideCrown();

                if (body != null)
                {
                    body.AimDown();
                }
            }

            leaderPhotonPlayer_last = leaderPhotonPlayer;
            leaderAiPhotonViewId_last = leaderAiPhotonViewId;
        }

        if (!IsAlive())
        {
            return;
        }

        if (photonView.isMine)
        {
            // Example: an avgDmg of 0.4 decays back to 0 in 2 seconds at 0.2 per second.
            avgDmg = Mathf.MoveTowards(avgDmg, 0, dmgFalloff * Time.deltaTime);

            DoLastingEffects();

            RegenHealth();

            InputMovement();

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
    /// Needs the mines perk and a MineDropper child, which is found lazily. Aims 1.25 units ahead,
    /// snapped onto the navmesh and cut short by a navmesh raycast if blocked. Skips the drop when
    /// another mine is within radius 2, triggers included. Waits 1 second after a drop and 0.5
    /// seconds after a skip.
    /// </summary>
    protected void DropMines()
    {
        if (!dropMines || body == null || body.bodyPivot == null)
        {
            return;
        }

        if (mineDropTransform == null)
        {
            MineDropper dropper = GetComponentInChildren<MineDropper>();
            if (dropper != null)
            {
                mineDropTransform = dropper.dropperTransform;
            }
        }

        if (mineDropTransform == null)
        {
            return;
        }

        if (Time.time > nextMineDropTime)
        {
            Vector3 dropPos = transform.position + mineDropTransform.forward * 1.25f;
            
            UnityEngine.AI.NavMeshHit navMeshHit0, navMeshHit1;
            if (UnityEngine.AI.NavMesh.SamplePosition(dropPos, out navMeshHit0, Mathf.Infinity, -1))
            {
                dropPos = navMeshHit0.position;
                
                if (UnityEngine.AI.NavMesh.Raycast(transform.position, dropPos, out navMeshHit1, -1))
                {
                    dropPos = navMeshHit1.position;
                }

                if (!Physics.CheckSphere(dropPos, 2f, minesLayerMask, QueryTriggerInteraction.Collide))
                {
                    Mine mine = PhotonNetwork.Instantiate("Prefabs/Soldiers/Mine",
                        mineDropTransform.position,
                        mineDropTransform.rotation, 0).GetComponent<Mine>();

                    mine.Setup(this, dropPos);
                    mine.StartTimer(6f);
                    nextMineDropTime = Time.time + 1f;
                }
                else
                {
                    nextMineDropTime = Time.time + 0.5f;
                }
            }
            else
            {
                nextMineDropTime = Time.time + 0.5f;
            }
        }
    }

    /// <summary>
    /// Raises the weapon when an obstacle is within 1.52 units in front of the right arm, and
    /// lowers it otherwise. This runs each frame, after the crown logic in Update has also set the
    /// aim.
    /// </summary>
    protected void AimUpOrDown()
    {
        if (rightArmTransform == null || body == null || body.bodyPivot == null)
        {
            return;
        }

        if (aimUpMask == 0)
        {
            aimUpMask = 1 << LayerMask.NameToLayer("Obstacles");
        }

        if (Physics.Raycast(rightArmTransform.position, body.bodyPivot.transform.forward, 1.52f, aimUpMask))
        {
            aimingUp = true;
            body.AimUp();
        }
        else
        {
            aimingUp = false;
            body.AimDown();
        }
    }

    private bool isHidden;

    /// <summary>
    /// Show and Hide toggle every renderer and collider under the player, inactive children
    /// included, together with the health bar.
    /// </summary>
    protected void Hide()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.enabled = false;
        }

        foreach (Collider c in GetComponentsInChildren<Collider>(true))
        {
            c.enabled = false;
        }

        healthBar.Hide();
    }

    protected void Show()
    {
        foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
        {
            r.enabled = true;
        }

        foreach (Collider c in GetComponentsInChildren<Collider>(true))
        {
            c.enabled = true;
        }

        healthBar.Show();
    }

	/// <summary>
	/// Adds health only after initialRegenWait seconds without a hit or a frame of fire damage, and
	/// never above maxHealth.
	/// </summary>
	protected void RegenHealth()
	{
        if (Time.time > lastHitTime + initialRegenWait && health < maxHealth)
        {
            health = Mathf.Clamp(health + healthRegenSpeed*Time.deltaTime, 0, maxHealth);
        }
	}

    /// <summary>
    /// Derives movement from the position change since last frame rather than from input, so it
    /// works for both owner and remote copies. It then picks the animation and turns the legs
    /// toward the chosen direction.
    /// </summary>
    protected virtual void PosePlayer()
    {
        Vector3 delta = transform.position - lastPos;
        delta.y = 0;

        // Moves under 0.01 units per frame count as standing still, which stops jitter from
        // triggering walk animations.
        if (delta.magnitude < 0.01f)
        {
            delta = Vector3.zero;
        }

        // Smooths the direction by moving 20% of the way toward the new delta each frame.
        moveDirection = Vector3.Lerp(moveDirection, delta, 0.2f);
        
        if (body != null && body.headPivot != null)
        {
            body.headPivot.localRotation = Quaternion.identity;
        }

        if (delta != Vector3.zero)
        {
            if (body != null && body.bodyPivot != null)
            {
                targetLegDirection = ComputeLegDirection(moveDirection, body.bodyPivot.forward);
            }
        }
        else
        {
            if (fireEffect.IsPlaying())
            {
                AnimTransition(AnimationState.IDLE_SHOOT);
            }
            else
            {
                AnimTransition(AnimationState.IDLE);
            }

            if (body != null && body.bodyPivot != null)
            {
                targetLegDirection = body.bodyPivot.forward;
            }
        }

        if (body != null && body.legsPivot != null)
        {
            body.legsPivot.forward =
                Vector3.MoveTowards(body.legsPivot.forward, targetLegDirection, 40f*Time.deltaTime);
        }

        lastPos = transform.position;
    }

    /// <summary>
    /// Picks the leg direction and animation from the signed angle between move and aim. Cross(up,
    /// facing) points to the aim's right, so moving right of the aim gives a positive angle.
    /// Example: aiming north and moving east gives +90, a right strafe with the legs turned back to
    /// north.
    /// </summary>
    protected Vector3 ComputeLegDirection(Vector3 moveVec, Vector3 aimVec)
    {
        Vector3 facing = aimVec;

        Vector3 perpFacing = Vector3.Cross(Vector3.up, facing);

        Vector3 dir = moveVec;

        float angle = Vector3.Angle(dir, facing);

        float sign = Mathf.Sign(Vector3.Dot(dir, perpFacing));
        float signedAngle = sign * angle;

        // Within 45 degrees of the aim counts as moving forward. The legs follow the move
        // direction, walking if shooting and running if not.
        if (signedAngle >= -45.0f && signedAngle < 45.0f)
        {
            if (fireEffect.IsPlaying())
            {
                AnimTransition(AnimationState.WALK_FORWARD_SHOOT);
            }
            else
            {
                AnimTransition(AnimationState.RUN);
            }

            return moveVec;
        }

        if (fireEffect.IsPlaying())
        {
            // While shooting, side and backward moves rotate or reverse the legs so they keep
            // facing the aim. When not shooting, these cases fall through to RUN with the legs
            // along the move.
            if (signedAngle >= 45.0f && signedAngle <= 135.0f)
            {
                AnimTransition(AnimationState.WALK_RIGHT_SHOOT);
                return Quaternion.Euler(new Vector3(0.0f, -90.0f, 0.0f))*moveVec;
            }
            else if (signedAngle > 135.0f || signedAngle < -135.0f)
            {
                AnimTransition(AnimationState.WALK_BACKWARD_SHOOT);
                return -moveVec;
            }
            else if (signedAngle < -45.0f && signedAngle >= -135.0f)
            {
                AnimTransition(AnimationState.WALK_LEFT_SHOOT);
                return Quaternion.Euler(new Vector3(0.0f, 90.0f, 0.0f))*moveVec;
            }
        }

        AnimTransition(AnimationState.RUN);
        return moveVec;
    }

	/// <summary>
	/// Re-fires the trigger for the current state, bypassing both the same-state check and the
	/// throttle.
	/// </summary>
	public void ResumeAnimations()
	{
		AnimTransition(animationState, true);
	}

    private float lastStateChange = 0f;
    private Animator animator;
    
    /// <summary>
    /// Sets the animator trigger for a new state. Unless forced, repeats of the same state are
    /// ignored and changes within tickRate (0.1 s) of the last one are dropped. A dropped change is
    /// retried only on the next call.
    /// </summary>
    protected void AnimTransition(AnimationState state, bool force = false)
    {
        if (animationState == state && !force)
        {
            return;
        }

        if (Time.time - lastStateChange < tickRate && !force)
        {
            return;
        }

        // Unlike applyPerk, this looks for the Animator on the body itself, not its children.
        if (animator == null && body != null)
        {
            animator = body.GetComponent<Animator>();
        }

        switch (state)
        {
            case AnimationState.IDLE:
				animator.SetTrigger("idle");
                break;
            case AnimationState.IDLE_SHOOT:
				animator.SetTrigger("idleShoot");
                break;
            case AnimationState.WALK_FORWARD_SHOOT:
				animator.SetTrigger("walk");
                break;
            case AnimationState.WALK_BACKWARD_SHOOT:
				animator.SetTrigger("walk");
                break;
            case AnimationState.WALK_LEFT_SHOOT:
				animator.SetTrigger("walkLeft");
                break;
            case AnimationState.WALK_RIGHT_SHOOT:
				animator.SetTrigger("walkRight");
                break;
            case AnimationState.RUN:
				animator.SetTrigger("run");
                break;
            default:
                break;
        }

        animationState = state;
        lastStateChange = Time.time;
    }

    protected float nextFire;
    protected const double inputDelay = 0.2;
    protected const double tickRate = 0.1;
    protected float lastUpdate;
    protected float lastAim;
    protected const float aimSmoothTime = 0.5f;
    private Vector3 delayedFire = Vector3.zero;
    private UnityEngine.AI.NavMeshHit navMeshHit0;
    private UnityEngine.AI.NavMeshHit navMeshHit1;

    /// <summary>
    /// Owner-side input for one frame. It handles the special key, the aim stick (rotation, fire
    /// effect, indicator) and the keyboard plus move stick. It clamps the next position to the
    /// navmesh and applies the body rotation.
    /// </summary>
    private void InputMovement()
    {
        // The special key and the Z key each end this frame's input early, so the player neither
        // moves nor aims on that frame.
        if (Input.GetKeyDown(KeyCode.X))
        {
            photonView.RPC("DoSpecial", PhotonTargets.All);
            return;
        }

        if (Input.GetKeyDown(KeyCode.Z))
		{
			return;
		}

        // A non-zero attack vector starts the fire effect on all clients once and turns the body
        // toward it at a Slerp rate of 15 per second.
        Vector2 fireInput = InputManager.AttackInput();
        if (fireInput != Vector2.zero)
        {
            if (!fireEffect.IsPlaying())
            {
                photonView.RPC("StartFireEffect", PhotonTargets.All);
            }

            if (body != null && body.bodyPivot != null)
            {
                body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, Quaternion.LookRotation(new Vector3(fireInput.x, 0, fireInput.y), Vector3.up), 15f * Time.deltaTime);
            }

            // At most every 0.15 seconds lastAim is refreshed, which keeps the body rotation
            // favoured for 0.5 seconds below.
            if (Time.time > nextFire)
            {
                nextFire = Time.time + 0.15f;
                delayedFire = Vector3.zero;
                lastAim = Time.time;
            }

            attackOffset = new Vector3(fireInput.x, 0, fireInput.y).normalized;
        }
        else
        {
            if (fireEffect.IsPlaying())
            {
                photonView.RPC("StopFireEffect", PhotonTargets.All);
                attackOffset = Vector3.zero;
            }
        }

        Vector3 displacement = Vector3.zero;

        // keyboard
        if (Input.GetKey(KeyCode.W))
        {
            displacement += Vector3.forward;
        }
        if (Input.GetKey(KeyCode.S))
        {
            displacement += Vector3.back;
        }
        if (Input.GetKey(KeyCode.D))
        {
            displacement += Vector3.right;
        }
        if (Input.GetKey(KeyCode.A))
        {
            displacement += Vector3.left;
        }

        displacement.Normalize();

        Quaternion targetRotation = Quaternion.identity;

        bool hasAim = false;

        if (InputManager.MoveInput() != Vector2.zero)
        {
            Vector3 movement = new Vector3(InputManager.MoveInput().x, 0, InputManager.MoveInput().y);
            movement.Normalize();

            displacement += movement;
        }

        if (displacement != Vector3.zero)
        {
            moveOffset = displacement;
        }
        else
        {
            moveOffset = Vector3.zero;
        }
        
        if (fireInput == Vector2.zero)
        {
            aimIndicator.SetActive(false);
            aimIndicator.transform.localScale = aimIndicatorHiddenScale;
        }
        else
        {
            if (!aimIndicator.activeSelf)
            {
                anim.Play(drawAnim);
            }

            targetRotation = Quaternion.LookRotation(new Vector3(fireInput.x, 0, fireInput.y), Vector3.up);

            hasAim = true;

            if (body != null && body.bodyPivot != null)
            {
                body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, targetRotation, 15f * Time.deltaTime);
            }

            aimIndicator.SetActive(true);

            aimIndicator.transform.localScale = Vector3.MoveTowards(aimIndicator.transform.localScale,
                        aimIndicatorFullScale,
                        aimIndicatorScaleSpeed*Time.deltaTime);
        }

        // Walk speed while shooting, run speed otherwise.
        float walkSpeedSelected = fireEffect.IsPlaying() ? walkSpeed : runSpeed;

        lastUpdate = Time.time;

        // Example: run speed 3 with no tar, level 0 and no speed perk gives 3 units per second.
        Vector3 finalVelocity = displacement * walkSpeedSelected * speedMultiplier * sizeSpeedMultiplier *
            perkSpeedMultiplier * Time.deltaTime;

        Vector3 moveTarget = transform.position + finalVelocity;
        
        // Blends between the direction of travel and the current body rotation. The weight on the
        // current rotation is 0.9 within 0.5 seconds of aiming, 0.7 when standing still and 0.3
        // while moving. The result is used only when not aiming.
        Quaternion lookRotation = body != null && body.bodyPivot != null
            ? Quaternion.Lerp(displacement == Vector3.zero ? body.bodyPivot.rotation : Quaternion.LookRotation(finalVelocity.normalized, Vector3.up),
                body.bodyPivot.rotation, (Time.time < lastAim + 0.5f ? 0.9f : (displacement == Vector3.zero ? 0.7f : 0.3f))) : Quaternion.identity;

        // Snaps the target to the nearest navmesh point. More than 3 units away kills the player.
        // Between 0.8 and 3 units, a navmesh raycast stops the move at the first edge so it cannot
        // jump past walls. Closer targets snap directly.
        UnityEngine.AI.NavMesh.SamplePosition(moveTarget, out navMeshHit0, Mathf.Infinity, -1);

        if (navMeshHit0.distance > 3) // too far
        {
            photonView.RPC("Die", PhotonTargets.All, Vector3.zero, 0f);
            PhotonNetwork.SendOutgoingCommands();
            return;
        }
        else if (navMeshHit0.distance >= 0.8f)
        {
            bool hitObstacles = UnityEngine.AI.NavMesh.Raycast(transform.position, navMeshHit0.position, out navMeshHit1, -1);
            if (hitObstacles)
            {
                moveTarget = navMeshHit1.position;
            }
            else
            {
                moveTarget = navMeshHit0.position;
            }
        }
        else
        {
            moveTarget = navMeshHit0.position;
        }

        // Feeds the tutorial the distance moved this frame and the time spent shooting.
        if (tutorialManager != null)
        {
            tutorialManager.PlayerMoved(Vector3.Distance(transform.position, moveTarget));

            if (fireEffect.IsPlaying())
            {
                tutorialManager.PlayerShot(Time.deltaTime);
            }
        }

        transform.position = moveTarget;

        if (!hasAim && body != null && body.bodyPivot != null)
        {
            body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation, lookRotation, 7f*Time.deltaTime);
        }
    }
    
    /// <summary>
    /// Remote copies jump straight to the streamed position when more than 20 units off. Otherwise
    /// they close a 10×deltaTime fraction of the gap each frame, and the body rotation is eased the
    /// same way.
    /// </summary>
    protected void SyncedMovement()
    {
        if (this == null || transform == null)
        {
            return;
        }

        if (Vector3.Distance(transform.position, syncedPosition) > 20f)
        {
            transform.position = syncedPosition;
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position,
                syncedPosition,
                aimIndicatorScaleSpeed * Time.deltaTime);
        }

        if (body != null && body.bodyPivot != null)
        {
            body.bodyPivot.rotation = Quaternion.Slerp(body.bodyPivot.rotation,
                syncedBodyRotation,
                aimIndicatorScaleSpeed * Time.deltaTime);
        }
    }

    /// <summary>
    /// With maxCameraOffset 5, aiming alone offsets the camera 5 units toward the aim and moving
    /// alone 2.5 toward the move. Doing both gives 0.15 of the move offset plus 0.85 of the aim
    /// offset, about 0.375×move + 4.25×attack.
    /// </summary>
    public Vector3 CameraOffset()
    {
        if (moveOffset == Vector3.zero)
        {
            return attackOffset * maxCameraOffset;
        }
        if (attackOffset == Vector3.zero)
        {
            return moveOffset * maxCameraOffset * 0.5f;
        }
        
        return Vector3.Lerp(moveOffset * maxCameraOffset * 0.5f, attackOffset * maxCameraOffset, 0.85f);
    }

    [SerializeField] private float maxCameraOffset = 5f;
    
    public Vector3 AttackOffset()
    {
        return attackOffset;
    }

    private Vector3 moveOffset = Vector3.zero;
    private Vector3 attackOffset = Vector3.zero;

    /// <summary>
    /// Stops any pending audio fades and unregisters from MatchManager.
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (flameAudioJobs != null)
        {
            foreach (Job job in flameAudioJobs)
            {
                job.Kill();
            }
        }

        if (tarAudioJobs != null)
        {
            foreach (Job job in tarAudioJobs)
            {
                job.Kill();
            }
        }

        MatchManager.Instance().RemoveNetworkedPlayer(this);
    }

    private Job showCrownJob;

    /// <summary>
    /// Alive players outside the tutorial restart a 3-second delayed crown reveal, so repeated
    /// calls do not queue several reveals.
    /// </summary>
    public void ShowCrown()
    {
        if (!IsAlive() || TutorialManager.Current() != null)
        {
            return;
        }

        if (showCrownJob != null)
        {
            showCrownJob.Kill();
        }
        showCrownJob = new Job(DelayedShowCrown(3));
    }

    /// <summary>
    /// Clears topDog during the wait. It then shows the first crown whose priority matches, hiding
    /// earlier non-matching crowns with a poof if they were visible, and sets this player as
    /// topDog.
    /// </summary>
    private IEnumerator DelayedShowCrown(float waitTime)
    {
        PlayerIndicators.topDog = null;

        yield return new WaitForSeconds(waitTime);
        
        if (this == null || !IsAlive())
        {
            yield break;
        }

        foreach (var crown in GetComponentsInChildren<Crown>(true))
        {
            if (crown.priority == crownPriority)
            {
                crown.Show();
                if (crownEffect != null)
                {
                    crownEffect.transform.position = crown.Top();
                    crownPoofEffect.transform.position = crownEffect.transform.position;
                }
                ShowVisualEffect((int)VisualEffectType.CROWN_SHOW);
                break;
            }
            else if (crown.Hide())
            {
                ShowVisualEffect((int)VisualEffectType.CROWN_HIDE);
            }
        }

        PlayerIndicators.topDog = this;
    }

    /// <summary>
    /// Cancels any pending reveal and hides every crown, playing a poof for each one that was
    /// visible.
    /// </summary>
    public void HideCrown()
    {
        if (showCrownJob != null)
        {
            showCrownJob.Kill();
        }

        foreach (var crown in GetComponentsInChildren<Crown>(true))
        {
            if (crown.Hide())
            {
                ShowVisualEffect((int) VisualEffectType.CROWN_HIDE);
            }
        }
    }

    /// <summary>
    /// Resolves the target's view to its NetworkedPlayer, looking up the parent chain, and has the
    /// given drone fire at it. Unknown ids are ignored.
    /// </summary>
    [PunRPC]
    protected void DoDroneAttack(int targetViewId, int droneId)
    {
        PhotonView pv = PhotonView.Find(targetViewId);
        if (pv == null)
        {
            return;
        }

        NetworkedPlayer np = pv.GetComponentInParent<NetworkedPlayer>();
        if (np == null)
        {
            return;
        }

        GetComponentInChildren<Drones>().DoFireEffect(droneId, np);
    }

    /// <summary>
    /// Callable locally or as an RPC. Each case plays the first particle system under its effect
    /// object, and most cases also play a sound at the player or crown.
    /// </summary>
    [PunRPC]
    public void ShowVisualEffect(int visualEffectType)
    {
        switch ((VisualEffectType) visualEffectType)
        {
            case VisualEffectType.COIN_PICKUP:
                if (coinPickupEffect != null)
                {
                    coinPickupEffect.GetComponentInChildren<ParticleSystem>().Play();
                }
                SoundManager.PlaySoundAt(GameSound.Gameplay_Pickup_Coin, transform.position);
                break;
            case VisualEffectType.HEALTH_PICKUP:
                if (healthPickupEffect != null)
                {
                    healthPickupEffect.GetComponentInChildren<ParticleSystem>().Play();
                }
                SoundManager.PlaySoundAt(GameSound.Gameplay_Pickup_Health_Grab, transform.position);
                break;
            case VisualEffectType.LEVEL_UP:
                if (levelUpEffect != null)
                {
                    levelUpEffect.GetComponentInChildren<ParticleSystem>().Play();
                }
                break;
            case VisualEffectType.PERK_SELECT:
                if (perkSelectEffect != null)
                {
                    perkSelectEffect.GetComponentInChildren<ParticleSystem>().Play();
                }
                break;
            case VisualEffectType.XP_PICKUP:
                if (xpPickupEffect != null)
                {
                    xpPickupEffect.GetComponentInChildren<ParticleSystem>().Play();
                }
                SoundManager.PlaySoundAt(GameSound.Gameplay_Pickup_XP_Grab, transform.position);
                break;
            case VisualEffectType.CROWN_SHOW:
                if (crownEffect != null)
                {
                    crownEffect.GetComponentInChildren<ParticleSystem>().Play();
                    SoundManager.PlaySoundAt(GameSound.Gameplay_Crown_Shing, crownEffect.transform.position);
                }
                break;
            case VisualEffectType.CROWN_HIDE:
                if (crownPoofEffect != null)
                {
                    crownPoofEffect.GetComponentInChildren<ParticleSystem>().Play();
                    SoundManager.PlaySoundAt(GameSound.Gameplay_Crown_Poof, crownEffect.transform.position, 0.5f);
                }
                break;
            default:
                break;
        }
    }
}
