/*
 * Lays out body parts in a row under itself, spacing units apart, in the order they are added.
 * A tap on an entry chooses its part, as HeadPanelEntry does for a head.
 */
using UnityEngine;

public class Carousel : MonoBehaviour
{
    [SerializeField]
    private float spacing = 2f;

    public void AddEntry(BodyPart part)
    {
        part.transform.SetParent(transform);
        part.transform.localPosition = Vector3.right * spacing * (transform.childCount - 1);
        part.transform.localRotation = Quaternion.identity;
        part.transform.localScale = Vector3.one;
    }

    public void OnEntryPressed(int index)
    {
        if (transform.GetChild(index).GetComponent<BodyPart>().Select())
        {
            SoldierStand.Instance().Repopulate();
            SoundManager.PlaySound2D(GameSound.PerkSelect_Other, 1.0f);
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1.0f);
        }
    }
}
