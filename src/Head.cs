/*
 * A selectable head part with normal and shooting models, plus static helpers for the player's
 * head choice. The choice and swatch live in PlayerPrefs under "selectedHead" and "headSwatch",
 * with GameController.defaultHeadId and swatch 0 as fallbacks. Create looks an id up in
 * PrefabFactory first and then among the heads under Resources. PopulateScrollView fills a
 * Carousel with clones of every listed head.
 */
using UnityEngine;
using System;

public class Head : BodyPart
{
    [SerializeField]
    public bool isFemale = true;

    [SerializeField]
    private GameObject headModel_normal;

    [SerializeField]
    private GameObject headModel_shooting;

    [SerializeField]
    public Color skinColor;

    [SerializeField]
    private GameObject[] perkParts;

    public static string SelectedHeadId()
    {
        if (PlayerPrefs.HasKey("selectedHead"))
        {
            return PlayerPrefs.GetString("selectedHead");
        }
        return GameController.defaultHeadId;
    }

    public static int SelectedHeadSwatchId()
    {
        if (PlayerPrefs.HasKey("headSwatch"))
        {
            return PlayerPrefs.GetInt("headSwatch");
        }
        return 0;
    }

    /// <summary>
    /// Set before Start runs to keep whichever model a caller has already shown, instead of
    /// resetting to the normal one.
    /// </summary>
    [HideInInspector]
    public bool skipNormalStart;

    protected override void Start ()
    {
        base.Start();

        if (!skipNormalStart)
        {
            ShowNormalHead();
        }

        // Every perk part is switched on when the head starts.
        foreach (GameObject go in perkParts)
        {
            go.SetActive(true);
        }
	}

    public void ShowNormalHead()
    {
        headModel_normal.SetActive(true);
        headModel_shooting.SetActive(false);
    }

    public void ShowShootingHead()
    {
        headModel_normal.SetActive(false);
        headModel_shooting.SetActive(true);
    }

    public override bool Select()
    {
        // A locked head returns false and leaves the saved choice unchanged.
        if (!unlocked)
        {
            return false;
        }
        PlayerPrefs.SetString("selectedHead", id);
        return true;
    }

    public static Head Create(string id)
    {
        Head head = null;
        GameObject prefabObject = PrefabFactory.Instance().CreateHeadPrefab(id);

        if (prefabObject != null)
        {
            head = prefabObject.GetComponent<Head>();
            if (head != null)
            {
                return head;
            }
        }

        // Fallback: loads every Head in the resources folder and searches it by id. A null or
        // empty id picks one at random; an id with no match returns null.
        UnityEngine.Object[] heads = Resources.LoadAll("Prefabs/Soldiers/Heads", typeof(Head));
        if (String.IsNullOrEmpty(id))
        {
            head = Instantiate(heads[UnityEngine.Random.Range(0, heads.Length)]) as Head;
        }
        else
        {
            foreach (Head candidateHead in heads)
            {
                if (candidateHead.id == id)
                {
                    head = Instantiate(candidateHead);
                    break;
                }
            }
        }

        // Releases loaded assets that are no longer referenced once the search is done.
        Resources.UnloadUnusedAssets();
        return head;
    }

    public static void SetSelectedHeadSwatch(int i)
    {
        PlayerPrefs.SetInt("headSwatch", i);
    }

    public static void PopulateScrollView(Carousel c)
    {
        // Loaded prefabs are cloned so the carousel holds scene copies. Heads marked unlisted are
        // skipped.
        UnityEngine.Object[] heads = Resources.LoadAll("Prefabs/BodyParts/Heads", typeof(Head));
        foreach (Head head in heads)
        {
            if (!head.unlisted)
            {
                Head clone = Instantiate(head);
                c.AddEntry(clone);
            }
        }
    }
}
