/*
 * Shows one player's name in the report's serialized text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class LeaveJoinReport : MonoBehaviour
{
    [SerializeField]
    private Text playerName;


    public void SetContents(string name)
    {
        playerName.text = name;
    }
}
