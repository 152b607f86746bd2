/*
 * Loads, filters and stores the player's display name: OnEnable passes the saved name through
 * OnValueEntered, which strips bad words and rich-text tags, falls back to a random name when the
 * result is blank, then writes it to PlayerPrefs and to the input field.
 */
using UnityEngine;
using UnityEngine.UI;
using Crosstales.BadWord;

public class PlayerNameSetter : MonoBehaviour
{
    [SerializeField] private InputField inputField;

    private void OnEnable()
    {

        string playerName = PlayerPrefs.GetString("playerName");
        // An overlong saved name is swapped for random names until one fits the field's limit; a
        // missing key gives an empty string, which OnValueEntered then replaces.
        while (playerName.Length > inputField.characterLimit)
        {
            playerName = GameController.RandomName();
        }
        OnValueEntered(playerName);
    }

    public void OnValueEntered(string name)
    {
        // Bad words
        name = MultiManager.ReplaceAll(name, ManagerMask.BadWord, new string[] { "english", "_global", "iana" });
        name = MultiManager.ReplaceAll(name, ManagerMask.BadWord, new string[] { "english", "_global", "iana" });
        name = MultiManager.ReplaceAll(name, ManagerMask.BadWord, new string[] { "english", "_global", "iana" });

        // Color abusers
        for (int i = 0; i < 3; i++)
        {
            // Repeating catches tags that a removal rebuilds, e.g. "<<colorcolor" becomes
            // "<<color" on the first pass and "<<" on the second.
            name = name.Replace("<color", "<");
            name = name.Replace("</color>", "<>");
            name = name.Replace("<size", "<");
            name = name.Replace("</size>", "<>");
            name = name.Replace("<b>", "<>");
            name = name.Replace("</b>", "<>");
            name = name.Replace("<i>", "<>");
            name = name.Replace("</i>", "<>");
        }


        // If empty, generate a random name
        if (name.Replace(" ", string.Empty) == string.Empty)
        {
            name = GameController.RandomName();
            while (name.Length > inputField.characterLimit)
            {
                name = GameController.RandomName();
            }
        }

        PlayerPrefs.SetString("playerName", name);
        inputField.text = name;
    }
}
