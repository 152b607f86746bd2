// Stand-in for PUN classic's PhotonNetwork: an in-process server with this one local client. Connecting
// succeeds unless ServerUnreachable (environment PHOTON_UNREACHABLE=1) is set; then the lobby, rooms,
// offline mode, Instantiate from the Resources registry with view ids, and Destroy. Server replies
// reach every script by name on a later frame, dispatched by a hidden "PhotonMono" object as PUN's
// PhotonHandler does; offline mode answers at once, as PUN's does.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Hosting;

public enum CloudRegionCode
{
    us = 1
}

public enum DisconnectCause
{
    ExceptionOnConnect = 1023,
    DisconnectByClientTimeout = 1040
}

public static class PhotonNetwork
{
    private enum State { Disconnected, Connecting, Master, Joining, Joined, Leaving, Disconnecting }

    /// <summary>The server cannot be reached: connecting fails and a live connection times out.</summary>
    public static bool ServerUnreachable = UnreachableSetting();
    public static bool autoJoinLobby = true;
    public static bool isMessageQueueRunning = true;
    /// <summary>
    /// Kept but never read here, while in PUN it is how many seconds the connection is held after
    /// the application is paused.
    /// </summary>
    public static float BackgroundTimeout = 60f;

    private static readonly List<Action> queue = new List<Action>();
    private static readonly Dictionary<int, int> lastSubId = new Dictionary<int, int>();
    private static State state;
    private static bool offline;
    private static Room current;
    private static int session;
    private static GameObject handler;
    private static System.Random roomNames = new System.Random(1);

    public static PhotonPlayer player { get; private set; } = new PhotonPlayer();

    public static bool insideLobby { get; private set; }

    public static bool connected
    {
        get { return offline || (state >= State.Master && state <= State.Leaving); }
    }

    public static bool connectedAndReady
    {
        get { return offline || state == State.Master || state == State.Joined || state == State.Leaving; }
    }

    public static bool inRoom
    {
        get { return current != null && (offline || state == State.Joined); }
    }

    public static Room room
    {
        get { return current; }
    }

    // The room's only player, this client, is its master client.
    public static bool isMasterClient
    {
        get { return offline || current != null; }
    }

    public static PhotonPlayer masterClient
    {
        get { return isMasterClient ? player : null; }
    }

    public static PhotonPlayer[] playerList
    {
        get { return new PhotonPlayer[] { player }; }
    }

    public static int countOfPlayers
    {
        get { return connected && !offline ? 1 : 0; }
    }

    public static int countOfPlayersInRooms
    {
        get { return inRoom && !offline ? 1 : 0; }
    }

    /// <summary>Server time in seconds: the engine's clock, which the in-process server shares.</summary>
    public static double time
    {
        get { return Time.time; }
    }

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            if (value == offline)
            {
                return;
            }
            if (value && connected)
            {
                Debug.LogError("Can't start OFFLINE mode while connected!");
                return;
            }
            if (state != State.Disconnected)
            {
                EndConnection();
                Engine.SendToAll("OnDisconnectedFromPhoton");
            }
            offline = value;
            current = null;
            player.ID = -1;
            if (value)
            {
                Engine.SendToAll("OnConnectedToMaster");
            }
        }
    }

    /// <summary>
    /// Always 0 here, while PUN returns the measured round-trip time to the server in milliseconds.
    /// </summary>
    public static int GetPing()
    {
        return 0;
    }

    /// <summary>
    /// Does nothing here; in PUN it sends the queued outgoing commands at once instead of at the
    /// next send interval.
    /// </summary>
    public static void SendOutgoingCommands()
    {
    }

    /// <summary>
    /// Does nothing here, while PUN asks the server for a fresh timestamp to resync its time.
    /// </summary>
    public static void FetchServerTimestamp()
    {
    }

    /// <summary>
    /// The region and gameVersion are ignored here, while PUN connects to that region's master
    /// server and keeps clients of different game versions apart.
    /// </summary>
    public static bool ConnectToRegion(CloudRegionCode region, string gameVersion)
    {
        if (state != State.Disconnected)
        {
            Debug.LogWarning("ConnectToRegion() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
            return false;
        }
        state = State.Connecting;
        Post(() =>
        {
            if (ServerUnreachable)
            {
                state = State.Disconnected;
                Engine.SendToAll("OnFailedToConnectToPhoton", DisconnectCause.ExceptionOnConnect);
                return;
            }
            Engine.SendToAll("OnConnectedToPhoton");
            ToMaster();
        });
        return true;
    }

    public static void Disconnect()
    {
        if (offline)
        {
            offline = false;
            current = null;
            player.ID = -1;
            Engine.SendToAll("OnDisconnectedFromPhoton");
            return;
        }
        if (state == State.Disconnected)
        {
            Debug.LogWarning("Can't execute Disconnect() while not connected. Nothing changed. State: " + state);
            return;
        }
        session++;
        state = State.Disconnecting;
        Post(() =>
        {
            EndConnection();
            Engine.SendToAll("OnDisconnectedFromPhoton");
        });
    }

    public static bool JoinLobby()
    {
        if (offline || state != State.Master)
        {
            return false;
        }
        Post(() =>
        {
            insideLobby = true;
            Engine.SendToAll("OnJoinedLobby");
        });
        return true;
    }

    public static bool JoinRandomRoom()
    {
        if (offline)
        {
            return EnterOfflineRoom("offline room", null, "JoinRandomRoom");
        }
        if (!OnMaster("JoinRandomRoom"))
        {
            return false;
        }
        // Photon closes a room when its last player leaves, and this client, the server's only one,
        // is on the master server: no room is open, so the server answers NoRandomMatchFound.
        Post(() => Engine.SendToAll("OnPhotonRandomJoinFailed", new object[] { new object[] { (short)32760, "No match found" } }));
        return true;
    }

    /// <summary>
    /// typedLobby is ignored here, while PUN lists the new room in that lobby.
    /// </summary>
    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (offline)
        {
            return EnterOfflineRoom(roomName, roomOptions, "CreateRoom");
        }
        if (!OnMaster("CreateRoom"))
        {
            return false;
        }
        state = State.Joining;
        Post(() =>
        {
            insideLobby = false;
            current = new Room(roomName ?? NewRoomName(), roomOptions);
            player.ID = 1;
            state = State.Joined;
            Engine.SendToAll("OnJoinedRoom");
        });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (offline)
        {
            current = null;
            Engine.SendToAll("OnLeftRoom");
            return true;
        }
        if (state != State.Joined)
        {
            Debug.LogWarning("Not sending leave operation. State is not 'Joined': " + state);
            return false;
        }
        state = State.Leaving;
        Post(() =>
        {
            LeftRoomCleanup();
            ToMaster();
        });
        return true;
    }

    /// <summary>Only the room's players can become master; this client, the only one, already is.</summary>
    public static bool SetMasterClient(PhotonPlayer masterClientPlayer)
    {
        return inRoom && !offline && masterClientPlayer == player;
    }

    /// <summary>
    /// group and data are ignored here, while PUN puts the new views in that interest group and
    /// hands data to the clone as its photonView.instantiationData.
    /// </summary>
    public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data = null)
    {
        return Spawn(prefabName, position, rotation, player.ID);
    }

    /// <summary>
    /// As in Instantiate, group and data are ignored here.
    /// </summary>
    public static GameObject InstantiateSceneObject(string prefabName, Vector3 position, Quaternion rotation, byte group, object[] data)
    {
        if (inRoom && !isMasterClient)
        {
            Debug.LogError("Failed to InstantiateSceneObject prefab: " + prefabName + ". Client is not the MasterClient in this room.");
            return null;
        }
        return Spawn(prefabName, position, rotation, 0);
    }

    public static void Destroy(PhotonView targetView)
    {
        if (targetView == null)
        {
            Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null.");
            return;
        }
        Destroy(targetView.gameObject);
    }

    /// <summary>Destroys an object made by Instantiate (outside a room, any object with a view, locally).</summary>
    public static void Destroy(GameObject targetGo)
    {
        if (targetGo == null)
        {
            Debug.LogError("Failed to 'network-remove' GameObject because it's null.");
            return;
        }
        PhotonView[] views = targetGo.GetComponentsInChildren<PhotonView>(true);
        if (views.Length == 0)
        {
            Debug.LogError("Failed to 'network-remove' GameObject because has no PhotonView components: " + targetGo);
            return;
        }
        if (inRoom && !views[0].isMine)
        {
            Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor masterClient taking over for owner who left: " + views[0]);
            return;
        }
        if (inRoom && views[0].instantiationId < 1)
        {
            Debug.LogError("Failed to 'network-remove' GameObject because it is missing a valid InstantiationId on view: " + views[0] + ". Not Destroying GameObject or PhotonViews!");
            return;
        }
        foreach (PhotonView view in views)
        {
            view.Unregister();
        }
        // The object is only destroyed on this client, while PUN also sends the removal to the
        // other clients in the room and clears its buffered instantiation.
        UnityEngine.Object.Destroy(targetGo);
    }

    /// <summary>Clears the stand-in for a new run: disconnected, online, no room or views, the setting read again.</summary>
    public static void ResetStandIn()
    {
        session++;
        queue.Clear();
        lastSubId.Clear();
        PhotonView.views.Clear();
        state = State.Disconnected;
        offline = false;
        current = null;
        insideLobby = false;
        handler = null;
        roomNames = new System.Random(1);
        player = new PhotonPlayer();
        autoJoinLobby = true;
        isMessageQueueRunning = true;
        BackgroundTimeout = 60f;
        ServerUnreachable = UnreachableSetting();
    }

    internal static int AllocateViewID(int ownerId)
    {
        int sub;
        lastSubId.TryGetValue(ownerId, out sub);
        for (int i = 1; i < 1000; i++)
        {
            sub = sub % 999 + 1;
            if (!PhotonView.views.ContainsKey(ownerId * 1000 + sub))
            {
                lastSubId[ownerId] = sub;
                return ownerId * 1000 + sub;
            }
        }
        throw new Exception(string.Format("AllocateViewID() failed. User {0} is out of subIds, as all viewIDs are used.", ownerId));
    }

    internal static bool CanSend(string methodName)
    {
        if (!connected)
        {
            Debug.LogError("Cannot send messages when not connected. Either connect to Photon OR use offline mode!");
            return false;
        }
        if (current == null)
        {
            Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
            return false;
        }
        return true;
    }

    /// <summary>One frame of the client's service loop: a lost connection is noticed, then the replies that arrived are dispatched.</summary>
    internal static void Dispatch()
    {
        if (!isMessageQueueRunning)
        {
            return;
        }
        if (ServerUnreachable && !offline && connected)
        {
            Engine.SendToAll("OnConnectionFail", DisconnectCause.DisconnectByClientTimeout);
            EndConnection();
            Engine.SendToAll("OnDisconnectedFromPhoton");
        }
        Action[] due = queue.ToArray();
        queue.Clear();
        foreach (Action action in due)
        {
            action();
        }
    }

    private static bool UnreachableSetting()
    {
        return Environment.GetEnvironmentVariable("PHOTON_UNREACHABLE") == "1";
    }

    // Queues a server reply for the next dispatch; a disconnect drops the replies still on their way.
    private static void Post(Action reply)
    {
        if (handler == null)
        {
            handler = new GameObject("PhotonMono");
            UnityEngine.Object.DontDestroyOnLoad(handler);
            handler.AddComponent<PhotonHandler>();
        }
        int sent = session;
        queue.Add(() =>
        {
            if (sent == session)
            {
                reply();
            }
        });
    }

    // The server names an unnamed room with a GUID; drawn from a fixed sequence so that runs repeat.
    private static string NewRoomName()
    {
        byte[] bytes = new byte[16];
        roomNames.NextBytes(bytes);
        return new Guid(bytes).ToString();
    }

    private static bool OnMaster(string operation)
    {
        if (state == State.Master)
        {
            return true;
        }
        Debug.LogError(operation + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster.");
        return false;
    }

    private static void ToMaster()
    {
        state = State.Master;
        if (!autoJoinLobby)
        {
            Engine.SendToAll("OnConnectedToMaster");
        }
        else
        {
            JoinLobby();
        }
    }

    private static bool EnterOfflineRoom(string roomName, RoomOptions options, string operation)
    {
        if (current != null)
        {
            Debug.LogError(operation + " failed. In offline mode you still have to leave a room to enter another.");
            return false;
        }
        current = new Room(roomName, options);
        player.ID = 1;
        Engine.SendToAll("OnJoinedRoom");
        return true;
    }

    private static void EndConnection()
    {
        session++;
        state = State.Disconnected;
        insideLobby = false;
        if (current != null && !offline)
        {
            LeftRoomCleanup();
        }
    }

    // Leaving a room destroys what PhotonNetwork.Instantiate made in it, as PUN's auto clean-up does.
    private static void LeftRoomCleanup()
    {
        current = null;
        player.ID = -1;
        foreach (PhotonView view in new List<PhotonView>(PhotonView.views.Values))
        {
            if (view.instantiationId > 0)
            {
                view.Unregister();
                UnityEngine.Object.Destroy(view.gameObject);
            }
        }
        Engine.SendToAll("OnLeftRoom");
    }

    private static GameObject Spawn(string prefabName, Vector3 position, Quaternion rotation, int ownerId)
    {
        if (!inRoom)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Client should be in a room. Current connectionStateDetailed: " + state);
            return null;
        }
        GameObject prefab = Resources.Load(prefabName);
        if (prefab == null)
        {
            Debug.LogError("Failed to Instantiate prefab: " + prefabName + ". Verify the Prefab is in a Resources folder (and not in a subfolder)");
            return null;
        }
        PhotonView[] views = prefab.GetComponentsInChildren<PhotonView>(true);
        if (views.Length == 0)
        {
            Debug.LogError("Failed to Instantiate prefab:" + prefabName + ". Prefab must have a PhotonView component.");
            return null;
        }
        // As PUN does: the prefab's views hold the new ids while it is cloned, so the clone awakes with them.
        foreach (PhotonView view in views)
        {
            view.viewID = AllocateViewID(ownerId);
            view.instantiationId = views[0].viewID;
        }
        GameObject go = UnityEngine.Object.Instantiate(prefab, position, rotation);
        foreach (PhotonView view in views)
        {
            view.viewID = 0;
            view.instantiationId = 0;
        }
        return go;
    }
}

// The hidden object's script: runs PhotonNetwork's dispatch once a frame.
internal sealed class PhotonHandler : MonoBehaviour
{
    private void Update()
    {
        PhotonNetwork.Dispatch();
    }
}
