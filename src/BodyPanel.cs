/*
 * Lists the bodies in its carousel when shown, as HeadPanel does with heads, dressed for the
 * selected head: SoldierStand sets its skin colour and whether the bra tech shows.
 */
using UnityEngine;

public class BodyPanel : MonoBehaviour
{
    public static Color currentSkinTechColor = Color.white;
    public static bool currentBraTech;

    [SerializeField]
    private Carousel carousel;

    bool populated;

    void OnEnable()
    {
        if (populated)
        {
            return;
        }
        Body.PopulateScrollView(carousel);
        foreach (Body body in carousel.GetComponentsInChildren<Body>(true))
        {
            foreach (SkinPart skinPart in body.GetComponentsInChildren<SkinPart>(true))
            {
                skinPart.Colorize(currentSkinTechColor);
            }
            foreach (BraTech braTech in body.GetComponentsInChildren<BraTech>(true))
            {
                braTech.gameObject.SetActive(currentBraTech);
                braTech.Colorize(body.braTechColor);
            }
        }
        populated = true;
    }

    public void Depopulate()
    {
        foreach (Transform child in carousel.transform)
        {
            if (child != carousel.transform)
            {
                Destroy(child.gameObject);
            }
        }
        populated = false;
    }
}
