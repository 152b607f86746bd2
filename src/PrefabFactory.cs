/*
 * Persistent singleton that maps string ids to head and body prefabs and instantiates copies. It
 * also picks random ids, either from gendered id lists with trophy ids redrawn away or by weight
 * across every non-trophy part. Trophy unlocks are written as PlayerPrefs flags keyed by id.
 * Instance() reads a static that Awake sets, so it is null until a factory has woken, and the last
 * factory to wake wins.
 */
using System.Collections.Generic;
using UnityEngine;

public class PrefabFactory : MonoBehaviour
{
	[SerializeField] public PrefabEntry[] bodyEntries;
	[SerializeField] public PrefabEntry[] headEntries;
	[SerializeField] private GameObject ragdollPrefab;
    [SerializeField] private string[] femaleHeadIds;
    [SerializeField] private string[] maleHeadIds;
    [SerializeField] private string[] femaleBodyIds;
    [SerializeField] private string[] maleBodyIds;
    [SerializeField] private string[] trophyHeadIds;
    [SerializeField] private string[] trophyBodyIds;

    private static PrefabFactory _instance;

	private void Awake()
	{
		DontDestroyOnLoad(this.gameObject);
		_instance = this;
	}

	public static PrefabFactory Instance()
	{
		return _instance;
	}

	// Must be kept valid to function
	private void SanityCheck()
	{
		// Logs an error for each entry whose id differs from the Id() of the Body or Head
		// component on its prefab; nothing is removed or corrected.
		foreach(PrefabEntry bodyEntry in bodyEntries)
		{
			if(!string.Equals(bodyEntry.id, bodyEntry.gameObject.GetComponent<Body>().Id()))
			{
				Debug.LogErrorFormat("PrefabFactory body entry for {0} is incorrect!", bodyEntry.id);
			}
		}

		foreach(PrefabEntry headEntry in headEntries)
		{
			if(!string.Equals(headEntry.id, headEntry.gameObject.GetComponent<Head>().Id()))
			{
				Debug.LogErrorFormat("PrefabFactory head entry for {0} is incorrect!", headEntry.id);
			}
		}
	}

	/// <summary>
	/// Returns a new copy of the first entry whose id matches, or null when no entry has that id.
	/// </summary>
	public GameObject CreateBodyPrefab(string id)
	{
		for (int i = 0; i < bodyEntries.Length; i++)
		{
			if(string.Equals(bodyEntries[i].id, id))
			{
				return Instantiate(bodyEntries[i].gameObject);
			}
		}
		return null;
	}

	public string RandomBodyPrefabId()
	{
		// Integer Random.Range excludes its upper bound, so every index from 0 to Length-1 can be
		// picked.
		return bodyEntries[UnityEngine.Random.Range(0, bodyEntries.Length)].id;
	}

    /// <summary>
    /// Draws again whenever the pick is a trophy body id, so a returned id is never a trophy body.
    /// </summary>
    public string RandomFemaleBodyPrefabId()
    {
        string id = femaleBodyIds[UnityEngine.Random.Range(0, femaleBodyIds.Length)];
        for (int i = 0; i < trophyBodyIds.Length; i++)
        {
            if (string.Equals(id, trophyBodyIds[i]))
            {
                return RandomFemaleBodyPrefabId();
            }
        }
        return id;
    }
    /// <summary>
    /// Same redraw rule, over the male body ids.
    /// </summary>
    public string RandomMaleBodyPrefabId()
    {
        string id = maleBodyIds[UnityEngine.Random.Range(0, maleBodyIds.Length)];
        for (int i = 0; i < trophyBodyIds.Length; i++)
        {
            if (string.Equals(id, trophyBodyIds[i]))
            {
                return RandomMaleBodyPrefabId();
            }
        }
        return id;
    }

    public GameObject CreateHeadPrefab(string id)
	{
		for (int i = 0; i < headEntries.Length; i++)
		{
			if(string.Equals(headEntries[i].id, id))
			{
				return Instantiate(headEntries[i].gameObject);
			}
		}
		return null;
	}

	public string RandomHeadPrefabId()
	{
		return headEntries[UnityEngine.Random.Range(0, headEntries.Length)].id;
	}

    /// <summary>
    /// Heads use the same redraw rule, checked against the trophy head ids.
    /// </summary>
    public string RandomFemaleHeadPrefabId()
    {
        string id = femaleHeadIds[UnityEngine.Random.Range(0, femaleHeadIds.Length)];
        for (int i = 0; i < trophyHeadIds.Length; i++)
        {
            if (string.Equals(id, trophyHeadIds[i]))
            {
                return RandomFemaleHeadPrefabId();
            }
        }
        return id;
    }

    public string RandomMaleHeadPrefabId()
    {
        string id = maleHeadIds[UnityEngine.Random.Range(0, maleHeadIds.Length)];
        for (int i = 0; i < trophyHeadIds.Length; i++)
        {
            if (string.Equals(id, trophyHeadIds[i]))
            {
                return RandomMaleHeadPrefabId();
            }
        }
        return id;
    }

    public GameObject CreateRagdoll()
	{
		return Instantiate(ragdollPrefab);
	}

    /// <summary>
    /// Only prefabs with a BodyPart that is not a trophy unlock become candidates; ids already set
    /// to 1 in PlayerPrefs get weight 1 and all others 100. The id comes out through the parameter,
    /// and the return value says whether it is a head.
    /// </summary>
    public bool RandomHeadOrBodyId(out string id)
    {
        System.Collections.Generic.List<HeadOrBodyChoice> choices = new System.Collections.Generic.List<HeadOrBodyChoice>();
        foreach (PrefabEntry entry in headEntries)
        {
            BodyPart part = entry.gameObject.GetComponent<BodyPart>();
            if(part != null && !part.trophyUnlock)
            {
                HeadOrBodyChoice choice = new HeadOrBodyChoice();
                choice.isHead = true;
                choice.id = entry.id;
                if (PlayerPrefs.HasKey(choice.id) && PlayerPrefs.GetInt(choice.id) == 1)
                {
                    choice.weight = 1;
                }
                else
                {
                    choice.weight = 100;
                }
                choices.Add(choice);
            }                       
        }

        foreach (PrefabEntry entry in bodyEntries)
        {
            BodyPart part = entry.gameObject.GetComponent<BodyPart>();
            if (part != null && !part.trophyUnlock)
            {               
                HeadOrBodyChoice choice = new HeadOrBodyChoice();
                choice.isHead = false;
                choice.id = entry.id;
                if (PlayerPrefs.HasKey(choice.id) && PlayerPrefs.GetInt(choice.id) == 1)
                {
                    choice.weight = 1;
                }
                else
                {
                    choice.weight = 100;
                }
                choices.Add(choice);
            }            
        }

        float totalWeight = 0;
        foreach(HeadOrBodyChoice choice in choices)
        {
            totalWeight += choice.weight;
        }

        // Float Random.Range includes both ends. Example: weights 100, 1, 100 give a total of 201
        // and running totals 100, 101, 201, so a value of 100.5 picks the second candidate and 150
        // the third.
        float val = UnityEngine.Random.Range(0, totalWeight);
        totalWeight = 0;

        foreach (HeadOrBodyChoice choice in choices)
        {
            totalWeight += choice.weight;
            if(val <= totalWeight)
            {
                id = choice.id;
                return choice.isHead;
            }
        }

        // Reached only when there are no candidates: the total is 0, no candidate is visited, and
        // the caller gets an empty id and false.
        id = string.Empty;
        return false;
    }

    public Body CreateTrophyBody(int trophyLevel)
    {
        // Levels outside the trophy body list return null; a valid level passes that index's id to
        // Body.Create.
        if(trophyLevel < 0 || trophyLevel >= trophyBodyIds.Length)
        {
            return null;
        }
        return Body.Create(trophyBodyIds[trophyLevel]);
    }

    public Head CreateTrophyHead(int trophyLevel)
    {
        if (trophyLevel < 0 || trophyLevel >= trophyHeadIds.Length)
        {
            return null;
        }
        return Head.Create(trophyHeadIds[trophyLevel]);
    }

    /// <summary>
    /// Sets the flag to 1 for trophy body and head ids at indexes 0 through trophyLevel; level 1
    /// unlocks indexes 0 and 1 of each list, and a level past the end unlocks all of them.
    /// </summary>
    public void UnlockTrophyCharacters(int trophyLevel)
    {
        if (trophyLevel < 0)
        {
            return;
        }

        for (int i = 0; i < trophyBodyIds.Length; i++)
        {
            if (i <= trophyLevel)
            {
                PlayerPrefs.SetInt(trophyBodyIds[i], 1);
            }
        }

        for (int i = 0; i < trophyHeadIds.Length; i++)
        {
            if (i <= trophyLevel)
            {
                PlayerPrefs.SetInt(trophyHeadIds[i], 1);
            }
        }

        // Writes the flags to disk now instead of at application quit.
        PlayerPrefs.Save();
    }

    /// <summary>
    /// The id is the lookup key used by the Create and Random methods.
    /// </summary>
    [System.Serializable]
	public class PrefabEntry
	{
		public string id;
		public GameObject gameObject;
	}

    /// <summary>
    /// One weighted candidate, built and consumed inside RandomHeadOrBodyId.
    /// </summary>
    public class HeadOrBodyChoice
    {
        public bool isHead;
        public string id;
        public float weight;
    }
}
