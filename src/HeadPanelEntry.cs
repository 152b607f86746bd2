/*
 * One cell of the head picker, showing a head model, its lock state and whether it is the current
 * choice. HeadPanel calls Populate, which builds the model through Head.Create, hides crowns,
 * goggles and shadows, moves it to the UI layer and fills the lock label. Pressing the cell saves
 * the head, refreshes the soldier stand and makes this entry the only selected one. Update hides
 * cells that have scrolled far from the view.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class HeadPanelEntry : MonoBehaviour
{
    [SerializeField]
    private Transform headModelParent;

    [SerializeField]
    private GameObject lockObject;
    [SerializeField]
    private Text lockText;

    [SerializeField]
    private HeadPanel headPanel;

    [SerializeField]
    private GameObject selectedImage;
    
    [SerializeField]
    private RectTransform scrollRect;

    [SerializeField]
    private GameObject contents;

    [SerializeField]
    private Image mainImage;

    /// <summary>
    /// id stays empty until Populate succeeds, which OnButtonPressed checks. lastX lets Update skip
    /// work while the cell has not moved.
    /// </summary>
    string id = string.Empty;
    bool locked;
    int index;
    float lastX;
    bool shouldShow;

    void Update()
    {
        
        if (lastX != transform.position.x)
        {
            // The cell is visible when its x, in the scroll rect's local space, is within 60% of
            // the rect's width from the pivot; a 1000-wide rect shows cells from −600 to 600.
            shouldShow = Mathf.Abs(scrollRect.InverseTransformPoint(transform.position).x) <= (scrollRect.rect.width * 0.6f);
            // Toggles only on a change, so SetActive is not called on every move.
            if (shouldShow != contents.activeSelf)
            {
                contents.SetActive(shouldShow);
                mainImage.enabled = shouldShow;
            }
            lastX = transform.position.x;
        }
    }

    public void Populate(string headId, int index)
    {
        this.index = index;

        Head prefab = Head.Create(headId);
        // With no head for this id, the entry removes itself.
        if (prefab == null)
        {
            Destroy(gameObject);
            return;
        }
        prefab.transform.SetParent(headModelParent);
        prefab.transform.localPosition = Vector3.zero;
        // Turned 15 degrees about the vertical axis.
        prefab.transform.localRotation = Quaternion.Euler(0.0f, 15.0f, 0.0f);
        prefab.transform.localScale = Vector3.one;

        foreach (Crown crown in prefab.GetComponentsInChildren<Crown>())
        {
            crown.Hide();
        }

        foreach (PerkPart part in prefab.GetComponentsInChildren<PerkPart>())
        {
            part.HideGoggles();
        }

        // Covers every renderer under the entry, the new head included.
        foreach (MeshRenderer mr in GetComponentsInChildren<MeshRenderer>())
        {
            mr.receiveShadows = false;
            mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        }
        Util.SetLayerRecursively(prefab.gameObject, LayerMask.NameToLayer("UI"));

        // Populate lock state
        if (prefab.IsUnlocked())
        {
            lockObject.SetActive(false);
            locked = false;
        }
        else
        {
            lockObject.SetActive(true);
            locked = true;
            // Trophy heads name their tier for levels 0 to 5. Other locked heads, and tiers
            // outside that range, leave lockText as it was.
            if (prefab.trophyUnlock)
            {
                switch (prefab.trophyLevel)
                {
                    case 0:
                        lockText.text = "Participation Trophy\nUnlock";
                        break;
                    case 1:
                        lockText.text = "Bronze Trophy\nUnlock";
                        break;
                    case 2:
                        lockText.text = "Silver Trophy\nUnlock";
                        break;
                    case 3:
                        lockText.text = "Gold Trophy\nUnlock";
                        break;
                    case 4:
                        lockText.text = "Platinum Trophy\nUnlock";
                        break;
                    case 5:
                        lockText.text = "Diamond Trophy\nUnlock";
                        break;
                }
            }
        }

        this.id = headId;
        // The saved head is selected, and its shooting model is applied again after the frame
        // ends, because Head.Start shows the normal model when skipNormalStart is false.
        if (string.Equals(Head.SelectedHeadId(), headId))
        {
            Select();
            StartCoroutine(switchHead(true));
        }
        else
        {
            Deselect();
        }
    }

    public void OnButtonPressed()
    {
        // Locked entries, and entries whose Populate never completed, only play the error sound.
        if (!locked && !string.IsNullOrEmpty(id))
        {
            // Writes the choice directly rather than through Head.Select; the locked flag set in
            // Populate is the only unlock check.
            PlayerPrefs.SetString("selectedHead", id);
            SoldierStand.Instance().Repopulate();
            SoundManager.PlaySound2D(GameSound.PerkSelect_Other, 1.0f);
            headPanel.gameObject.SetActive(false);
            // Includes inactive entries so no other entry keeps its selected mark. This entry is
            // then selected.
            foreach (HeadPanelEntry entry in headPanel.GetComponentsInChildren<HeadPanelEntry>(true))
            {
                entry.Deselect();
            }
            Select();
        }
        else
        {
            SoundManager.PlaySound2D(GameSound.Menu_Error, 1.0f);
        }
    }

    public void Select()
    {
        selectedImage.SetActive(true);
        SwitchHead(true);
        // Also scrolls the panel to this entry's index.
        headPanel.ScrollToIndex(index);
    }

    public void Deselect()
    {
        selectedImage.SetActive(false);
        SwitchHead(false);
    }

    void SwitchHead(bool shooting)
    {
        Head head = GetComponentInChildren<Head>();
        if (head != null)
        {
            if (shooting)
            {
                head.ShowShootingHead();
            }
            else
            {
                head.ShowNormalHead();
            }
        }
    }

    /// <summary>
    /// Same as SwitchHead but runs after the end of the frame; only Populate uses it.
    /// </summary>
    IEnumerator switchHead(bool shooting)
    {
        yield return new WaitForEndOfFrame();
        Head head = GetComponentInChildren<Head>();
        if (head != null)
        {
            if (shooting)
            {
                head.ShowShootingHead();
            }
            else
            {
                head.ShowNormalHead();
            }
        }
    }
}
