/*
 * Runs the single-player tutorial as a numbered sequence of steps on top of the match manager.
 * AdvanceTutorial(n) moves on only when the current step equals n, so repeated or stale calls from
 * events and timers are ignored. Prompt steps 1, 3, 6, 8 and 10 show a prompt, hide the gameplay
 * UI and freeze input. The play steps between them restore control and wait for a goal: moving,
 * collecting pickups, choosing a perk, shooting or killing the bots, several of them with a
 * timeout. The base AI management is replaced, so bots exist only from step 9.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialManager : MatchManager
{
    [SerializeField] private GameObject movePrompt;
    [SerializeField] private GameObject collectPrompt;
    [SerializeField] private GameObject shootPrompt;
    [SerializeField] private GameObject fightPrompt;
    [SerializeField] private GameObject completePrompt;

    static TutorialManager tutorialManager;
    public static TutorialManager Current()
    {
        return tutorialManager;
    }

    // progression states
    private int tutorialStep = 0;
    /// <summary>
    /// Counters for the goals of steps 2, 4 and 7; nothing here resets them.
    /// </summary>
    private float totalMoveDist = 0.0f;
    private int totalPickups = 0;
    private float totalShootTime = 0.0f;

    protected virtual void Awake()
    {
        base.Awake();
        tutorialManager = this;

        // One second after Awake the tutorial enters step 1, unless something has already advanced
        // it.
        StartCoroutine(WaitThenDo(1.0f, () =>
        {
            if (tutorialStep == 0)
            {
                AdvanceTutorial(0);
            }
        }));
        
        // Input starts frozen; step 2 is the first step to unfreeze it.
        InputManager.Freeze();
    }

    protected override void Start()
    {
        base.Start();
        UIManager.Instance().HideGameplayUI(); // might already be hidden  by opening the startscreen
    }

    /// <summary>
    /// Runs action after waitTime seconds. Callers recheck tutorialStep inside action because the
    /// step may have changed during the wait.
    /// </summary>
    IEnumerator WaitThenDo(float waitTime, System.Action action)
    {
        yield return new WaitForSeconds(waitTime);
        action?.Invoke();
    }
    
    //////////////////
    // Handle Events //
    //////////////////

    public void PlayerMoved(float dist)
    {
        // Distance counts only during step 2; more than 20 units in total ends the step.
        if (tutorialStep != 2)
            return;

        totalMoveDist += dist;
        if (totalMoveDist > 20.0f)
        {
            AdvanceTutorial(2);
        }
    }

    public void PlayerShot(float deltaTime)
    {
        if (tutorialStep != 7)
            return;

        // Shooting time adds up only during step 7. More than 2 seconds in total ends the step,
        // for example 130 frames of about 0.016 seconds.
        totalShootTime += deltaTime;
        if (totalShootTime > 2.0f)
        {
            AdvanceTutorial(7);
        }
    }

    public void PlayerPickedUp()
    {
        if (tutorialStep != 4)
            return;

        // Two pickups collected during step 4 end the step.
        totalPickups++;
        if (totalPickups >= 2)
        {
            AdvanceTutorial(4);
        }
    }

    public void PlayerSelectedPerk()
    {
        if (tutorialStep != 5)
            return;

        // Step 5 ends 3 seconds after a perk is chosen. Further choices in that window only start
        // more timers, which the step check inside the action absorbs.
        StartCoroutine(WaitThenDo(3.0f, () =>
        {
            if (tutorialStep == 5)
            {
                AdvanceTutorial(5);
            }
        }));
    }

    public bool AllowPickups()
    {
        // Pickups stay off through steps 0 to 3; TutorialArena checks this before seeding XP.
        return tutorialStep >= 4;
    }

    public void AllAIsKilled()
    {
        if (tutorialStep != 10)
            return;
        // give the player a moment to see all the grave stones
        StartCoroutine(WaitThenDo(3.0f, () =>
        {
            if (tutorialStep == 10)
            {
                AdvanceTutorial(10);
            }
        }));
    }

    /////////////////////////
    // Manage progression //
    ////////////////////////
    public void AdvanceTutorial(int step)
    {
        // Example: at step 4, AdvanceTutorial(4) moves to step 5, while AdvanceTutorial(3) or a
        // second AdvanceTutorial(4) does nothing.
        if (tutorialStep != step)
            return; // can't skip ahead

        tutorialStep++;

        switch (tutorialStep)
        {
            case 1:
                movePrompt.SetActive(true);
                UIManager.Instance().HideGameplayUI();
                InputManager.Freeze();
                break;
            case 2:
                movePrompt.SetActive(false);
                SoundManager.PlaySound2D(GameSound.Menu_Forward);
                UIManager.Instance().ShowGameplayUI();
                InputManager.Unfreeze();
                // if the player hasn't moved for a while, just advance
                StartCoroutine(WaitThenDo(15.0f, () =>
                {
                    if (tutorialStep == 2)
                    {
                        AdvanceTutorial(2);
                    }
                }));
                break;
            case 3:
                collectPrompt.SetActive(true);
                SoundManager.PlaySound2D(GameSound.Menu_Switch);
                UIManager.Instance().HideGameplayUI();
                InputManager.Freeze();
                break;
            case 4:
                collectPrompt.SetActive(false);
                SoundManager.PlaySound2D(GameSound.Menu_Forward);
                UIManager.Instance().ShowGameplayUI();
                // Pickups are allowed from this step on, so AllowPickups does not block the 5%
                // seeding here.
                Arena.Current().InitXpDistribution(0.05f);
                InputManager.Unfreeze();
                break;
            case 5:
                // try to give them time to react to the level up, but otherwise, don't hold them up
                break;
            case 6:
                shootPrompt.SetActive(true);
                SoundManager.PlaySound2D(GameSound.Menu_Switch);
                UIManager.Instance().HideGameplayUI();
                InputManager.Freeze();
                break;
            case 7:
                shootPrompt.SetActive(false);
                SoundManager.PlaySound2D(GameSound.Menu_Forward);
                UIManager.Instance().ShowGameplayUI();
                InputManager.Unfreeze();
                StartCoroutine(WaitThenDo(15.0f, () =>
                {
                    if (tutorialStep == 7)
                    {
                        AdvanceTutorial(7);
                    }
                }));
                break;
            case 8:
                fightPrompt.SetActive(true);
                SoundManager.PlaySound2D(GameSound.Menu_Switch);
                UIManager.Instance().HideGameplayUI();
                InputManager.Freeze();
                break;
            case 9:
                fightPrompt.SetActive(false);
                SoundManager.PlaySound2D(GameSound.Menu_Forward);
                UIManager.Instance().ShowGameplayUI();
                InputManager.Unfreeze();
                // CreateAIs requires tutorialStep to be at least 9, which now holds, so 4 bots are
                // spawned. After 60 seconds the fight ends anyway.
                CreateAIs(4);
                StartCoroutine(WaitThenDo(60.0f, () =>
                {
                    if (tutorialStep == 9)
                    {
                        AdvanceTutorial(9);
                    }
                }));
                break;
            case 10:
                // Kill any remaining AI
                AIPlayer[] aiPlayers = FindObjectsOfType<AIPlayer>();
                foreach (AIPlayer ai in aiPlayers)
                {
                    // Each remaining bot dies on all clients through an RPC, so no bots remain
                    // into the completion screen.
                    ai.photonView.RPC("Die", PhotonTargets.All, Vector3.zero, 0.0f);
                }
                UIManager.Instance().UncoverScreen();
                completePrompt.SetActive(true);
                SoundManager.PlaySound2D(GameSound.Gameplay_MatchEnd);
                UIManager.Instance().HideGameplayUI();
                InputManager.Freeze();
                break;
            case 11:
                // Step 11 marks the tutorial as done, then leaves the room and the scene.
                GameController.SetDoneTutorial();
                QuitTutorial();
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// These empty overrides switch off the base class's automatic AI spawning and limits; bots
    /// come only from CreateAIs at step 9.
    /// </summary>
    protected override IEnumerator ManageAIs()
    {
        yield break;
    }

    protected override void LimitAIs()
    {
    }

    protected override void GuaranteeAIs()
    {
    }

    protected override IEnumerator guaranteeAIs(int numAIs)
    {
        yield break;
    }

    // really, if we hit step 9, we want to start generating AIs
    protected override void CreateAIs(int numAIs, bool start = false)
    {
        // Calls made before step 9 spawn nothing, whatever numAIs is.
        if (tutorialStep >= 9)
        {
            for (int i = 0; i < numAIs; i++)
            {
                AIPlayer.Create(start);
            }
        }
    }

    /// <summary>
    /// Pause and focus changes are ignored during the tutorial.
    /// </summary>
    protected override void OnApplicationPause(bool pause)
    {
    }

    protected override void OnApplicationFocus(bool focus)
    {
    }

    public override void EndMatch()
    {
        // get you out of this loooooop
        tutorialStep = 9;
        // Forcing step 9 first makes the step check pass, so ending the match always jumps to the
        // completion step 10.
        AdvanceTutorial(9);
    }

    public void QuitTutorial()
    {
        // Teardown order: leave the room, purge the pooled objects, run the base cleanup, destroy
        // all players, then load the Empty scene.
        PhotonNetwork.LeaveRoom();
        ObjectPoolManager.Instance.Purge();
        CleanUp();
        foreach (NetworkedPlayer player in FindObjectsOfType<NetworkedPlayer>())
            Destroy(player.gameObject);
        Application.LoadLevel("Empty");
        // The start menu is opened one end-of-frame later, after the scene load has been
        // requested.
        StartCoroutine(WaitThenOpenStartMenu());
    }

    IEnumerator WaitThenOpenStartMenu()
    {
        yield return new WaitForEndOfFrame();
        MenusManager.Instance().OpenMenu(MenuType.START);
    }

    public override void OnAILeft(AIPlayer aiPlayer)
    {
        base.OnAILeft(aiPlayer);
        // if this was the last bot you killed, move on
        if (tutorialStep == 9)
        {
            AIPlayer[] aiPlayers = GameObject.FindObjectsOfType<AIPlayer>();
            // When no AIPlayer objects remain, step 9 ends one second later. The step check in
            // AdvanceTutorial ignores this call if the 60-second timer has already moved on.
            if (aiPlayers.Length == 0)
            {
                StartCoroutine(WaitThenDo(1.0f, () =>
                {
                    AdvanceTutorial(9);
                }));
            }
        }
    }

}
