/*
 * Opens the settings panel with its sign-out button hidden, and backs out one level per Dismiss.
 */
using UnityEngine;

public class SettingsMenu : MonoBehaviour
{
    [SerializeField] private GameObject settingsBG;
    [SerializeField] private GameObject signOutButton;
    [SerializeField] private GameObject info;

	void Start ()
    {
	    
	}
	
    public void Toggle()
    {
        settingsBG.SetActive(true);
        SoundManager.PlaySound2D(GameSound.Menu_Forward, 1.0f);
        signOutButton.SetActive(false);
    }

    public void Dismiss()
    {
        // The info panel closes first if it is showing; the settings panel closes only on a later
        // press.
        if (info.activeSelf)
        {
            info.SetActive(false);
            SoundManager.PlaySound2D(GameSound.Menu_Back, 1.0f);
        }
        else
        {
            settingsBG.SetActive(false);
            SoundManager.PlaySound2D(GameSound.Menu_Back, 1.0f);
        }
    }
}
