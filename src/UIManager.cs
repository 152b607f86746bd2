/*
 * Drives the in-match HUD from a single instance reached through Instance(), which Awake sets.
 * RefreshPlayerList is the main path. Given scores in rank order, it sets a unique leader in
 * NetworkedPlayer's static fields and advances the local XP bar and level (shake, animator
 * trigger, perk selector and a visual effect RPC). It then fills five rank rows and a divider
 * showing the local player's place. Other members show connection and ping warnings and end the
 * match through MatchManager after a delay, fading in a screen cover. Leaving first kills the
 * local player with a Die RPC.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;

public class UIManager : Photon.PunBehaviour
{
    //Gameplay Stuff
    [SerializeField]
    private GameObject gameplayUI;

    [SerializeField]
    private GameObject connectionFailureObj;
    [SerializeField]
    private GameObject badPingObj;
    [SerializeField]
    private GameObject spawningMessageObj;
    [SerializeField]
    private Text[] rankList;
    [SerializeField]
    private Text rankOutOfTopFive;
    [SerializeField]
    private Text rankListDividerSizer;  // if me is out of the top ranks, this text will be the same size as the longest one out of the top five.
    [SerializeField]
    private GameObject rankListDivider;
    [SerializeField]
    private GameObject meInTop5DotDotDot;
    [SerializeField]
    private GameObject meOutOfTop5DotDotDot;

    [SerializeField]
    Image xpBarFill;
    [SerializeField]
    Text nextLevelText;
    [SerializeField]
    Animator xpBarAnimator;
    /// <summary>
    /// The last level seen for the local player. Each refresh compares the computed level against
    /// it, so level-up effects play once per increase. Start resets it to 0.
    /// </summary>
    int xpLevel = 0;

    [SerializeField]
    private CanvasGroup screenCover;

    private const float killReportDuration = 2f;
    private const float killReportSpacing = 40f;
    private const float killReportSpeed = 10f;
    [SerializeField]
    private KillReport killReportPrefab;
    [SerializeField]
    private Transform killReportParent;
    private List<KillReport> killReports = new List<KillReport>();
    private NetworkedPlayer topDogPlayer;

    private static UIManager instance;
    private PhotonPlayer topDogOwner;
    private int topDogAiPhotonViewId;

    private CameraShake cameraShake;

    /// <summary>
    /// A leader is held as both fields because entries with the same PhotonPlayer are told apart by
    /// aiPhotonViewId; a negative id marks the human's own entry.
    /// </summary>
    public class TopDog
    {
        public PhotonPlayer photonPlayer;
        public int aiPhotonViewId;
    }
    [PunRPC]
    public void ReportKill(PhotonPlayer killer, int killerAiPhotonViewId, PhotonPlayer killee, int killeeAiPhotonViewId, int killType)
    {
        KillReport report = Instantiate(killReportPrefab, killReportParent);
        report.SetContents(EntryName(killer, killerAiPhotonViewId), EntryName(killee, killeeAiPhotonViewId), (KillType)killType);
        killReports.Insert(0, report);
        StartCoroutine(ShowKillReport(report));
    }

    private string EntryName(PhotonPlayer player, int aiPhotonViewId)
    {
        foreach (ScoreboardEntry entry in MatchManager.Instance().ScoresList())
        {
            if (entry.player == player && entry.aiPhotonViewId == aiPhotonViewId)
            {
                return entry.name;
            }
        }
        return player != null ? player.name : string.Empty;
    }

    // The newest report stands at the top; older ones slide down a row each and go after their duration.
    private IEnumerator ShowKillReport(KillReport report)
    {
        Transform row = report.transform;
        for (float shown = 0f; shown < killReportDuration; shown += Time.deltaTime)
        {
            Vector3 slot = Vector3.down * killReportSpacing * killReports.IndexOf(report);
            row.localPosition = Vector3.Lerp(row.localPosition, slot, killReportSpeed * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }
        killReports.Remove(report);
        Destroy(report.gameObject);
    }

    public static UIManager Instance()
    {
        // Holds whatever the most recent Awake stored; null before any Awake has run.
        return instance;
    }

    public void ShowGameplayUI()
    {
        gameplayUI.SetActive(true);
    }

    public void HideGameplayUI()
    {
        gameplayUI.SetActive(false);
    }

    public void OnConnectionFail()
    {
        // The failure message is not shown while a tutorial runs, but the match still ends 5
        // seconds later in either case.
        if(TutorialManager.Current() == null)
        {
            connectionFailureObj.SetActive(true);
        }
        StartCoroutine(WaitThenQuit(5f));
    }

    IEnumerator WaitThenQuit(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        MatchManager.Instance().EndMatch();
    }

    public void ShowHidePingWarning(int ping)
    {
        if (badPingObj == null || TutorialManager.Current() != null)
        {
            return;
        }
        // Above 200 shows the warning; 200 or less hides it. The method returns unchanged when no
        // warning object is assigned or a tutorial is running.
        if (ping > 200)
        {
            badPingObj.SetActive(true);
        }
        else
        {
            badPingObj.SetActive(false);
        }
    }
    public void HideSpawnMessage()
    {
        spawningMessageObj.SetActive(false);
    }

    void Awake()
    {
        instance = this;
    }

    // Use this for initialization
    void Start()
    {
        // Requires an object tagged UICamera with a Camera on it or a child; otherwise this line
        // throws and the canvas keeps its old camera.
        Camera camera = GameObject.FindGameObjectWithTag("UICamera").GetComponentInChildren<Camera>();
        Canvas canvas = GetComponentInChildren<Canvas>();
        canvas.worldCamera = camera;
        xpLevel = 0;
    }

    public void ChangeLevelText()
    {
        nextLevelText.text = xpLevel.ToString();
    }

    void ShowPerkSelector(int forLevel)
    {
        // Only active children are searched, so a selector on an inactive object is not found and
        // the perk choice is skipped.
        PerkSelector selector = GetComponentInChildren<PerkSelector>();
        if (selector != null)
        {
            if (!selector.Showing())
            {
                selector.Show(forLevel);
            }
            else
            {
                // If the selector is already open, this coroutine waits for it to close and then
                // one more second. Each level-up that arrives while it is open starts its own
                // waiting coroutine.
                StartCoroutine(WaitThenShowPerkSelector(selector, forLevel));
            }
        }
    }

    IEnumerator WaitThenShowPerkSelector(PerkSelector perkSelector, int forLevel)
    {
        while(perkSelector.Showing() == true)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForSeconds(1f);
        perkSelector.Show(forLevel);

    }
    public void RefreshPlayerList(List<ScoreboardEntry> scores)
    {
        TopDog topDog = new TopDog();
        int topScore = -1;
        for (int i = 0; i < scores.Count; i++)
        {
            // Strict greater-than keeps the earlier entry on a tie. The scan stops at the local
            // human's entry (the break below), so only entries up to it compete for leader.
            if (scores[i].xp > topScore)
            {
                topDog.photonPlayer = scores[i].player;
                topDog.aiPhotonViewId = scores[i].aiPhotonViewId;
                topScore = scores[i].xp;
            }

            if (scores[i].player == PhotonNetwork.player && scores[i].aiPhotonViewId < 0)
            {
                xpBarFill.fillAmount = GameController.ProgressToNextLevelNormalized(scores[i].xp);
                int newLevel = GameController.XpToLevel(scores[i].xp);
                // Only an increase triggers effects. Jumping several levels in one refresh shows a
                // single perk selector, for the final level.
                if (newLevel > xpLevel)
                {
                    Instance().ShakeCamera(1f, 2f);
                    xpLevel = newLevel;
                    xpBarAnimator.SetTrigger("levelUp");
                    ShowPerkSelector(xpLevel);
                    if (NetworkedPlayer.myPlayer != null)
                    {
                        // The effect is sent to every client through the local player's own view,
                        // and only when that player object exists.
                        NetworkedPlayer.myPlayer.photonView.RPC("ShowVisualEffect", PhotonTargets.All, (int)NetworkedPlayer.VisualEffectType.LEVEL_UP);
                    }
                }
                break;
            }
        }
        ///tally number of people with most xp to see if previous topDog should remain.
        int numWithSameXP = 0;
        // The count covers the whole list. Example: xp 50, 50, 30 gives two at 50, so the static
        // leader fields keep their previous values. An empty list leaves topScore at -1 and also
        // changes nothing.
        for (int i = 0; i < scores.Count; i++)
        {
            if (scores[i].xp == topScore)
            {
                numWithSameXP++;
            }
        }
        //if only one person has that xp, topDog is legit.
        if (numWithSameXP == 1 && topScore != -1)
        {
            NetworkedPlayer.leaderPhotonPlayer = topDog.photonPlayer;
            NetworkedPlayer.leaderAiPhotonViewId = topDog.aiPhotonViewId;
        }

        // The divider, the out-of-top-five row and both ellipsis markers are cleared on every
        // refresh and re-enabled below only for the local player's case.
        rankListDivider.SetActive(false);
        rankOutOfTopFive.text = string.Empty;
        meInTop5DotDotDot.SetActive(false);
        meOutOfTop5DotDotDot.SetActive(false);

        // Rows follow list position, so scores must already be in rank order. A missing entry
        // hides its row, and the Outline is on only for the local human's row.
        if (scores.Count >= 1)
        {
            rankList[0].gameObject.SetActive(true);
            rankList[0].text = string.Format("1. {0} ({1})", scores[0].name, scores[0].xp);
            if (scores[0].player == PhotonNetwork.player && scores[0].aiPhotonViewId < 0)
            {
                //Highlight
                rankList[0].GetComponent<Outline>().enabled = true;
            }
            else
            {
                //not you. Don't highlight
                rankList[0].GetComponent<Outline>().enabled = false;
            }
        }
        else
        {
            rankList[0].gameObject.SetActive(false);
        }

        if (scores.Count >= 2)
        {
            rankList[1].gameObject.SetActive(true);
            rankList[1].text = string.Format("2. {0} ({1})", scores[1].name, scores[1].xp);
            if (scores[1].player == PhotonNetwork.player && scores[1].aiPhotonViewId < 0)
            {
                //Highlight
                rankList[1].GetComponent<Outline>().enabled = true;
            }
            else
            {
                //not you. Don't highlight
                rankList[1].GetComponent<Outline>().enabled = false;
            }
        }
        else
        {
            rankList[1].gameObject.SetActive(false);
        }

        if (scores.Count >= 3)
        {
            rankList[2].gameObject.SetActive(true);
            rankList[2].text = string.Format("3. {0} ({1})", scores[2].name, scores[2].xp);
            if (scores[2].player == PhotonNetwork.player && scores[2].aiPhotonViewId < 0)
            {
                //Highlight
                rankList[2].GetComponent<Outline>().enabled = true;
            }
            else
            {
                //not you. Don't highlight
                rankList[2].GetComponent<Outline>().enabled = false;
            }
        }
        else
        {
            rankList[2].gameObject.SetActive(false);
        }

        if (scores.Count >= 4)
        {
            rankList[3].gameObject.SetActive(true);
            rankList[3].text = string.Format("4. {0} ({1})", scores[3].name, scores[3].xp);
            if (scores[3].player == PhotonNetwork.player && scores[3].aiPhotonViewId < 0)
            {
                //Highlight
                rankList[3].GetComponent<Outline>().enabled = true;
            }
            else
            {
                //not you. Don't highlight
                rankList[3].GetComponent<Outline>().enabled = false;
            }
        }
        else
        {
            rankList[3].gameObject.SetActive(false);
        }

        if (scores.Count >= 5)
        {
            rankList[4].gameObject.SetActive(true);
            rankList[4].text = string.Format("5. {0} ({1})", scores[4].name, scores[4].xp);
            if (scores[4].player == PhotonNetwork.player && scores[4].aiPhotonViewId < 0)
            {
                //Highlight
                rankList[4].GetComponent<Outline>().enabled = true;
            }
            else
            {
                //not you. Don't highlight
                rankList[4].GetComponent<Outline>().enabled = false;
            }
        }
        else
        {
            rankList[4].gameObject.SetActive(false);
        }

        // With fewer than five entries the sizer keeps whatever text it had before.
        if (scores.Count >= 5)
        {
            rankListDividerSizer.text = string.Format("5. {0} ({1})", scores[4].name, scores[4].xp);
        }

        // If the local player is in the top five, the divider and in-top-five ellipsis appear only
        // when there are more than five entries. The method then returns with the outside row left
        // empty.
        for (int i = 0; i < scores.Count && i < 5; i++)
        {
            if (scores[i].player == PhotonNetwork.player && scores[i].aiPhotonViewId < 0)
            {
                if (scores.Count > 5)
                {
                    rankListDivider.SetActive(true);
                    meInTop5DotDotDot.SetActive(true);
                }
                return;
            }
        }
        // Example: with 8 entries and the local player at index 5, the row reads "6. name (xp)".
        // The sizer takes the longer of that row and row five, and the trailing ellipsis shows
        // because 5 is before the last index, 7. At index 7 it would not show. If the local player
        // is absent, the divider stays hidden.
        for (int i = 5; i < scores.Count; i++)
        {
            if(scores[i].player == PhotonNetwork.player && scores[i].aiPhotonViewId < 0)
            {
                rankOutOfTopFive.text = string.Format("{0}. {1} ({2})", i + 1, scores[i].name, scores[i].xp);
                if (rankListDividerSizer.text.Length < rankOutOfTopFive.text.Length)
                {
                    rankListDividerSizer.text = rankOutOfTopFive.text;
                }
                rankListDivider.SetActive(true);
                if (scores.Count > 6 && i < scores.Count - 1)
                {
                    meOutOfTop5DotDotDot.SetActive(true);
                }
                return;
            }
        }
	}
    public void EndGameButtonClicked()
    {
        // This looks for this client's own non-bot player. If it is alive, a Die RPC to all
        // clients kills it, and the method returns without ending the match itself. If it is dead,
        // a coroutine waits for it to respawn. With no such player, the screen is covered and the
        // match ends after 2 seconds.
        NetworkedPlayer[] players = FindObjectsOfType<NetworkedPlayer>();
        foreach (NetworkedPlayer player in players)
        {
            if (player.photonView.isMine && player.AiPhotonViewId() < 0)
            {
                if (player.IsAlive())
                {
                    player.photonView.RPC("Die", PhotonTargets.All, Vector3.up, 0f);
                }
                else
                {
                    StartCoroutine(WaitThenKillPlayer(player));
                }
                return;
            }
        }
        CoverScreen();
        StartCoroutine(WaitThenEndGame(2f));
    }

    IEnumerator WaitThenKillPlayer(NetworkedPlayer p)
    {
        // This polls each frame for up to 5 seconds while the player exists and is dead. If it
        // comes back alive, it is killed. If it was destroyed or time ran out, the match ends as
        // in the no-player case.
        float timeoutTime = Time.time + 5f;
        while (Time.time < timeoutTime && p != null && !p.IsAlive())
        {
            yield return new WaitForEndOfFrame();
        }
        if (p != null && p.IsAlive())
        {
            p.photonView.RPC("Die", PhotonTargets.All, Vector3.up, 0f);
        }
        else
        {
            CoverScreen();
            StartCoroutine(WaitThenEndGame(2f));
        }
    }

    IEnumerator WaitThenEndGame(float waitTime)
    {
        // The gameplay UI is hidden at once, before the wait.
        Instance().HideGameplayUI();
        yield return new WaitForSeconds(waitTime);
        MatchManager.Instance().EndMatch();
    }

    public void ShakeCamera(float strength, float duration)
    {
        if (cameraShake == null)
        {
            // Cached on first use. Without a CameraShake on this object, the call does nothing.
            cameraShake = GetComponent<CameraShake>();
        }
        if (cameraShake != null)
        {
            cameraShake.Shake(strength, duration);
        }
    }

    public void CoverScreen()
    {
        StartCoroutine(coverScreen());
    }

    IEnumerator coverScreen()
    {
        screenCover.gameObject.SetActive(true);
        while (screenCover.alpha != 1f)
        {
            // Each frame closes a share 2 * deltaTime of the remaining gap to full opacity, about
            // 3.3% per frame at 60 fps, so the fade slows as it nears 1.
            screenCover.alpha = Mathf.Lerp(screenCover.alpha, 1f, 2f * Time.deltaTime);
            yield return new WaitForEndOfFrame();
        }
    }

    public void UncoverScreen()
    {
        StartCoroutine(KeepScreenUncovered(1f));
    }

    IEnumerator KeepScreenUncovered(float duration)
    {
        // For one second, this deactivates the cover on every frame it is active, overriding any
        // cover fade started in that time. Alpha is not reset, so a later cover resumes from that
        // opacity.
        float endTime = Time.time + duration;
        while (Time.time < endTime)
        {
            if (screenCover.gameObject.activeSelf) { screenCover.gameObject.SetActive(false); }
            yield return new WaitForEndOfFrame();
        }
    }
}
