using UnityEngine;
using UnityEngine.AI;
using System.Collections;
using System.Collections.Generic;

public class Arena : Photon.PunBehaviour {
	[SerializeField]
	private SurfaceType defaultSurface;
    [SerializeField]
    protected SpawnPoint[] spawnPoints;
    [SerializeField]
    private PickupXP xpPickupPrefab;
    [SerializeField]
    private Color clearColor;
    [SerializeField]
    private PickupXpMagnet xpPickupMagnetPrefab;
    [SerializeField]
    private PickupXpMagnet coinMagnetPrefab;
    [SerializeField]
    private AIWanderLoop aiWanderLoop;

    private float nextSpawnTime;
    private const float spawnDelay = 3f;

    private List<PickupXP> xpPickups = new List<PickupXP>();
    private const int numXpPickups = 25; // kinda annoying this is static
    public static float pickupGroupingRadius = 5f; // how close things need to be to grouped up
    private const float pickupSpacing = 1.5f;
    
    protected bool xpSetUp = false;
    protected Vector3 xpOrigin;
    protected Vector3 xpBasisX;
    protected Vector3 xpBasisZ;
    protected float xpIncrAmtX;
    protected float xpIncrAmtZ;
    protected PickupXP[,] xpGrid;

	private static Arena currentArena;
	private float lastPickupSpawnTime;
	private const float maxPickupSpawnSpacing = 60f;

    [HideInInspector]
    public Quaternion pickupRotation = Quaternion.identity;
    public static bool pausePickupSpins = false;

    // [Photon] this is called by photon when a new master client is made.
    public void OnMasterClientSwitched(PhotonPlayer newMasterClient) {
        // [Photon] if we are the new master client
        if (PhotonNetwork.isMasterClient && !xpSetUp) { // if we just became master client and there are no XP pickups
                                                        // set all the xp!
            InitXP();

            // for all other players
            foreach (var player in PhotonNetwork.playerList) {
                if (player != PhotonNetwork.player) { 
                    // sync the grid.
                    SyncXpGridState(player);
                }
            }
        }
    }

    // [Photon] This is called on master client when a new player joins
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer) {
        if (PhotonNetwork.isMasterClient) {
            // get and send the xp locations
            if (xpSetUp) { // if xp is set up, construct.
                photonView.RPC("ConstructXpGrid", newPlayer, new object[] { xpOrigin, xpBasisX, xpBasisZ, xpIncrAmtX, xpIncrAmtZ });
            } else { // else init the xp.
                InitXP(); // this will construct for everyone, not just new player.
            }

            SyncXpGridState(newPlayer);
        }
    }

    void Awake() {
        currentArena = this;
        FootstepZone.defaultSurface = defaultSurface;
		if (Camera.main != null)
            Camera.main.backgroundColor = clearColor;

        // disable pause pickup spins.
        pausePickupSpins = false;
    }

	[PunRPC]
	protected void SpawnNewPickup() {
	}

    public void Initialize() {
        NetworkedPlayer.Create();

        if (PhotonNetwork.isMasterClient) {
            InitXP();
        }

		nextSpawnTime = Time.time+5;
	}

    void InitXP() {
        // only let master client execute this logic. all other clients will get
        // an rpc call to ConstructXpGrid().
        if (!PhotonNetwork.isMasterClient) { return; }

        // determine center of pickups.
        Vector3 left;
        Vector3 right;
        Vector3 back;
        Vector3 forward;

        NavMeshHit navHit;
        NavMesh.SamplePosition(Vector3.left * 1000f, out navHit, Mathf.Infinity, NavMesh.AllAreas);
        left = navHit.position;
        NavMesh.SamplePosition(Vector3.right * 1000f, out navHit, Mathf.Infinity, NavMesh.AllAreas);
        right = navHit.position;
        NavMesh.SamplePosition(Vector3.back * 1000f, out navHit, Mathf.Infinity, NavMesh.AllAreas);
        back = navHit.position;
        NavMesh.SamplePosition(Vector3.forward * 1000f, out navHit, Mathf.Infinity, NavMesh.AllAreas);
        forward = navHit.position;
        // 4 more points in case map default edge is a corner.
        Vector3 bl, br, tl, tr;
        NavMesh.SamplePosition((Vector3.left + Vector3.forward) * 1000f, out navHit, Mathf.Infinity, NavMesh.AllAreas);
        tl = navHit.position;
        NavMesh.SamplePosition((Vector3.right + Vector3.forward) * 1000f, out navHit, Mathf.Infinity, NavMesh.AllAreas);
        tr = navHit.position;
        NavMesh.SamplePosition((Vector3.left + Vector3.back) * 1000f, out navHit, Mathf.Infinity, NavMesh.AllAreas);
        bl = navHit.position;
        NavMesh.SamplePosition((Vector3.right + Vector3.back) * 1000f, out navHit, Mathf.Infinity, NavMesh.AllAreas);
        br = navHit.position;

        // get bounding box of points
        // translate all points to align with 45* rotated world.
        Vector3 origin = left; // so far so good.
        left -= origin;
        right -= origin;
        back -= origin;
        forward -= origin;

        bl -= origin;
        br -= origin;
        tl -= origin;
        tr -= origin;

        Quaternion rotation = Quaternion.Euler(Vector3.up * 45f);
        left = rotation * left;
        right = rotation * right;
        back = rotation * back;
        forward = rotation * forward;
        bl = rotation * bl;
        br = rotation * br;
        tl = rotation * tl;
        tr = rotation * tr;

        // bound box
        Bounds bounds = new Bounds(left, Vector3.zero);
        bounds.Encapsulate(right);
        bounds.Encapsulate(back);
        bounds.Encapsulate(forward);

        bounds.Encapsulate(bl);
        bounds.Encapsulate(br);
        bounds.Encapsulate(tl);
        bounds.Encapsulate(tr);

        // rotate back to original orientation
        rotation = Quaternion.Inverse(rotation);
        tl = rotation * (bounds.center + (Vector3.left * bounds.extents.x) + (Vector3.forward * bounds.extents.z));
        tr = rotation * (bounds.center + (Vector3.right * bounds.extents.x) + (Vector3.back * bounds.extents.z));
        br = rotation * (bounds.center + (Vector3.right * bounds.extents.x) + (Vector3.forward * bounds.extents.z));
        bl = rotation * (bounds.center + (Vector3.left * bounds.extents.x) + (Vector3.back * bounds.extents.z));

        // translate back to original space
        tl += origin;
        tr += origin;
        br += origin;
        bl += origin;

        // constuct the base and incr values that will be used to construct the grid on client side.
        Vector3 newOrigin = tl;
        Vector3 xBasis = br - tl;
        Vector3 zBasis = (Vector3.Distance(bl, tl) > Vector3.Distance(tr, br)) ? bl - tl : tr - br;
        float incrAmtX = 1.0f / (xBasis.magnitude / pickupSpacing);
        float incrAmtZ = 1.0f / (zBasis.magnitude / pickupSpacing);

        // distribute points along a grid layed over min max points.
        photonView.RPC("ConstructXpGrid", PhotonTargets.All, new object[] { newOrigin, xBasis, zBasis, incrAmtX, incrAmtZ });

        // distribute the xp evenly over the grid
        InitXpDistribution(0.05f);
    }

    [PunRPC]
    protected void ConstructXpGrid(Vector3 origin, Vector3 xBasis, Vector3 zBasis, float xIncrAmt, float zIncrAmt) {
        xpSetUp = true;
        xpOrigin = origin;
        xpBasisX = xBasis;
        xpBasisZ = zBasis;
        xpIncrAmtX = xIncrAmt;
        xpIncrAmtZ = zIncrAmt;
        
        // evenly distribute points.
        int curXInd = 0;
        int curZInd = 0;

        Vector3 curPos;
        NavMeshHit hit;

        PickupXP curXP;

        // The loops include both edges, so a side of n whole steps has n + 1 points.
        int numRows = Mathf.FloorToInt(1.0f / xIncrAmt) + 1;
        int numCols = Mathf.FloorToInt(1.0f / zIncrAmt) + 1;
        xpGrid = new PickupXP[numRows, numCols];
        for (float x = 0; x <= 1.0f && curXInd < numRows; x += xIncrAmt) {
            curZInd = 0; // reset z
            for (float z = 0; z <= 1.0f && curZInd < numCols; z += zIncrAmt) {
                curPos = origin + Vector3.Lerp(Vector3.zero, xBasis, x) + Vector3.Lerp(Vector3.zero, zBasis, z); // vector interpolation
                if (NavMesh.SamplePosition(curPos, out hit, 0.1f, NavMesh.AllAreas)) { // if the pickup is on the nav mesh.
                    curXP = Instantiate(xpPickupPrefab, origin + Vector3.Lerp(Vector3.zero, xBasis, x) + Vector3.Lerp(Vector3.zero, zBasis, z), Quaternion.identity);
                    curXP.transform.SetParent(transform, true); // have it be the child of this so it's in nav mesh space
                    curXP.xInd = curXInd;
                    curXP.zInd = curZInd;

                    xpGrid[curXInd, curZInd] = curXP;
                    xpPickups.Add(curXP);

                    curXP.gameObject.SetActive(false); // start disabled
                }
                curZInd++;
            }
            curXInd++;
        }
    }

    public virtual void InitXpDistribution(float prob) {
        if (!xpSetUp || !PhotonNetwork.isMasterClient) { return; }
        List<int> inds_x = new List<int>();
        List<int> inds_z = new List<int>();
        List<int> states = new List<int>(); // changing to ints for avoiding serialization issues.

        // randomly iterate through the grid with a probability and set random pickup types.
        for (int x = 0; x < xpGrid.GetLength(0); x++) {
            for (int z = 0; z < xpGrid.GetLength(1); z++) {
                if (xpGrid[x, z] != null && Random.Range(0f, 1f) < prob) {
                    if (Random.Range(0f, 1f) < 0.1f) {
                        inds_x.Add(x);
                        inds_z.Add(z);
                        states.Add((int)PickupXP.State.HEALTH);
                    } else {
                        inds_x.Add(x);
                        inds_z.Add(z);
                        states.Add((int)PickupXP.State.XP);
                    }

                    // need to split the message up if its too large in photon.
                    // to do that, we mimic how we send grid state on join:
                    // serialize the 3 lists, and send that JSON string to all
                    if (inds_x.Count >= 30) {
                        string serializedState = JsonUtility.ToJson(new BatchedXpPickupState() {
                            x = inds_x.ToArray(),
                            z = inds_z.ToArray(),
                            state = states.ToArray()
                        });
                        
                        if (!string.IsNullOrEmpty(serializedState)) {
                            photonView.RPC("ToggleXpPickups", PhotonTargets.All, new object[] { serializedState, true });
                        }

                        inds_x.Clear();
                        inds_z.Clear();
                        states.Clear();
                    }
                }
            }
        }

        // activate the pickups with toggleN. We need to activate one per time step since Instantiate is expensive
        if (inds_x.Count > 0) {
            string serializedState = JsonUtility.ToJson(new BatchedXpPickupState() {
                x = inds_x.ToArray(),
                z = inds_z.ToArray(),
                state = states.ToArray()
            });
            
            if (!string.IsNullOrEmpty(serializedState)) {
                photonView.RPC("ToggleXpPickups", PhotonTargets.All, new object[] { serializedState, true });
            }
        }

        inds_x.Clear();
        inds_z.Clear();
        states.Clear();
    }

    [System.Serializable] public class BatchedXpPickupState { public int[] x; public int[] z; public int[] state; }
    
    [PunRPC]
    protected void ToggleXpPickups(string jsonState, bool start) {
        // de-serialize state of array
        BatchedXpPickupState batchedPickupState = JsonUtility.FromJson<BatchedXpPickupState>(jsonState);
        StartCoroutine(ToggleXpPickupsAmortized(batchedPickupState, start));
    }

    IEnumerator ToggleXpPickupsAmortized(BatchedXpPickupState batch, bool start) {
        if (batch == null || batch.x.Length != batch.z.Length || batch.x.Length != batch.state.Length) { yield break; }

        // call RPCs with delay between to amortize the load
        int cur = 0;
        while (cur < batch.x.Length) {
            ToggleXpPickup(batch.x[cur], batch.z[cur], batch.state[cur], start);
            yield return new WaitForEndOfFrame();
            ++cur;
        }
    }

    [PunRPC]
    protected void ToggleXpPickup(int x, int z, int state, bool start) {
        if (!xpSetUp) { return; }
        if (xpGrid == null) { return; }
        if (x >= xpGrid.GetLength(0) || z >= xpGrid.GetLength(1)) { return; }
        if (xpGrid[x, z] == null) { return; }
        PickupXP.State curXpState = (PickupXP.State)state;

        switch (curXpState) {
            case PickupXP.State.OFF:
                if (!start) {
                    // if was off, we dont need to play anything
                }
                xpGrid[x, z].SetState(curXpState);
                break;
            case PickupXP.State.XP:
                if (!start && xpGrid[x, z].state == PickupXP.State.OFF) {
                    SoundManager.PlaySoundAt(GameSound.Gameplay_Pickup_XP_Spawn, xpGrid[x, z].transform.position, 1);
                }
                xpGrid[x, z].SetState(curXpState);
                break;
            case PickupXP.State.HEALTH:
                if (!start && xpGrid[x, z].state == PickupXP.State.OFF) {
                    SoundManager.PlaySoundAt(GameSound.Gameplay_Pickup_Health_Spawn, xpGrid[x, z].transform.position, 1);
                }
                xpGrid[x, z].SetState(curXpState);
                break;
        }
    }

    [PunRPC]
    protected void PickUpXp(int x, int z, PhotonPlayer player, int aiPhotonViewId, int multiplier, int networkedPlayerViewId, bool magnet) {
        if (!PhotonNetwork.isMasterClient || !xpSetUp || xpGrid == null || x >= xpGrid.GetLength(0) || z >= xpGrid.GetLength(1)) { return; }
        if (xpGrid[x, z].state == PickupXP.State.XP && player != null && multiplier > 0) {
            MatchManager.Instance().photonView.RPC("IncrementXP", PhotonTargets.MasterClient, new object[] { player, aiPhotonViewId, multiplier });
        }

        // rpc the magnet visual
        if (magnet) {
            PhotonView networkedPlayerView = PhotonView.Find(networkedPlayerViewId);
            if (networkedPlayerView != null) {
                foreach(PhotonPlayer p in PhotonNetwork.playerList) {
                    bool isOwner = networkedPlayerView.owner == p;
                    bool isAI = aiPhotonViewId >= 0;
                    // if the networked player is AI, the RPC will be sent to the master client
                    // which always owns all ais. so we need to allow that.
                    if (!isOwner || isAI) {
                        photonView.RPC("ShowMagnetPickup", p, new object[] { x, z, networkedPlayerViewId, xpGrid[x, z].state == PickupXP.State.XP || xpGrid[x, z].state == PickupXP.State.OFF });
                    }
                }
            }
        }

        photonView.RPC("RegenerateXp", PhotonTargets.All, (int)xpGrid[x, z].state);
        photonView.RPC("ToggleXpPickup", PhotonTargets.All, new object[] { x, z, (int)PickupXP.State.OFF, false });

        // if on tutorial arena and we just picked up xp/health, inform tutorial manager of pickup
        // triggering tutorial step.
        if (this is TutorialArena && player == PhotonNetwork.player && aiPhotonViewId < 0) {
            TutorialManager man = TutorialManager.Current();
            if (man != null) {
                man.PlayerPickedUp();
            }
        }
    }

    [PunRPC]
    public void ShowMagnetPickup(int x, int z, int playerViewId, bool xp) {
        if (!xpSetUp || xpGrid == null || x >= xpGrid.GetLength(0) || z >= xpGrid.GetLength(1)) { return; }
        PhotonView playerView = PhotonView.Find(playerViewId);
        if (playerView != null) {
            NetworkedPlayer player = playerView.GetComponent<NetworkedPlayer>();
            if (player != null && player.IsAlive() && !player.isDead) {
                PickupXpMagnet m = Instantiate(
                    xpPickupMagnetPrefab.gameObject,
                    xpGrid[x, z].transform.position,
                    xpGrid[x, z].transform.rotation
                ).GetComponent<PickupXpMagnet>(); // use most recent rotation, not recorded rotation

                m.Go(xpGrid[x, z].transform.position, xpGrid[x, z].transform.rotation, player);
                
                if (xp) {
                    m.ShowXp();
                } else {
                    m.ShowHealth();
                }
            }
        }
    }

    [PunRPC]
    public void ShowMagnetCoin(Vector3 position, Quaternion rotation, int playerViewId) {
        position.y = 0;
        PhotonView playerView = PhotonView.Find(playerViewId);
        if (playerView != null) {
            NetworkedPlayer player = playerView.GetComponent<NetworkedPlayer>();
            if (player != null && player.IsAlive() && !player.isDead) {
                PickupXpMagnet m = Instantiate(
                    coinMagnetPrefab.gameObject,
                    position,
                    rotation
                ).GetComponent<PickupXpMagnet>(); // use most recent rotation, not recorded rotation

                m.Go(position, rotation, player);
            }
        }
    }

    [PunRPC]
    protected void RegenerateXp(int type) {
        StartCoroutine(regenerateXp((PickupXP.State)type));
    }

    IEnumerator regenerateXp(PickupXP.State type) {
        yield return new WaitForSeconds(10);
        if (PhotonNetwork.isMasterClient) {
            while (true) {
                int x = Random.Range(0, xpGrid.GetLength(0));
                int z = Random.Range(0, xpGrid.GetLength(1));
                if (xpGrid[x, z] != null && !xpGrid[x, z].gameObject.activeSelf) {
                    photonView.RPC("ToggleXpPickup", PhotonTargets.All, new object[] { x, z, (int)type, false });
                    yield break;
                }
                yield return new WaitForEndOfFrame();
            }
        }
    }

    void SyncXpGridState(PhotonPlayer target) {
        // this script should only be running on the master client.
        // split this up since it's all getting batched into one message
        if (!PhotonNetwork.isMasterClient || !xpSetUp || xpGrid == null) { return; }
        List<int> inds_x = new List<int>();
        List<int> inds_z = new List<int>();
        List<int> states = new List<int>(); // changing to ints for avoiding serialization issues.

        // iterate through the grid and collect the active pickups.
        for (int x = 0; x < xpGrid.GetLength(0); x++) {
            for (int z = 0; z < xpGrid.GetLength(1); z++) {
                if (xpGrid[x, z] != null && xpGrid[x, z].gameObject.activeSelf) {
                    inds_x.Add(x);
                    inds_z.Add(z);
                    states.Add((int)xpGrid[x, z].state); // only turn on pickups that are on.

                    // need to split the message up if its too large in photon.
                    // to do that, we mimic how we send grid state on join:
                    // serialize the 3 lists, and send that JSON string to all
                    if (inds_x.Count >= 30) {
                        string serializedState = JsonUtility.ToJson(new BatchedXpPickupState() {
                            x = inds_x.ToArray(),
                            z = inds_z.ToArray(),
                            state = states.ToArray()
                        });
                        
                        if (!string.IsNullOrEmpty(serializedState)) {
                            photonView.RPC("ToggleXpPickups", target, new object[] { serializedState, true });
                        }

                        inds_x.Clear();
                        inds_z.Clear();
                        states.Clear();
                    }
                }
            }
        }

        // activate the pickups with toggleN. We need to activate one per time step since Instantiate is expensive
        if (inds_x.Count > 0) {
            string serializedState = JsonUtility.ToJson(new BatchedXpPickupState() {
                x = inds_x.ToArray(),
                z = inds_z.ToArray(),
                state = states.ToArray()
            });
            
            if (!string.IsNullOrEmpty(serializedState)) {
                photonView.RPC("ToggleXpPickups", target, new object[] { serializedState, true });
            }
        }

        inds_x.Clear();
        inds_z.Clear();
        states.Clear();
    }

	//Arena One Based
	public static Arena Current() {
		return currentArena;
	}

    [PunRPC]
    protected virtual void RequestSpawn(int playerId) {
        if (!PhotonNetwork.isMasterClient) {
            return;
        }
        PhotonView spawnRequester = PhotonView.Find(playerId);
        if (spawnRequester == null) {
            return;
        }

        List<int> indecies = new List<int>();
        for (int i = 0; i < spawnPoints.Length; i++) {
            indecies.Add(i);
        }

        while (indecies.Count > 0) {
            int index = indecies[UnityEngine.Random.Range(0, indecies.Count)];
            SpawnPoint spawnPoint = spawnPoints[index];
            if (spawnPoint.Reserve()) {
                spawnRequester.RPC(
                    "SetSpawn",
                    PhotonTargets.All,
                    new object[] {
                        index,
                        spawnPoint.transform.position,
                        spawnPoint.Rotation(),
                        3d,
                        PhotonNetwork.time
                    }
                );
                PhotonNetwork.SendOutgoingCommands();
                return;
            } else {
                indecies.Remove(index);
            }
        }
        int randomIndex = UnityEngine.Random.Range(0, spawnPoints.Length);
        SpawnPoint randomSpawnPoint = spawnPoints[randomIndex];
		spawnRequester.RPC(
			"SetSpawn",
			PhotonTargets.All,
			new object[] {
                randomIndex,
				randomSpawnPoint.transform.position,
                randomSpawnPoint.Rotation(),
                3d,
                PhotonNetwork.time
            }
		);
        PhotonNetwork.SendOutgoingCommands();
    }

    [PunRPC]
    protected void UseSpawn(int spawnPointIndex) {
        if (spawnPointIndex >= spawnPoints.Length) {
            return;
        }
        SpawnPoint spawnPoint = spawnPoints[spawnPointIndex];
        spawnPoint.DoSpawn();
    }

    public SpawnPoint RandomSpawnPoint() {
        if (spawnPoints.Length == 0) {
            return null;
        }
        return spawnPoints[UnityEngine.Random.Range(0, spawnPoints.Length)];
    }

    void Update() {
        if (!pausePickupSpins) {
            pickupRotation = Quaternion.Euler(0, (100 * Time.time) % 360, 0);
        }
    }
    
    [PunRPC]
    protected virtual void MakeCoins(Vector3 position, int fromPlayerLevel) {
        if (PhotonNetwork.isMasterClient == true) {
            int coinCount = 1 + fromPlayerLevel / 5;
            if (coinCount == 1) {
                Rigidbody coin = PhotonNetwork.Instantiate(
                        "Prefabs/Pickups/CoinPickup", position, Quaternion.identity, 0
                ).GetComponent<Rigidbody>();
                coin.velocity = (Quaternion.Euler(0, UnityEngine.Random.Range(0f, 360f), 0) * Vector3.forward) * UnityEngine.Random.Range(3f, 6f);
                coin.angularVelocity = UnityEngine.Random.rotation * Vector3.forward * 30;
            } else {
                // distribute all evenly
                float init_rot = UnityEngine.Random.Range(0f, 360f);
                for (int i = 0; i < coinCount; ++i) {
                    Rigidbody coin = PhotonNetwork.Instantiate(
                        "Prefabs/Pickups/CoinPickup",
                        position + (Quaternion.Euler(0, init_rot + i * 360f / coinCount + UnityEngine.Random.Range(-10f, 10f), 0) * Vector3.forward) * 2,
                        Quaternion.identity, 0
                    ).GetComponent<Rigidbody>();
                    coin.velocity = (Quaternion.Euler(0, i * 360f / coinCount, 0) * Vector3.forward) * UnityEngine.Random.Range(3f, 6f);
                    coin.angularVelocity = UnityEngine.Random.rotation * Vector3.forward * 30;
                }
            }
        }
    }

    public AIWanderLoop AiWanderLoop() {
        return aiWanderLoop;
    }
}
