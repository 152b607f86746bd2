/*
 * Toggles the scores list, disables the input manager while the list is open and re-enables it on
 * close, playing a forward or back sound to match.
 */
using UnityEngine;

public class ScoresButton : MonoBehaviour
{
    [SerializeField] private GameObject scoresList;
    [SerializeField] private GameObject inputManager;

    public void OnPressed()
    {
        scoresList.SetActive(!scoresList.activeSelf);
        inputManager.SetActive(!scoresList.activeSelf);

        if (scoresList.activeSelf)
        {
            SoundManager.PlaySound2D(GameSound.Menu_Forward, 1.0f);
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_Back, 1.0f);
        }
    }
}
