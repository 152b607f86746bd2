/*
 * A body or head that the player can own. It is owned when PlayerPrefs holds 1 under its id
 * (GameController sets the starter parts, PrefabFactory the trophy parts); Start notes that in
 * unlocked, which Select checks.
 */
using UnityEngine;

public abstract class BodyPart : MonoBehaviour
{
    public string id;
    public bool unlisted;
    public bool trophyUnlock;
    public int trophyLevel;

    [HideInInspector]
    public bool unlocked;

    protected virtual void Start()
    {
        unlocked = IsUnlocked();
    }

    public string Id()
    {
        return id;
    }

    public bool IsUnlocked()
    {
        return !string.IsNullOrEmpty(id) && PlayerPrefs.GetInt(id, 0) == 1;
    }

    public abstract bool Select();
}
