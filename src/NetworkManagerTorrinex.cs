/*
 * Persistent Photon connection manager: Awake stores the instance, Start connects, and failed
 * connections are retried with growing delays before a prompt is shown. DoTutorial and
 * JoinRandomGame first get the client online or into offline mode. If it is not yet connected,
 * they park themselves in onConnect; once connected, they create or join a room whose "map"
 * property OnJoinedRoom uses to load the level. While stealthMode is set, IsInOfflineMode reports
 * false even though Photon runs offline.
 */
using ExitGames.Client.Photon;
using UnityEngine;

public class NetworkManagerTorrinex : Photon.PunBehaviour
{
    /// <summary>
    /// Set by EnterOfflineMode; while it is true, failed connections are not retried and
    /// IsInOfflineMode returns false.
    /// </summary>
    private static bool stealthMode = false;

    [SerializeField]
    private string gameVersion = "0.1";

    /// <summary>
    /// Kept locally because, in offline mode, OnJoinedRoom reads room properties from here rather
    /// than from the room.
    /// </summary>
    private Hashtable offlineCustomProperties;
    private bool wasOnlinePriorToTutorial;

    /// <summary>
    /// Reset by OnConnectedToPhoton, DoTutorial and JoinRandomGame, and raised by each Connect
    /// call.
    /// </summary>
    private int connectionAttempts;
    private const int maxConnectionAttempts = 3;

    /// <summary>
    /// Run once by OnJoinedLobby and then cleared, so a request made while disconnected resumes
    /// once the lobby is joined.
    /// </summary>
    private System.Action onConnect;

    private static NetworkManagerTorrinex networkManager;

    /// <summary>
    /// Only one delayed reconnect is pending at a time, because scheduling another kills the
    /// previous one.
    /// </summary>
    private Job waitConnectJob;

    public static NetworkManagerTorrinex Instance()
    {
        return networkManager;
    }

    //The Awake() is made so we can use the PhotonNetwork class
    void Awake()
    {
        networkManager = this;
        // Photon keeps the connection for 15 seconds while the app is in the background.
        PhotonNetwork.BackgroundTimeout = 15;
    }
    void Start()
    {
        //This line is saying to keep this gameObject alive throout the entirety of the game
        DontDestroyOnLoad(this.gameObject);
        Connect();
    }
    
    public string GameVersion()
    {
        return gameVersion;
    }

    public void Connect()
    {
        connectionAttempts++;
        Debug.LogFormat("Connection attempt {0}", connectionAttempts.ToString());

        // Every attempt goes to the us cloud region with gameVersion, so Photon only matches
        // clients with the same version string.
        PhotonNetwork.ConnectToRegion(CloudRegionCode.us, gameVersion);
    }

    public void Disconnect()
    {
        PhotonNetwork.Disconnect();
    }

    public void OnDisconnectedFromPhoton()
    {
    }

    public void OnConnectionFail()
    {
        if (stealthMode)
        {
            return;
        }
        // The delay grows with the count: after attempt 1 it waits 0.5 s, after attempt 2 it waits
        // 1 s, and after attempt 3 the connectivity prompt is shown instead.
        if (connectionAttempts < maxConnectionAttempts)
        {
            WaitForSecondsThenConnect(0.5f * connectionAttempts);
        }
        else
        {
            ConnectionOverlay.Instance().ShowConnectivityPrompt();
        }
    }

    public void OnFailedToConnectToPhoton()
    {
        if (stealthMode)
        {
            return;
        }
        // Same retry rule as OnConnectionFail.
        if (connectionAttempts < maxConnectionAttempts)
        {
            WaitForSecondsThenConnect(0.5f * connectionAttempts);
        }
        else
        {
            ConnectionOverlay.Instance().ShowConnectivityPrompt();
        }
    }

    public void OnConnectedToPhoton()
    {
        connectionAttempts = 0;
    }

    private void WaitForSecondsThenConnect(float waitTime)
    {
        if (waitConnectJob != null)
        {
            waitConnectJob.Kill();
        }
        waitConnectJob = new Job(_waitForSecondsThenConnect(waitTime), true);
    }

    private System.Collections.IEnumerator _waitForSecondsThenConnect(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        Connect();
    }

    public void OnJoinedLobby()
    {
        if (onConnect != null)
        {
            onConnect();
        }
        onConnect = null;
    }

    public override void OnConnectedToMaster()
    {
        // Each connection to the master server joins the lobby, which in turn fires the pending
        // onConnect.
        PhotonNetwork.JoinLobby();
    }

    public void DoTutorial(bool ignoreStealthMode = false)
    {
        // An online call without ignoreStealthMode first goes through CheckVersionThen, whose body
        // runs the second callback after a frame. That callback leaves stealth mode if it is set,
        // then calls again with ignoreStealthMode true so this branch is skipped.
        if (!ignoreStealthMode && !PhotonNetwork.offlineMode)
        {
            StartCoroutine(CheckVersionThen(
            () => {
                EnterOfflineMode(true);
                StartCoroutine(WaitThenDo(0.1f, () => {
                    DoTutorial(true);
                }));
            },
            () => {
                if (stealthMode)
                {
                    ExitOfflineMode();
                    StartCoroutine(WaitThenDo(0.1f, () => {
                        DoTutorial(true);
                    }));
                }
                else
                {
                    DoTutorial(true);
                }
            }));
            return;
        }

        connectionAttempts = 0;
        if (!PhotonNetwork.insideLobby)
        {
            PhotonNetwork.JoinLobby();
        }

        if (IsInOfflineMode())
        {
            ConnectionOverlay.Instance().ShowLoadingPrompt();
        }
        else
        {
            ConnectionOverlay.Instance().ShowConnectingPrompt();
        }

        // If online but not ready, the call parks a retry in onConnect and reconnects in 0.5 s;
        // OnJoinedLobby then calls DoTutorial again.
        if (!stealthMode && !IsInOfflineMode() && !PhotonNetwork.connectedAndReady)
        {
            onConnect = () => {
                DoTutorial(false);
            };
            WaitForSecondsThenConnect(0.5f);
            return;
        }

        // A closed, hidden, one-player room keeps the tutorial private.
        RoomOptions options = new RoomOptions();
        options.isOpen = false;
        options.isVisible = false;
        options.maxPlayers = 1;

        Hashtable props = new Hashtable();
        props.Add("map", (int)Level.TUTORIAL);

        options.customRoomProperties = props;
        offlineCustomProperties = props;

        PhotonNetwork.CreateRoom(null, options, null);
    }

    public void JoinRandomGame(bool ignoreStealthMode = false)
    {
        if (!ignoreStealthMode && !PhotonNetwork.offlineMode)
        {
            StartCoroutine(CheckVersionThen(
            () => {
                EnterOfflineMode(true);
                StartCoroutine(WaitThenDo(0.1f, () => {
                    JoinRandomGame(true);
                }));
            },
            () => {
                if (stealthMode)
                {
                    ExitOfflineMode();
                    StartCoroutine(WaitThenDo(0.1f, () => {
                        JoinRandomGame(true);
                    }));
                }
                else
                {
                    JoinRandomGame(true);
                }
            }));
            return;
        }
        connectionAttempts = 0;
        if (IsInOfflineMode())
        {
            ConnectionOverlay.Instance().ShowLoadingPrompt();
        }
        else
        {
            ConnectionOverlay.Instance().ShowConnectingPrompt();
        }

        if (!stealthMode && !IsInOfflineMode() && !PhotonNetwork.connectedAndReady)
        {
            onConnect = () => {
                JoinRandomGame(false);
            };
            WaitForSecondsThenConnect(0.5f);
            return;
        }

        if (!PhotonNetwork.insideLobby)
        {
            PhotonNetwork.JoinLobby();
        }

        // Offline or in stealth mode, matchmaking is skipped and a room is created directly via
        // OnPhotonRandomJoinFailed.
        if (IsInOfflineMode() || stealthMode)
        {
            OnPhotonRandomJoinFailed();
        }
        else
        {
            PhotonNetwork.JoinRandomRoom();
        }
    }

    /// <summary>
    /// Called when no random room could be joined, and directly for offline play; creates an open,
    /// visible room for 12 players.
    /// </summary>
    private void OnPhotonRandomJoinFailed()
    {
        RoomOptions options = new RoomOptions();
        options.isOpen = true;
        options.isVisible = true;
        options.maxPlayers = 12;

        Hashtable props = new Hashtable();
        // Random.Range with ints excludes the upper bound, so the map is 0, 1 or 2.
        props.Add("map", Random.Range(0, 3));

        options.customRoomProperties = props;
        offlineCustomProperties = props;

        PhotonNetwork.CreateRoom(null, options, null);
    }

    /// <summary>
    /// Leaves the room, returns to the start menu and shows the code from codeAndMsg[0], or -1 when
    /// none is given, as when OnJoinedRoom finds no map.
    /// </summary>
    private void OnPhotonCreateRoomFailed(object[] codeAndMsg = null)
    {
        PhotonNetwork.LeaveRoom();
        MenusManager.Instance().OpenMenu(MenuType.START);

        if (codeAndMsg != null && codeAndMsg.Length > 0)
        {
            ConnectionOverlay.Instance().ShowJoinFailPrompt((int)codeAndMsg[0]);
        }
        else
        {
            ConnectionOverlay.Instance().ShowJoinFailPrompt(-1);
        }
    }

    //override from Photon, called when you successfully join a room.
    public override void OnJoinedRoom()
    {
        Hashtable props;
        if (IsInOfflineMode())
        {
            props = offlineCustomProperties;
        }
        else
        {
            props = PhotonNetwork.room.customProperties;
        }

        if (props != null && props.ContainsKey("map"))
        {
            // Incoming Photon messages are held while the level load begins and released two
            // frames later.
            PauseMessageQueue();
            LevelManager.LoadLevel((Level)(int)props["map"]);
            StartCoroutine(WaitThenUnpauseMessageQueue());
        }
        else
        {
            OnPhotonCreateRoomFailed();
        }
    }
    
    /// <summary>
    /// goStealth disconnects like normal offline mode but keeps IsInOfflineMode false and
    /// suppresses reconnect retries.
    /// </summary>
    public void EnterOfflineMode(bool goStealth = false)
    {
        stealthMode = goStealth;
        Disconnect();
        PhotonNetwork.offlineMode = true;
    }

    /// <summary>
    /// Does nothing unless Photon is offline; otherwise it clears stealthMode and reconnects at the
    /// end of the frame.
    /// </summary>
    public void ExitOfflineMode()
    {
        if (!PhotonNetwork.offlineMode)
        {
            return;
        }

        stealthMode = false;
        PhotonNetwork.offlineMode = false;
        StartCoroutine(WaitThenConnect());
    }

    private System.Collections.IEnumerator WaitThenConnect()
    {
        yield return new WaitForEndOfFrame();
        Connect();
    }

    /// <summary>
    /// Returns false while stealthMode is set even though PhotonNetwork.offlineMode is true, so
    /// callers show the online prompts.
    /// </summary>
    public static bool IsInOfflineMode()
    {
        if (stealthMode)
        {
            return false;
        }
        return PhotonNetwork.offlineMode;
    }

    private System.Collections.IEnumerator WaitThenUnpauseMessageQueue()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        UnpauseMessageQueue();
    }

    private static void PauseMessageQueue()
    {
        // The check makes the call a no-op when the queue is already paused.
        if (PhotonNetwork.isMessageQueueRunning) PhotonNetwork.isMessageQueueRunning = false;
    }

    private static void UnpauseMessageQueue()
    {
        if (!PhotonNetwork.isMessageQueueRunning) PhotonNetwork.isMessageQueueRunning = true;
    }

    private System.Collections.IEnumerator CheckVersionThen(System.Action onFound, System.Action onNotFound)
    {
        yield return new WaitForEndOfFrame();

        if (onNotFound != null)
        {
            onNotFound();
        }
    }

    /// <summary>
    /// Gives a mode switch 0.1 s to take effect before DoTutorial or JoinRandomGame runs again.
    /// </summary>
    private System.Collections.IEnumerator WaitThenDo(float waitTime, System.Action action)
    {
        yield return new WaitForSeconds(waitTime);
        if (action != null)
        {
            action();
        }
    }
}
