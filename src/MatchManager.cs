/*
 * Runs one networked match on each Photon client. It keeps a replicated scoreboard of human
 * players and bots, keyed by owning player plus an AI view id that is negative for a human's own
 * entry, and it drives bot population, master-client handover and the end of the match. Scores
 * change only through the UpdateMatchScoreboard RPC: the master computes new absolute totals in
 * ReportKill, ReportDeath and IncrementXP and broadcasts them, and every client applies them.
 * After each applied change, SortScores drops entries whose player is no longer in the room and
 * recounts humans and bots, and the bot coroutines started in Start read those counts. EndMatch
 * freezes play, leaves the room and fills the match-over menu from the locally cached score.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Linq;

/// <summary>
/// Scene singleton reached through Instance(); subclasses can override the virtual bot and
/// lifecycle hooks.
/// </summary>
public class MatchManager : Photon.PunBehaviour
{
    /// <summary>
    /// Each entry is identified by player plus aiPhotonViewId (-1 for a human's own entry, a
    /// PhotonView id for a bot). SortScores replaces this list with a new filtered instance, so a
    /// list obtained earlier from ScoresList stops tracking changes.
    /// </summary>
    private List<ScoreboardEntry> scoreboardEntries = new List<ScoreboardEntry>();
    /// <summary>
    /// Copy of this client's human entry, written by UpdateMatchScoreboard and handed out by
    /// MyScore, so EndMatch does not have to search the list.
    /// </summary>
    private ScoreboardEntry _myScore;
    public Arena arena;

    [SerializeField]
    protected GameObject inputManager = null;

    [SerializeField]
    protected GameObject gameplayCanvas = null;

    /// <summary>
    /// Humans and bots still in the room, recomputed by SortScores; ManageAIs, LimitAIs and
    /// GuaranteeAIs compare their sum with their targets.
    /// </summary>
    private int numRealPlayers = 0;
    private int numFakePlayers = 0;

    /// <summary>
    /// Set in Awake; a later instance's Awake replaces it.
    /// </summary>
    private static MatchManager matchManager;

    /// <summary>
    /// Master seen on the previous MasterSwitchLoop pass; a change resets the candidate streak.
    /// </summary>
    private PhotonPlayer lastMaster = null;

    /// <summary>
    /// Filled through AddNetworkedPlayer; LimitAIs picks the bots to destroy from this list.
    /// </summary>
    private List<NetworkedPlayer> networkedPlayers = new List<NetworkedPlayer>();

    private bool android_applicationInFocus = true;
    private bool android_applicationPaused = false;

    /// <summary>
    /// Set once by EndMatch; each coroutine ends on its next wake-up and later EndMatch calls
    /// return at once.
    /// </summary>
    protected bool hasLeftMatch = false;


    public static MatchManager Instance() 
    {
        return matchManager;
    }

    
    protected virtual void Awake()
    {
        // Registers the singleton during Awake, before any Start runs.
        MatchManager.matchManager = this;

        InputManager.Unfreeze();
    }

    public void AddNetworkedPlayer(NetworkedPlayer np)
    {
        // The Contains check keeps duplicates out, so registering the same player twice is
        // harmless.
        if (!this.networkedPlayers.Contains(np))
        {
            this.networkedPlayers.Add(np);
        }

    }

    public void RemoveNetworkedPlayer(NetworkedPlayer np)
    {
        if (this.networkedPlayers.Contains(np))
        {
            this.networkedPlayers.Remove(np);
        }
    }

    /// <summary>
    /// Returns the live list, so callers see later adds and removes.
    /// </summary>
    public List<NetworkedPlayer> NetworkedPlayers()
    {
        return this.networkedPlayers;
    }

    // Use this for initialization
    protected virtual void Start()
    {
        ConnectionOverlay.Instance().HideAll();

        
        MenuMatchOverMP.coinsCollected = 0;
        PhotonNetwork.player.name = PlayerPrefs.GetString("playerName");

        // Four loops run for the whole match; three end once hasLeftMatch is set, and the ping
        // loop ends when the client is out of the room or offline.
        StartCoroutine(this.ManageAIs());

        StartCoroutine(this.AIPurgeLoop());
        StartCoroutine(this.ReportPingLoop(5f));
        StartCoroutine(this.MasterSwitchLoop());

        MenusManager.Instance().CloseAllMenus();
        // Announces this client's human entry to everyone with zero scores and -1 as AI id;
        // UpdateScores adds it where it is missing and overwrites it with zeros where it exists.
        this.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)ScoreboardOp.UpdateScores, PhotonNetwork.player, -1, 0, 0, 0);

        if (PhotonNetwork.isMasterClient)
        {
            this.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)ScoreboardOp.UpdateScores, PhotonNetwork.player, -1, 0, 0, 0);
            // Only the master spawns bots; the integer Random.Range excludes its upper bound, so 3
            // to 6 bots are created at start.
            this.CreateAIs(UnityEngine.Random.Range(3, 7), true);
        }

        this.arena.Initialize();
        CaptureManager.Reset();
        // Pushes the queued RPCs now instead of waiting for the next send tick.
        PhotonNetwork.SendOutgoingCommands();
    }


    /// <summary>
    /// Every 3 seconds a non-master client compares its own reported ping and performance rating
    /// with the best other entry and, after three qualifying passes in a row, asks to become
    /// master.
    /// </summary>
    private IEnumerator MasterSwitchLoop()
    {
        int loopsAsBestCandidate = 0;

        while (true)
        {
            yield return new WaitForSeconds(3f);

            if (this.hasLeftMatch)
            {
                yield break;
            }

            if (PhotonNetwork.masterClient != this.lastMaster)
            {
                loopsAsBestCandidate = 0;
            }
            this.lastMaster = PhotonNetwork.masterClient;

            if (PhotonNetwork.isMasterClient)
            {
                continue;
            }

            int myPing = 0;
            int myPerformanceRating = 0;
            // 1000 means no other entry with a reported ping was found; the check below is then
            // skipped.
            int bestOtherPing = 1000;
            int bestOtherPerformanceRating = 0;


            // This client's own human entry supplies its values; among other entries, the lowest
            // positive ping wins, so entries still at ping 0 (never updated by ReportPing) are
            // ignored.
            foreach (var entry in this.scoreboardEntries)
            {
                if ((entry.player == PhotonNetwork.player)
                    && (entry.aiPhotonViewId < 0))
                {
                    myPing = entry.ping;
                    myPerformanceRating = entry.performanceRating;
                }
                else if ((entry.ping > 0) && (entry.ping < bestOtherPing))
                {
                    bestOtherPing = entry.ping;
                    bestOtherPerformanceRating = entry.performanceRating;

                }

            }

            // Needs this client's own ping and rating to have been reported, and at least one
            // other pinged entry.
            if ((myPing != 0) && (myPerformanceRating != 0) && (bestOtherPing != 1000))
            {
                // Example: the best other entry has ping 120 and rating 100. The first rule needs
                // my ping at most 70 and my rating at least 40; with my ping at 90 only the second
                // rule can hold, needing ping at most 100 and rating at least 60.
                if (((myPing <= (bestOtherPing - 50)) && (myPerformanceRating >= (bestOtherPerformanceRating * 0.4f)))
                    || ((myPing <= (bestOtherPing - 20)) && (myPerformanceRating >= (bestOtherPerformanceRating * 0.6f))))
                {
                    ++loopsAsBestCandidate;
                }

                else
                {
                    loopsAsBestCandidate = 0;
                }

                // Three consecutive passes take at least about 9 seconds, so a short ping dip does
                // not trigger a switch.
                if (loopsAsBestCandidate >= 3)
                {
                    if (!PhotonNetwork.isMasterClient)
                    {
                        // Asks Photon for the switch; the change is then handled in
                        // OnMasterClientSwitched.
                        PhotonNetwork.SetMasterClient(PhotonNetwork.player);
                    }

                    // The streak restarts after each request, whether or not the switch happened.
                    loopsAsBestCandidate = 0;

                }
            }

        }
    }

    /// <summary>
    /// Every 10 seconds the master drops bot entries whose player is not the current master, and
    /// human entries with no player. Matches are collected first because the list cannot be
    /// modified while it is being enumerated.
    /// </summary>
    private IEnumerator AIPurgeLoop()
    {
        List<ScoreboardEntry> entriesToRemove = new List<ScoreboardEntry>();

        while (true)
        {
            yield return new WaitForSeconds(10f);
            if (this.hasLeftMatch)
            {
                yield break;
            }

            if (PhotonNetwork.isMasterClient)
            {
                foreach (var entry in this.scoreboardEntries)
                {
                    if (entry.aiPhotonViewId >= 0)
                    {
                        if ((entry.player == null) || (entry.player != PhotonNetwork.masterClient))
                        {
                            entriesToRemove.Add(entry);
                        }
                        continue;
                    }
                    if (entry.player == null)
                    {
                        entriesToRemove.Add(entry);
                    }
                }

                foreach (var entryToRemove in entriesToRemove)
                {
                    this.scoreboardEntries.Remove(entryToRemove);
                }
            }

            // Runs on every pass, so the reused list starts empty next time.
            entriesToRemove.Clear();
        }
    }

    /// <summary>
    /// Each second the master adds at most one bot until humans plus bots reach a target that
    /// drifts between 6 and 12.
    /// </summary>
    protected virtual IEnumerator ManageAIs()
    {
        // A random row of the noise field, so each client's loop follows its own target curve if
        // it becomes master.
        float perlinOffset = UnityEngine.Random.Range(0f, 100f);

        while (true)
        {
            yield return new WaitForSeconds(1f);

            if (this.hasLeftMatch)
            {
                yield break;
            }
            if (PhotonNetwork.isMasterClient)
            {
                // Mathf.Lerp clamps its t to 0..1, so the target stays in 6..12; time scaled by
                // 0.1 makes it drift slowly. Example: noise 0.5 gives Lerp 9, rounded to 9
                // players.
                int targetPlayerCount = Mathf.RoundToInt(Mathf.Lerp(6f, 12f, Mathf.PerlinNoise(perlinOffset, Time.time * 0.1f)));
                if (this.numRealPlayers + this.numFakePlayers < targetPlayerCount)
                {
                    this.CreateAIs(1);
                }
            }


        }
    }

    /// <summary>
    /// When the room is at or above maxPlayers, the master destroys the living bots farthest from
    /// any living human, one per player above the limit.
    /// </summary>
    protected virtual void LimitAIs()
    {
        if (PhotonNetwork.isMasterClient && ((this.numRealPlayers + this.numFakePlayers) >= PhotonNetwork.room.maxPlayers))
        {
            // Example: maxPlayers 8 with 5 humans and 5 bots gives 2 bots to destroy; exactly 8
            // gives 0.
            int aisToDestroy = (this.numRealPlayers + this.numFakePlayers - PhotonNetwork.room.maxPlayers);

            List<NetworkedPlayer> realPlayers = new List<NetworkedPlayer>();
            List<NetworkedPlayer> aiPlayers = new List<NetworkedPlayer>();
            foreach (var networkedPlayer in this.networkedPlayers)
            {
                // Dead players count neither as bots to remove nor as humans to measure against.
                if (networkedPlayer.isDead)
                {
                    continue;
                }

                if (networkedPlayer is AIPlayer)
                {
                    aiPlayers.Add(networkedPlayer);
                }
                else
                {
                    realPlayers.Add(networkedPlayer);
                }
            }

            foreach (var aiPlayer in aiPlayers)
            {
                // A bot with no living human keeps infinity, so it sorts first and is removed
                // first.
                aiPlayer.closestSqDistToRealPlayer = float.PositiveInfinity;
                foreach (NetworkedPlayer realPlayer in realPlayers)
                {
                    aiPlayer.closestSqDistToRealPlayer
                        = Mathf.Min(aiPlayer.closestSqDistToRealPlayer,
                            Vector3.SqrMagnitude(realPlayer.transform.position - aiPlayer.transform.position));
                }
            }

            // sort aiPlayers by their closest square distance to real players (descending)
            aiPlayers.Sort((NetworkedPlayer p1, NetworkedPlayer p2) =>
            {
                if (p1.closestSqDistToRealPlayer > p2.closestSqDistToRealPlayer)
                {
                    return -1;
                }
                else if (p1.closestSqDistToRealPlayer < p2.closestSqDistToRealPlayer)
                {
                    return 1;
                }
                else
                {
                    return 0;
                }
            });

            for (int i = 0; i < aisToDestroy; ++i)
            {
                // If there are fewer living bots than the excess, only those available are
                // destroyed.
                if (i < aiPlayers.Count)
                {
                    PhotonNetwork.Destroy(aiPlayers[i].gameObject);
                }
            }

            realPlayers.Clear();
            aiPlayers.Clear();
        }
    }

    /// <summary>
    /// When at most one entry is left, spawns 1 or 2 bots (the integer Random.Range excludes 3).
    /// </summary>
    protected virtual void GuaranteeAIs()
    {
        if ((this.numRealPlayers + this.numFakePlayers) <= 1)
        {
            this.CreateAIs(UnityEngine.Random.Range(1, 3));

        }
    }

    protected virtual IEnumerator guaranteeAIs(int numAIs)
    {
        for (int i = 0; i < numAIs; ++i)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 5f));

            if (this.hasLeftMatch)
            {
                yield break;
            }

            this.CreateAIs(1);
        }
    }

    /// <summary>
    /// Every period seconds, sends this client's ping and performance rating to everyone, tagged
    /// with -1 so that only the human entry is updated.
    /// </summary>
    private IEnumerator ReportPingLoop(float period)
    {

        while (true)
        {
            yield return new WaitForSeconds(period);

            if (!PhotonNetwork.inRoom
                || NetworkManagerTorrinex.IsInOfflineMode())
            {
                yield break;
            }
            int ping = PhotonNetwork.GetPing(); 
            this.photonView.RPC("ReportPing", PhotonTargets.All, PhotonNetwork.player, -1, ping, (int)GameController.performanceRating);
            // Local only: lets the UI warn this player about their own ping.
            UIManager.Instance().ShowHidePingWarning(ping);
        }
    }

    /// <summary>
    /// Returns the live list; see the note on scoreboardEntries about SortScores replacing it.
    /// </summary>
    public List<ScoreboardEntry> ScoresList()
    {
        return this.scoreboardEntries;
    }

    /// <summary>
    /// Only the master acts: it reads the matching entry and rebroadcasts it with deaths plus one.
    /// If no entry matches both player and id, nothing is sent.
    /// </summary>
    [PunRPC]
    protected void ReportDeath(PhotonPlayer player, int aiPhotonViewId)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        // ScoreboardEntry is a value type, so the found entry is a copy; the new totals travel
        // through the RPC, not through this variable.
        var playerScoreboardEntry = new ScoreboardEntry();
        bool foundPlayer = false;

        foreach (var entry in this.scoreboardEntries)
        {
            if ((entry.player == player)
                && (entry.aiPhotonViewId == aiPhotonViewId))
            {
                playerScoreboardEntry = entry;
                foundPlayer = true;
                break;
            }
        }
        if (foundPlayer)
        {
            this.photonView.RPC("UpdateMatchScoreboard", 
                PhotonTargets.All, (int)ScoreboardOp.UpdateScores, 
                player, 
                aiPhotonViewId, 
                playerScoreboardEntry.xp, 
                playerScoreboardEntry.kills, 
                playerScoreboardEntry.deaths + 1);

            PhotonNetwork.SendOutgoingCommands();
        }
    }

    /// <summary>
    /// Every receiver enters this method, but only the master changes scores. The killee gets
    /// deaths plus one and the killer gets kills plus one and XP from PerkManager.KillXp, each sent
    /// as absolute totals, and then the kill is forwarded to UIManager on all clients.
    /// </summary>
    [PunRPC]
    protected void ReportKill(
        PhotonPlayer killer, int killerAiPhotonViewId,
        PhotonPlayer killee, int killeeAiPhotonViewId,
        int killType)
    {
        bool critKill = ((killType == (int)KillType.CRIT) || (killType == (int)KillType.CRIT_AOE)
            || (killType == (int)KillType.CRIT_SLIDING));

        if ((killer == PhotonNetwork.player)
            && (killerAiPhotonViewId >= 0))
        {
            NetworkedPlayer killerAiPlayer = null;
            NetworkedPlayer killeeNonAiPlayer = null;

            foreach (var networkedPlayer in this.networkedPlayers)
            {
                if ((networkedPlayer.photonView.owner == killer)
                    && (!(networkedPlayer is AIPlayer)))
                {
                    killerAiPlayer = networkedPlayer;
                }
                else if (networkedPlayer.photonView.owner == killee)
                {
                    if (((killeeAiPhotonViewId < 0)
                        && (!(networkedPlayer is AIPlayer)))
                        || ((networkedPlayer.photonView.viewID == killeeAiPhotonViewId)
                        && (networkedPlayer is AIPlayer)))
                    {
                        killeeNonAiPlayer = networkedPlayer;
                    }
                }
            }

            if (UnityEngine.Random.Range(0, 2) == 0)
            {
                NetworkedPlayer temp = killerAiPlayer;
                killerAiPlayer = killeeNonAiPlayer;
                killeeNonAiPlayer = temp;
            }

        }

        // Everything below is the master's scoring path.
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        var killerScoreboardEntry = new ScoreboardEntry();
        bool foundKiller = false;

        foreach (var entry in this.scoreboardEntries)
        {
            if ((entry.player == killer)
                && (entry.aiPhotonViewId == killerAiPhotonViewId))
            {
                killerScoreboardEntry = entry;
                foundKiller = true;
                break;
            }
        }

        var killeeScoreboardEntry = new ScoreboardEntry();
        bool foundKillee = false;

        foreach (var entry in this.scoreboardEntries)
        {
            if ((entry.player == killee)
                && (entry.aiPhotonViewId == killeeAiPhotonViewId))
            {
                killeeScoreboardEntry = entry;
                foundKillee = true;
                break;
            }
        }

        int gainedXp = 0;
        int victimXp = 0;

        // A killee without an entry is broadcast as a new entry with one death, and the victim's
        // XP counts as 0.
        if (foundKillee)
        {
            this.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)ScoreboardOp.UpdateScores, killee,
                killeeAiPhotonViewId, killeeScoreboardEntry.xp, killeeScoreboardEntry.kills, killeeScoreboardEntry.deaths + 1);
            victimXp = killeeScoreboardEntry.xp;


        }
        else
        {
            this.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)ScoreboardOp.UpdateScores, killee,
    killeeAiPhotonViewId, 0, 0, 1);
            victimXp = 0;


        }

        if (foundKiller)
        {
            // Killer XP becomes old XP plus KillXp(old killer XP, victim XP).
            this.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)ScoreboardOp.UpdateScores, killer,
                killerAiPhotonViewId, killerScoreboardEntry.xp + PerkManager.KillXp(killerScoreboardEntry.xp, victimXp), 
                killerScoreboardEntry.kills + 1, killerScoreboardEntry.deaths);

            gainedXp = killerScoreboardEntry.xp;
        }

        else if (killer != null)
        {
            // A killer without an entry starts with kills 1 and deaths 0. A bot found through its
            // view also starts at the XP of its current level, so its score matches its level;
            // anything else starts with the kill XP only.
            AIPlayer aiPlayer = null;
            if (killerAiPhotonViewId >= 0)
            {
                // PhotonView.Find gives null for an unknown id, which falls through to the branch
                // without level XP.
                PhotonView aiPhotonView = PhotonView.Find(killerAiPhotonViewId);
                if (aiPhotonView != null)
                {
                    aiPlayer = aiPhotonView.GetComponent<AIPlayer>();
                }
            }

            if (aiPlayer != null)
            {
                this.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)ScoreboardOp.UpdateScores, killer,
                    killerAiPhotonViewId, GameController.LevelToXp(aiPlayer.level) + PerkManager.KillXp(0, victimXp), 
                    1, 0);
            }
            else
            {
                this.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)ScoreboardOp.UpdateScores, killer,
                    killerAiPhotonViewId, PerkManager.KillXp(0, victimXp), 
                    1, 0);
            }
        }

        // A kill with no killer changes no killer score and is not shown in the UI.
        if (killer != null)
        {
            UIManager.Instance().photonView.RPC("ReportKill", PhotonTargets.All, killer, killerAiPhotonViewId, killee,
                killeeAiPhotonViewId, killType);
        }

        PhotonNetwork.SendOutgoingCommands();
    }

    /// <summary>
    /// When this client becomes master, every bot entry is reassigned to it, matching AIPurgeLoop,
    /// which keeps only bot entries owned by the master. Every client then resorts, so entries
    /// whose player has left the room are dropped, and refreshes the list.
    /// </summary>
    private void OnMasterClientSwitched(PhotonPlayer newMaster)
    {
        if (PhotonNetwork.player == newMaster)
        {
            for (int i = 0; i < this.scoreboardEntries.Count; ++i)
            {
                var entry = this.scoreboardEntries[i];
                if (entry.aiPhotonViewId >= 0)
                {
                    entry.player = PhotonNetwork.player;
                    this.scoreboardEntries[i] = entry;
                }
            }

        }

        this.SortScores();

        UIManager.Instance().RefreshPlayerList(this.scoreboardEntries);
    }

    /// <summary>
    /// Each client sends the entries it owns (its human entry and, on the master, the bots) only to
    /// the newcomer, with current totals, so the newcomer builds the full board without a central
    /// copy.
    /// </summary>
    public override void OnPhotonPlayerConnected(PhotonPlayer newPlayer)
    {
        // dump my scoreboard in the new player's scoreboard list
        foreach (ScoreboardEntry entry in this.scoreboardEntries)
        {
            if (entry.player == PhotonNetwork.player)
            {
                this.photonView.RPC("UpdateMatchScoreboard", newPlayer, (int)ScoreboardOp.UpdateScores, entry.player,
                    entry.aiPhotonViewId, entry.xp, entry.kills, entry.deaths);
            }
        }

        // The master also tells everyone about the newcomer with zero scores.
        if (PhotonNetwork.isMasterClient)
        {
            this.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)ScoreboardOp.UpdateScores, newPlayer,
                0, 0, 0, 0);
        }

        // A new arrival may push the room to maxPlayers, so bots may need to make room.
        this.LimitAIs();
        PhotonNetwork.SendOutgoingCommands();

    }

    public override void OnPhotonPlayerDisconnected(PhotonPlayer player)
    {
        // Applied locally first, so every client drops the leaver's human entry at once; only the
        // first matching entry is removed.
        this.UpdateMatchScoreboard((int)ScoreboardOp.Remove, player, -1, 0, 0, 0);

        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        // The master also broadcasts the removal and may refill the room with bots.
        this.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)ScoreboardOp.Remove, player, -1,
            0, 0, 0);
        this.GuaranteeAIs();
        PhotonNetwork.SendOutgoingCommands();
    }

    /// <summary>
    /// The master broadcasts removal of the bot's entry; a bot id of 0 or above matches regardless
    /// of the entry's player.
    /// </summary>
    public virtual void OnAILeft(AIPlayer aiPlayer)
    {
        if (PhotonNetwork.isMasterClient)
        {
            this.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)ScoreboardOp.Remove, PhotonNetwork.player,
                aiPlayer.AiPhotonViewId(), 0, 0, 0);
        }

    }

    /// <summary>
    /// The start flag is passed to AIPlayer.Create for each bot.
    /// </summary>
    protected virtual void CreateAIs(int numAIs, bool start = false)
    {
        for (int i = 0; i < numAIs; ++i)
        {
            AIPlayer.Create(start);
        }
    }

    public void PrintScoreboard()
    {
    }

    
    /// <summary>
    /// Pausing ends the match; EndMatch returns at once on later calls, so pause and focus loss
    /// together are handled once.
    /// </summary>
    protected virtual void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            this.EndMatch();
        }
    }

    /// <summary>
    /// Losing focus also ends the match.
    /// </summary>
    protected virtual void OnApplicationFocus(bool focus)
    {
        if (!focus)
        {
            this.EndMatch();
        }
    }

    /// <summary>
    /// Zeroes XP, kills and deaths in place but keeps names, ping and rating; each struct copy must
    /// be written back for the change to stick. The list is neither resorted nor refreshed here.
    /// </summary>
    [PunRPC]
    protected void ResetMatchScoreboard()
    {
        for (int i = 0; i < this.scoreboardEntries.Count; ++i)
        {
            var entry = this.scoreboardEntries[i];
            entry.xp = 0;
            entry.kills = 0;
            entry.deaths = 0;
            this.scoreboardEntries[i] = entry;
        }
    }

    /// <summary>
    /// Updates only the first entry matching both player and id; unknown keys are ignored and no
    /// resort happens.
    /// </summary>
    [PunRPC]
    protected void ReportPing(PhotonPlayer player, int playerAiPhotonViewId, int ping, int performanceRating)
    {
        if (player == null)
        {
            return;
        }

        for (int i = 0; i < this.scoreboardEntries.Count; ++i)
        {
            if (this.scoreboardEntries[i].player == player)
            {
                if (this.scoreboardEntries[i].aiPhotonViewId == playerAiPhotonViewId)
                {
                    var entry = this.scoreboardEntries[i];
                    entry.ping = ping;
                    entry.performanceRating = performanceRating;
                    this.scoreboardEntries[i] = entry;
                    return;

                }
            }
        }
    }

    /// <summary>
    /// Master only: adds xp to the matching entry and rebroadcasts the total; with no entry,
    /// broadcasts a new entry that holds xp as its total.
    /// </summary>
    [PunRPC]
    protected void IncrementXP(PhotonPlayer player, int playerAiPhotonViewId, int xp)
    {
        if (!PhotonNetwork.isMasterClient)
        {
            return;
        }

        for (int i = 0; i < this.scoreboardEntries.Count; ++i)
        {
            if (this.scoreboardEntries[i].player == player)
            {
                if (this.scoreboardEntries[i].aiPhotonViewId == playerAiPhotonViewId)
                {
                    int newXp = this.scoreboardEntries[i].xp + xp;
                    this.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)ScoreboardOp.UpdateScores,
                        player, playerAiPhotonViewId, (this.scoreboardEntries[i].xp + xp), this.scoreboardEntries[i].kills,
                        this.scoreboardEntries[i].deaths);
                    // Once a player passes 10000 XP in an online room, the room is closed so no
                    // one new joins. Example: 9950 plus 80 gives 10030 and closes the room.
                    if ((newXp >= 10000)
                        && (!PhotonNetwork.offlineMode)
                        && (PhotonNetwork.room != null)
                        && PhotonNetwork.room.IsOpen)
                    {
                        PhotonNetwork.room.IsOpen = false;
                    }
                    return;

                }
            }
        }

        this.photonView.RPC("UpdateMatchScoreboard", PhotonTargets.All, (int)ScoreboardOp.UpdateScores,
            player, playerAiPhotonViewId, xp, 0, 0);
    }

    /// <summary>
    /// Updates only the player's human entry (negative AI id); unknown players are ignored.
    /// </summary>
    [PunRPC]
    protected void UpdatePerformanceRating(PhotonPlayer player, int performanceRating)
    {
        for (int i = 0; i < this.scoreboardEntries.Count; ++i)
        {
            if (this.scoreboardEntries[i].player == player)
            {
                if (this.scoreboardEntries[i].aiPhotonViewId < 0)
                {
                    var entry = this.scoreboardEntries[i];
                    entry.performanceRating = performanceRating;
                    this.scoreboardEntries[i] = entry;
                    return;

                }
            }
        }

    }

    /// <summary>
    /// Applies a scoreboard change on this client; every score change in this class ends up here.
    /// </summary>
    [PunRPC]
    protected void UpdateMatchScoreboard(int scoreboardOp, PhotonPlayer player, int playerAiPhotonViewId, 
        int xp, int kills, int deaths)
    {
        // With no player, only Remove does anything: it deletes every player-less entry with that
        // AI id.
        if (player == null)
        {
            if (scoreboardOp == (int)ScoreboardOp.Remove)
            {
                var matchingEntries = new List<ScoreboardEntry>();
                foreach (var entry in this.scoreboardEntries)
                {
                    if ((entry.player == null) && (entry.aiPhotonViewId == playerAiPhotonViewId))
                    {
                        matchingEntries.Add(entry);
                    }
                }

                foreach (var matchingEntry in matchingEntries)
                {
                    this.scoreboardEntries.Remove(matchingEntry);
                }
            }

            return;
        }

        switch ((ScoreboardOp)scoreboardOp)
        {
            case ScoreboardOp.UpdateScores:

                for (int i = 0; i < this.scoreboardEntries.Count; ++i)
                {
                    if (((this.scoreboardEntries[i].player == player)
                        && (this.scoreboardEntries[i].aiPhotonViewId == playerAiPhotonViewId))
                        ||
                        ((this.scoreboardEntries[i].aiPhotonViewId >= 0) 
                        && (this.scoreboardEntries[i].aiPhotonViewId == playerAiPhotonViewId)))
                    {
                        var entry = this.scoreboardEntries[i];
                        var entryLevel = GameController.XpToLevel(entry.xp);
                        var newLevel = GameController.XpToLevel(xp);

                        // A level change on a bot this client owns calls LevelUp(1) once, even if
                        // the new XP spans more than one level.
                        if ((entryLevel != newLevel)
                            && (entry.player == PhotonNetwork.player)
                            && (entry.aiPhotonViewId >= 0))
                        {
                            PhotonView aiView = PhotonView.Find(entry.aiPhotonViewId);
                            if (aiView != null)
                            {
                                var aiPlayer = aiView.GetComponent<AIPlayer>();
                                if (aiPlayer != null)
                                {
                                    aiPlayer.LevelUp(1);
                                }
                            }

                        }

                        entry.player = player;
                        entry.xp = xp;
                        entry.kills = kills;
                        entry.deaths = deaths;
                        this.scoreboardEntries[i] = entry;
                        this.SortScores();

                        // Keeps ping and rating from the entry, since this RPC does not carry
                        // them.
                        if ((player == PhotonNetwork.player) && (playerAiPhotonViewId < 0))
                        {
                            this._myScore.player = player;
                            this._myScore.aiPhotonViewId = playerAiPhotonViewId;
                            this._myScore.xp = xp;
                            this._myScore.kills = kills;
                            this._myScore.deaths = deaths;
                            this._myScore.name = player.name;
                            this._myScore.ping = entry.ping;
                            this._myScore.performanceRating = entry.performanceRating;
                        }

                        UIManager.Instance().RefreshPlayerList(this.scoreboardEntries);
                        return;
                    }
                }

                var newEntry = new ScoreboardEntry();
                newEntry.player = player;
                newEntry.aiPhotonViewId = playerAiPhotonViewId;
                newEntry.xp = xp;
                newEntry.kills = kills;
                newEntry.deaths = deaths;
                newEntry.ping = 0;
                // A bot takes its fake name only if its view and AIPlayer exist on this client
                // yet.
                if (playerAiPhotonViewId >= 0)
                {
                    PhotonView aiView = PhotonView.Find(playerAiPhotonViewId);
                    if (aiView != null)
                    {
                        var aiPlayer = aiView.GetComponent<AIPlayer>();
                        if (aiPlayer != null)
                        {
                            newEntry.name = aiPlayer.fakeName;
                        }
                    }

                }
                else
                {
                    newEntry.name = player.name;
                }

                // An entry with no name is not added, and a later UpdateScores for the same key
                // tries again.
                if (!string.IsNullOrEmpty(newEntry.name))
                {
                    this.scoreboardEntries.Add(newEntry);
                    this.SortScores();

                    UIManager.Instance().RefreshPlayerList(this.scoreboardEntries);
                }

                // The cached score is set even when the entry was not added to the list.
                if ((player == PhotonNetwork.player) && (playerAiPhotonViewId < 0))
                {
                    this._myScore.player = player;
                    this._myScore.aiPhotonViewId = playerAiPhotonViewId;
                    this._myScore.xp = xp;
                    this._myScore.kills = kills;
                    this._myScore.deaths = deaths;
                    this._myScore.name = player.name;

                }

                break;

            case ScoreboardOp.Remove:
                // Uses the same match rule as UpdateScores and removes only the first match.
                for (int i = 0; i < this.scoreboardEntries.Count; ++i)
                {
                    if (((this.scoreboardEntries[i].player == player)
                        && (this.scoreboardEntries[i].aiPhotonViewId == playerAiPhotonViewId))
                        ||
                        ((this.scoreboardEntries[i].aiPhotonViewId >= 0) 
                        && (this.scoreboardEntries[i].aiPhotonViewId == playerAiPhotonViewId)))
                    {
                        this.scoreboardEntries.RemoveAt(i);
                        this.SortScores();
                        UIManager.Instance().RefreshPlayerList(this.scoreboardEntries);
                        return;

                    }
                }

                break;

            default:
                break;


        }
    }

    /// <summary>
    /// Keeps only entries whose player is in the current player list (so null players are dropped),
    /// recounts humans and bots, and sorts the rest. With an empty list the counts stay at zero.
    /// </summary>
    private void SortScores()
    {
        this.numRealPlayers = 0;
        this.numFakePlayers = 0;

        if (this.scoreboardEntries.Count > 0)
        {
            List<PhotonPlayer> currentPhotonPlayers = new List<PhotonPlayer>(PhotonNetwork.playerList);
            List<ScoreboardEntry> trimmedScores = new List<ScoreboardEntry>();

            foreach (var entry in this.scoreboardEntries)
            {
                if (!currentPhotonPlayers.Contains(entry.player))
                {
                    continue;
                }

                if (entry.aiPhotonViewId < 0)
                {
                    ++this.numRealPlayers;
                }
                else
                {
                    ++this.numFakePlayers;
                }

                trimmedScores.Add(entry);
            }

            // Order: XP descending, kills descending, deaths ascending, AI id ascending, then
            // player name. Example: two entries with 500 XP, 3 kills and 1 death put the human
            // (-1) before the bot.
            trimmedScores.Sort((ScoreboardEntry e1, ScoreboardEntry e2) =>
            {
                if (e1.xp > e2.xp)
                {
                    return -1;
                }
                else if (e1.xp < e2.xp)
                {
                    return 1;
                }
                else if (e1.kills > e2.kills)
                {
                    return -1;
                }
                else if (e1.kills < e2.kills)
                {
                    return 1;
                }
                else if (e1.deaths < e2.deaths)
                {
                    return -1;
                }
                else if (e1.deaths > e2.deaths)
                {
                    return 1;
                }
                else if (e1.aiPhotonViewId < e2.aiPhotonViewId)
                {
                    return -1;
                }
                else if (e1.aiPhotonViewId > e2.aiPhotonViewId)
                {
                    return 1;
                }
                else // Alphabetic order
                {
                    return e1.player.name.CompareTo(e2.player.name);
                }
            });

            this.scoreboardEntries = trimmedScores;

        }
    }

    public override void OnLeftRoom()
    {

    }

    /// <summary>
    /// Runs at most once: freezes visuals, leaves the room, hides input and gameplay UI, fills the
    /// match-over menu and the high-score snapshot from this client's human player, disables all
    /// player scripts and opens the menu.
    /// </summary>
    public virtual void EndMatch()
    {
        if (this.hasLeftMatch)
        {
            return;
        }

        this.Freeze();
        PhotonNetwork.LeaveRoom();

        // From here on the coroutines stop at their next wake-up.
        this.hasLeftMatch = true;

        this.inputManager.SetActive(false);
        this.gameplayCanvas.SetActive(false);

        bool matchOverPopulated = false;


        foreach (var networkedPlayer in GameObject.FindObjectsOfType<NetworkedPlayer>())
        {
            ScoreboardEntry myScore;
            if ((networkedPlayer != null) && networkedPlayer.photonView.isMine 
                && (networkedPlayer.AiPhotonViewId() < 0) && this.MyScore(out myScore))
            {
                string bodyId = networkedPlayer.BodyId();
                string headId = networkedPlayer.HeadId();
                // Copies the perks, so later changes on the player object do not reach the menu or
                // the snapshot.
                Dictionary<PerkType, int> perks = new Dictionary<PerkType, int>(networkedPlayer.ActivePerks());
                int level = GameController.XpToLevel(myScore.xp);

                MenuMatchOverMP.Instance().Populate(myScore.xp, level, 
                    myScore.kills, bodyId, headId, perks);
                matchOverPopulated = true;

                HighScoreSnapshot.Instance().MakeSnapshot(bodyId, headId, perks, level);

                // Saves only a score higher than the stored best.
                if (myScore.xp > HighScoreSnapshot.highestScore)
                {
                    HighScoreSnapshot.Instance().SaveInfo(myScore.xp, level, bodyId, headId, perks);
                }
            }
        }

        foreach (var networkedPlayer in GameObject.FindObjectsOfType<NetworkedPlayer>())
        {
            foreach (var aiController in networkedPlayer.GetComponentsInChildren<AIController>())
            {
                aiController.KillAllJobs();
            }

            foreach (MonoBehaviour script in networkedPlayer.GetComponentsInChildren<MonoBehaviour>())
            {
                script.enabled = false;
            }
        }

        // If no local human player object was found, the menu still gets the score, with the
        // static body and head ids and no perks.
        ScoreboardEntry myScoreFallback;
        if (!matchOverPopulated && this.MyScore(out myScoreFallback))
        {
            string bodyId = NetworkedPlayer.staticBodyId;
            string headId = NetworkedPlayer.staticHeadId;
            Dictionary<PerkType, int> perks = new Dictionary<PerkType, int>();
            int level = GameController.XpToLevel(myScoreFallback.xp);

            MenuMatchOverMP.Instance().Populate(myScoreFallback.xp, level, myScoreFallback.kills, bodyId, headId, perks);
            matchOverPopulated = true;
        }

        MenusManager.Instance().OpenMenu(MenuType.MP_MATCH_OVER);

        ObjectPoolManager.Instance.Purge();

    }

    /// <summary>
    /// Stops each player's animators and fire effects, disables every script on its body and
    /// detaches the body from the player, then pauses pickup spinning in the arena.
    /// </summary>
    public void Freeze()
    {
        foreach (var networkedPlayer in GameObject.FindObjectsOfType<NetworkedPlayer>())
        {
            foreach (Animator animator in networkedPlayer.GetComponentsInChildren<Animator>())
            {
                animator.Stop();
            }

            foreach (FireEffect fireEffect in networkedPlayer.GetComponentsInChildren<FireEffect>())
            {
                fireEffect.enabled = false;
            }

            // Disable all components to freeze math
            Body body = networkedPlayer.GetBody();
            if (body != null)
            {
                foreach (MonoBehaviour script in body.GetComponentsInChildren<MonoBehaviour>())
                {
                    script.enabled = false;
                }

                body.transform.SetParent(null);
            }

        }

        Arena.pausePickupSpins = true;
    }

    /// <summary>
    /// Object.Destroy removes objects only on this client; it sends nothing over the network.
    /// </summary>
    public void CleanUp()
    {
        foreach (var networkedPlayer in GameObject.FindObjectsOfType<NetworkedPlayer>())
        {
            GameObject.Destroy(networkedPlayer.gameObject);
        }
    }

    /// <summary>
    /// Always returns true; the score is the default value if no update for this client's human
    /// entry ever arrived.
    /// </summary>
    public bool MyScore(out ScoreboardEntry myScore)
    {
        myScore = this._myScore;
        return true;
    }


}

public class MatchOverMPEnable : MonoBehaviour { }
