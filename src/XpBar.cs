/*
 * Updates UIManager's level text, then plays the level-up sound at full volume.
 */
using UnityEngine;

public class XpBar : MonoBehaviour
{
    public void ChangeLevelText()
    {
        UIManager.Instance().ChangeLevelText();

        SoundManager.PlaySound2D(GameSound.Gameplay_LevelUp, 1f);
    }
}
