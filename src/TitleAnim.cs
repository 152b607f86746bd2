/*
 * Forwards calls to the assigned start menu and to SoundManager for the title shotgun sounds and
 * menu music; startMenu must be set in the Inspector.
 */
using UnityEngine;

public class TitleAnim : MonoBehaviour {
    [SerializeField]
    MenuStart startMenu;
    public void DoStartStuff()
    {
        startMenu.DoStartStuff();
    }
    public void ShotgunLoad()
    {
        SoundManager.PlaySound2D(GameSound.Menu_TitleShotgun, 1f);
    }
    public void ShotgunBang()
    {
        SoundManager.PlaySound2D(GameSound.Menu_TitleShotgunBang, 1f);
    }
    public void PlayMusic()
    {
        SoundManager.PlayMenuMusic();
    }
}
