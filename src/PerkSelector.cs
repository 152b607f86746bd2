/*
 * Runs the three-reel perk slot screen. Show draws three different perks by weight, leaving out
 * perks that can't stack or that have reached their stack limit. It puts their icons on the final
 * slots and starts each reel at a different height. Update rolls the reels down to the bottom and
 * enables the buttons only once every reel has stopped. SelectPerk raises the chosen perk's count,
 * sends the new level to the local human player through an RPC, then hides the screen, and showing
 * turns false 0.7 seconds later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PerkSelector : MonoBehaviour {

	[SerializeField]
	private Animator animator;//used for animating close

    [SerializeField]
    private ScrollRect[] scrollRects;
    [SerializeField]
    private Button[] buttons;
    [SerializeField]
    private Transform[] contentContainers;
    [SerializeField]
    private Transform[] finalIcons;
    [SerializeField]
    private Text perkName;

	/// <summary>
	/// This holds one target scroll position for each reel, and Update moves each reel toward its
	/// target.
	/// </summary>
	private float[] targetScrolls;
	private bool showing = false;
	private bool scrolling = false;

	private PerkManager.PerkDefinition perk0;
	private PerkManager.PerkDefinition perk1;
	private PerkManager.PerkDefinition perk2;
    /// <summary>
    /// This maps each perk type to the number of times it has been chosen on this selector.
    /// </summary>
    private Dictionary<PerkType, int> activePerks = new Dictionary<PerkType, int>();

    void Start(){
        targetScrolls = new float[scrollRects.Length];
        for(int n = 0; n < scrollRects.Length; ++n){
			scrollRects[n].verticalNormalizedPosition = 1f;
            // Targets equal the current positions, so Update moves nothing until Shuffle sets new
            // targets.
            targetScrolls[n] = scrollRects[n].verticalNormalizedPosition;
		}
		DisableButtons ();
	}

	void Update(){
		if (showing && scrolling) {
			bool doneScrolling = true;
            SoundManager.PlayLoop2D (GameSound.PerkSelect_Ratchet, .4f);
            for(int n = 0; n < scrollRects.Length; ++n){
                if (scrollRects [n].verticalNormalizedPosition != targetScrolls [n]) {
                    // Each reel moves at 0.75 of its scroll range per second. For example, the
                    // third reel starts at 1.0 and takes about 1.33 seconds to reach 0.
                    scrollRects [n].verticalNormalizedPosition = Mathf.MoveTowards (scrollRects [n].verticalNormalizedPosition, targetScrolls [n], 0.75f * Time.deltaTime);
                }
                if (Mathf.Abs (scrollRects [n].verticalNormalizedPosition - targetScrolls [n]) > 0.005f) {
                    doneScrolling = false;
                } else {
                    // A reel within 0.005 of its target snaps to it, so the exact comparison above
                    // stops moving it.
                    scrollRects [n].verticalNormalizedPosition = targetScrolls [n];
                }
            }
			if (doneScrolling) {
                SoundManager.StopSound2D ();
                EnableButtons ();
				scrolling = false;
			}
		}
	}

	private bool Shuffle(int level)
    {
        perk0 = null;
        perk1 = null;
        perk2 = null;
        for(int selector = 0; selector < contentContainers.Length; ++selector){
            foreach (Transform t in contentContainers[selector].transform) {
                // Each other icon moves to the front with even odds, while the final icon itself
                // is never moved.
                if (t != finalIcons [selector] && Random.Range(0, 2) == 0) {
                    t.SetAsFirstSibling ();
                }
            }
        }
        List<PerkType> exclusions = new List<PerkType> ();
        foreach (KeyValuePair<PerkType, int> pair in activePerks) {
            PerkManager.PerkDefinition def = PerkManager.Instance ().GetDefinition (pair.Key);
            // A perk is excluded when it doesn't stack, or when it has a positive limit that its
            // count has reached.
            if (def != null && (!def.stackable || (def.stackLimit > 0 && pair.Value >= def.stackLimit))) {
                exclusions.Add (def.type);
            }
        }
        perk0 = PerkManager.Instance ().GetRandomDefinition (exclusions.ToArray ());
        if (perk0 == null) {
			// Fewer than three available perks makes Shuffle return false, and Show then leaves
			// the screen closed.
			return false;
		}
        // Adding each pick to the exclusions keeps the three offers different.
        exclusions.Add (perk0.type);
        perk1 = PerkManager.Instance ().GetRandomDefinition (exclusions.ToArray ());
        if (perk1 == null) {
			return false;
		}
        exclusions.Add (perk1.type);
        perk2 = PerkManager.Instance ().GetRandomDefinition (exclusions.ToArray ());
        if (perk2 == null) {
			return false;
		}
        exclusions.Add (perk2.type);
        finalIcons [0].GetComponent<Image> ().sprite = perk0.icon;
        finalIcons [1].GetComponent<Image> ().sprite = perk1.icon;
        finalIcons [2].GetComponent<Image> ().sprite = perk2.icon;
		//set scrolls
        for(int n = 0; n < scrollRects.Length; ++n){
            // The reels start at 0.7, 0.85 and 1.0, so with the same speed they stop one after
            // another.
            scrollRects[n].verticalNormalizedPosition = 0.7f + 0.15f * n;
            targetScrolls[n] = 0f;
        }
		return true;
    }

    public bool Showing(){
        return showing;
    }

    public void Show(int level){
		if(Shuffle(level)){
			DisableButtons ();
			showing = true;
			scrolling = true;
			animator.SetTrigger ("show");
			SoundManager.PlaySound2D(GameSound.PerkSelect_In, .4f);
		}
    }

    private void Hide(){
        DisableButtons ();
        animator.SetTrigger ("hide");
		SoundManager.PlaySound2D(GameSound.PerkSelect_Out, .4f);
        // Showing stays true for 0.7 seconds while the close animation plays.
        StartCoroutine (WaitThenNotShowing (0.7f));
    }

    private IEnumerator WaitThenNotShowing(float waitTime){
		yield return new WaitForSeconds (waitTime);
        showing = false;
    }

    public void SelectPerk(int index){
        if (showing && index >= 0 && index < 3) {
            int level = 1;
            PerkManager.PerkDefinition def = null;
            switch (index) {
            case 0:
                def = perk0;
                break;
            case 1:
                def = perk1;
                break;
            case 2:
                def = perk2;
                break;
            }
            if (def != null) {
                // TryGetValue overwrites level with the current count. A perk chosen twice before
                // becomes 3.
                if (activePerks.TryGetValue (def.type, out level)) {
                    activePerks [def.type] = level + 1;
                } else {
                    activePerks [def.type] = 1;
                }
                foreach (NetworkedPlayer np in MatchManager.Instance().NetworkedPlayers()) {
                    if (np == null)
                        continue;
                    // Only a player this client owns that has a negative AI view ID receives the
                    // perk, and the loop stops at the first such player.
                    if (np.photonView.isMine && np.AiPhotonViewId() < 0) {
                        perkName.text = def.description;
                        // A stackable perk sends its new count as the level, and a perk that
                        // doesn't stack sends 0.
                        np.photonView.RPC ("ApplyPerk", PhotonTargets.All, (int)def.type, def.stackable ? activePerks[def.type] : 0, true);
                        PerkManager.PlaySelectSound (def.type);
                        TutorialManager tm = TutorialManager.Current ();
                        if (tm != null) {
                            tm.PlayerSelectedPerk ();
                        }
                        break;
                    }
                }
            }
        }
        // Hide runs whatever the index was, even when nothing was applied.
        Hide ();
    }

	private void EnableButtons(){
		for (int n = 0; n < buttons.Length; ++n) {
			buttons[n].enabled = true;
		}
	}

	private void DisableButtons(){
		for (int n = 0; n < buttons.Length; ++n) {
			buttons [n].enabled = false;
		}
	}
}
