/*
 * Scrolling head picker that builds its entries only when it is first shown. OnEnable runs the
 * Populate coroutine through a Job and discards any partial build left by an earlier enable.
 * Populate makes one HeadPanelEntry per PrefabFactory head entry, fills a loading bar, and blocks
 * the dismiss button until it finishes. It then scrolls to the selected head. Depopulate tears the
 * entries down so the next enable rebuilds them.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeadPanel : MonoBehaviour
{
    [SerializeField]
    private Transform entryParent;
    [SerializeField]
    private HeadPanelEntry entryProto;
    [SerializeField]
    private Button dismissButton;
    [SerializeField]
    private ScrollRect scrollRect;
    [SerializeField]
    private Image loadingBar;
    [SerializeField]
    private GameObject loadingCover;

    /// <summary>
    /// populated becomes true only when Populate finishes. totalIndices is the entry count that
    /// ScrollToIndex maps against.
    /// </summary>
    bool populated = false;
    int totalIndices = 0;

    Job populateJob;

    void Awake()
    {
        // The prototype stays inactive; only its clones are shown.
        entryProto.gameObject.SetActive(false);
    }

    void OnEnable()
    {
        if (!populated)
        {
            if (populateJob != null) // in the case that we are partially populated and switch enabled
            {
                populateJob.Kill();
                // Destroy takes effect at the end of the frame, so destroying children does not
                // disturb this loop.
                foreach (Transform child in entryParent)
                {
                    if (child != entryProto.transform)
                    {
                        Destroy(child.gameObject);
                    }
                }
            }
            populateJob = new Job(Populate(), true);
        }
    }

    IEnumerator Populate()
    {
        loadingCover.SetActive(true);
        loadingBar.fillAmount = 0f;

        dismissButton.enabled = false;
        PrefabFactory.PrefabEntry[] headEntries = PrefabFactory.Instance().headEntries;
        int selectedIndex = 0;
        totalIndices = headEntries.Length;
        for (int i = 0; i < headEntries.Length; i++)
        {
            HeadPanelEntry entry = Instantiate<HeadPanelEntry>(entryProto, entryParent);
            entry.gameObject.SetActive(true);
            entry.Populate(headEntries[i].id, i);

            // Remembers the entry that matches the saved head. When none matches, the first entry
            // is used.
            if (string.Equals(Head.SelectedHeadId(), headEntries[i].id))
            {
                selectedIndex = i;
            }

            // The fill runs from 0 to 1 across the entries; entry 5 of 11 gives 5/10 = 0.5.
            loadingBar.fillAmount = (float)i / (float)(headEntries.Length - 1);

            // Yields after every even index, so about two entries are created per frame.
            if (i % 2 == 0)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        // Scroll to selected body after all elements are built and positioned
        yield return new WaitForEndOfFrame();
        ScrollToIndex(selectedIndex);

        yield return new WaitForEndOfFrame();
        loadingCover.SetActive(false);

        dismissButton.enabled = true;
        populated = true;
    }

    /// <summary>
    /// The first two indices pin to the left edge and the last two to the right. Between them,
    /// indices 2 to totalIndices − 3 map linearly onto 0 to 1. With 12 entries, index 5 gives (5 −
    /// 2)/(9 − 2) ≈ 0.43.
    /// </summary>
    public void ScrollToIndex(int index)
    {
        if (index <= 1)
        {
            scrollRect.horizontalNormalizedPosition = 0f;
        }
        else if (index >= (totalIndices - 2))
        {
            scrollRect.horizontalNormalizedPosition = 1f;
        }
        else
        {
            scrollRect.horizontalNormalizedPosition = Mathf.Lerp(0f, 1f, Mathf.InverseLerp(2, totalIndices - 3, index));
        }
        // Zeroing the velocity keeps leftover scroll inertia from moving the view off the chosen
        // spot.
        scrollRect.velocity = Vector2.zero;
    }

    public void Depopulate()
    {
        // Does nothing until a build has finished. A partial build is discarded by the next
        // OnEnable instead.
        if (populated)
        {
            if (populateJob != null)
                populateJob.Kill();
            populateJob = null;

            foreach (Transform child in entryParent)
            {
                if (child != entryProto.transform && child != entryParent)
                {
                    Destroy(child.gameObject);
                }
            }
            populated = false;
        }
    }

    public float HorizontalNormalizedPosition()
    {
        return scrollRect.horizontalNormalizedPosition;
    }
}
