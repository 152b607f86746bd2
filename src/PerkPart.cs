/*
 * Shows or hides a piece of a player model depending on perks. ShowHide checks the show rules
 * first and then the hide rules, and the first match decides. If no rule matches, the active state
 * stays as it is.
 */
using UnityEngine;

public class PerkPart : MonoBehaviour {

    [SerializeField]
    private PerkShowHideRule[] showList;
    [SerializeField]
    private PerkShowHideRule[] hideList;
	[SerializeField]
	public bool doNotDrop = false;

    [System.Serializable]
    public class PerkShowHideRule{
        public PerkType type;
        /// <summary>
        /// Level 0 in a rule, or an incoming level of 0, matches any level.
        /// </summary>
        public int level;//0 = any level
    }

    public void ShowHide(PerkType forPerk, int ofLevel){
        for (int n = 0; n < showList.Length; ++n) {
            if (forPerk == showList [n].type && (ofLevel == 0 || showList [n].level == 0 || ofLevel == showList [n].level)) {
                gameObject.SetActive (true);
                return;
            }
        }
        for (int n = 0; n < hideList.Length; ++n) {
            if (forPerk == hideList [n].type && (ofLevel == 0 || hideList [n].level == 0 || ofLevel == hideList [n].level)) {
                gameObject.SetActive (false);
                return;
            }
        }
    }

    public void Hide(){
		gameObject.SetActive (false);
    }

    //if any level of Wide View have been found, this is a goggle holder
    public void HideGoggles()
    {
		// This hides the part when any of its show rules is for Wide View, at any level.
		for (int n = 0; n < showList.Length; ++n) {
			if (showList[n].type == PerkType.PLAYER_WIDE_VIEW) {
				gameObject.SetActive (false);
				break;
			}
		}
    }
}
