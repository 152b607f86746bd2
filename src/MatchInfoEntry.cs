using UnityEngine;
using UnityEngine.UI;

public class MatchInfoEntry : MonoBehaviour
{
    [SerializeField]
    private Transform visualTransform;
    [SerializeField]
    private Text nameText, killsText, deathsText, aiText, pingText;

    public PhotonPlayer player;
    public int aiPhotonViewId;

    /// <summary>
    /// Make a clone of this entry in the scoreboard and assign it to a user.
    /// </summary>
    /// <param name="se">The scoreboard entry to draw information from</param>
    /// <returns>The new MatchInfoEntry</returns>
    public MatchInfoEntry MakeCopy(ScoreboardEntry se)
    {
        MatchInfoEntry mse = Instantiate(gameObject).GetComponent<MatchInfoEntry>();
        mse.transform.SetParent(transform.parent);
        mse.transform.localPosition = transform.localPosition;
        mse.transform.localScale = transform.localScale;
        mse.gameObject.SetActive(true);

        mse.player = se.player;
        mse.aiPhotonViewId = se.aiPhotonViewId;
        mse.RefreshVisuals();
        mse.SetStats(se.xp, se.kills, se.deaths, se.ping);
      
        return mse;
    }

    /// <summary>
    /// Make certain this entry is displaying the correct name for a user (helpful when a new player joins)
    /// </summary>
    public void RefreshVisuals()
    {
        NetworkedPlayer networkedPlayer;
    }

    /// <summary>
    /// Set the stats that this entry will show
    /// </summary>
    /// <param name="kills">The number of kills to display</param>
    /// <param name="deaths">The number of deaths to display</param>
    /// <param name="ping">The ping to display</param>
    public void SetStats(int xp, int kills, int deaths, int ping)
    {
        string name = string.Empty;

        if (player != null)
        {
            name = player.name;
        }

        if (aiPhotonViewId >= 0)
        {
            PhotonView photonView = PhotonView.Find(aiPhotonViewId);
            if (photonView != null)
            {
                AIPlayer aiPlayer = photonView.GetComponent<AIPlayer>();
                if (aiPlayer != null)
                {
                    name = aiPlayer.fakeName;
                }
            }
        }

        if (NetworkManagerTorrinex.IsInOfflineMode())
        {
            nameText.text = name;
            killsText.text = string.Format("XP: {0}", xp.ToString());
            deathsText.text = string.Format("Kills: {0}", kills.ToString());
            aiText.text = string.Format("Deaths: {0}", deaths.ToString());
            if (pingText != null)
            {
                pingText.text = string.Empty;
            }
        }
        else
        {
            nameText.text = name;
            killsText.text = string.Format("XP: {0}", xp.ToString());
            deathsText.text = string.Format("Kills: {0}", kills.ToString());
            aiText.text = string.Format("Deaths: {0}", deaths.ToString());
            if (pingText != null)
            {
                string color = "red";

                if (ping <= 150) color = "green";
                else if (ping <= 250) color = "orange";

                pingText.text = "<color=" + color + ">" + ping.ToString() + "ms</color>";
            }
        }
    }
    
    private void SetLayerRecursively(GameObject obj, int newLayer)
    {
        if (null == obj)
        {
            return;
        }

        obj.layer = newLayer;

        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }

            SetLayerRecursively(child.gameObject, newLayer);
        }
    }

}
