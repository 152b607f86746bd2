/*
 * Fills a kill report's serialized text fields with the killer's name and, depending on the kill
 * type, either the passed victim name or a fixed label.
 */
using UnityEngine;
using UnityEngine.UI;

public class KillReport : MonoBehaviour
{
    [SerializeField]
    private Text killerName;
    [SerializeField]
    private Text killeeName;
    [SerializeField]
    private Image killIcon;


    public void SetContents(string killerName, string killeeName, KillType killType)
    {
        this.killerName.text = killerName;
        
        // Bullet, crash and blow-up kills show "AI" as the victim and ignore the passed name.
        if (killType == KillType.BULLET || killType == KillType.CRASH || killType == KillType.BLOWUP)
        {
            this.killeeName.text = "AI";
        }
        else
        {
            this.killeeName.text = killeeName;
        }
    }
}
