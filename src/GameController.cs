/*
 * Holds game-wide static state for the session: the level curve, the coin balance, the default
 * soldier parts and a rough device performance figure. Awake must run before XpToLevel, LevelToXp
 * or ProgressToNextLevelNormalized, because it builds levelXpTotals from levelXpSteps. Awake also
 * marks the starter parts in PlayerPrefs, picks or restores the default body and head, and makes a
 * random player name on first launch. The object survives scene loads. Start flushes PlayerPrefs
 * to disk and starts the leaderboard only once. Coin changes go into PlayerPrefs at once, and Save
 * writes them to disk.
 */
using UnityEngine;
using TalroDor.social;

public class GameController : MonoBehaviour
{
    /// <summary>
    /// XP needed to go from each level to the next, indexed by level. Entry 0 is 0, so level 0
    /// starts at 0 XP. The last entry, 2000, is also the cost of every level past the table.
    /// </summary>
    public static int[] levelXpSteps = new int[] { 0, 100, 105, 115, 125, 140, 165, 200, 250, 325, 400, 500, 650, 775, 900, 1200, 1500, 2000 };
    /// <summary>
    /// Running sums of levelXpSteps, built in Awake: 0, 100, 205, 320, ... up to 9450 for level 17.
    /// Null until Awake has run.
    /// </summary>
    public static int[] levelXpTotals;

    /// <summary>
    /// A blend of memory and CPU figures computed in Awake, stored as a whole number in a float.
    /// </summary>
    public static float performanceRating;

    /// <summary>
    /// Parts used when the player has chosen none; Head.SelectedHeadId falls back to defaultHeadId.
    /// </summary>
    public static string defaultBodyId;
    public static string defaultHeadId;

    /// <summary>
    /// Awake writes each of these ids as a PlayerPrefs key set to 1 on every launch, and the
    /// default body is drawn from this list.
    /// </summary>
    private string[] starterBodies = new string[]
    {
        "mrBluntForce_body",
        "mrStrike_body"
    };

    private string[] starterHeads = new string[]
    {
        "mrBluntForce_head",
        "mrStrike_head"
    };

    /// <summary>
    /// Word lists for RandomName, which takes one entry from each.
    /// </summary>
    private static string[] firstNames = new string[]
    {
        "Aggressive",
        "Airborne",
        "Assault",
        "Apocalyptic",
        "Armored",
        "Patriot",
        "Captain",
        "Cobra",
        "Cruel",
        "Unbreakable",
        "Courageous",
        "Indestructible",
        "Savage",
        "Iron",
        "G.I.",
        "Armed",
        "Armed",
        "Battle",
        "Battered",
        "Belligerent",
        "Berzerker",
        "Bloody",
        "Brutal",
        "Bulletproof",
        "Bushido",
        "Chief",
        "Civilian",
        "Combat",
        "Commander",
        "Confrontational",
        "Critical",
        "Crusading",
        "Dangerous",
        "Deadly",
        "Destructive",
        "Devastating",
        "Dread",
        "Elite",
        "Emperor",
        "Explosive",
        "Fatal",
        "Fearless",
        "Fierce",
        "Fractured",
        "Furious",
        "Grizzly",
        "General",
        "Grim",
        "Hardened",
        "Hateful",
        "Hazardous",
        "Heatseeking",
        "Heavy",
        "Illegal",
        "Imperial",
        "Inhuman",
        "Intense",
        "King",
        "Legendary",
        "Lieutenant",
        "Loathsome",
        "Loyal",
        "Major",
        "Malicious",
        "Metal",
        "Mean",
        "Militant",
        "Military",
        "Murderous",
        "Mobile",
        "Musclebound",
        "Ninja",
        "Officer",
        "President",
        "Private",
        "Psychopathic",
        "Radical",
        "Relentless",
        "Ruthless",
        "Rival",
        "Sergeant",
        "Savage",
        "Sharpened",
        "Serrated",
        "Special",
        "Stealthy",
        "Strategic",
        "Tactical",
        "Technical",
        "Torturous",
        "Trained",
        "Undercover",
        "Valiant",
        "Vengeful",
        "Vicious",
        "Violent",
        "Veteran",
        "Rogue",
        "Yelling",
        "Warmongering"
    };

    private static string[] lastNames = new string[]
    {
        "Crusader",
        "Hero",
        "Protector",
        "Rocket",
        "Agent",
        "Hammer",
        "Titan",
        "Knight",
        "Warrior",
        "Puncher",
        "Smasher",
        "Ambush",
        "Aggressor",
        "Agitator",
        "Assassin",
        "Attacker",
        "Assaulter",
        "Arms",
        "Barbarian",
        "Barrage",
        "Battalion",
        "Bayonet",
        "Bazooka",
        "Berzerker",
        "Blaster",
        "Blood",
        "Brigade",
        "Bomb",
        "Bullet",
        "Cannon",
        "Carnage",
        "Chopper",
        "Commando",
        "Commander",
        "Conqueror",
        "Conspirator",
        "Cutter",
        "Danger",
        "Death",
        "Defender",
        "Destroyer",
        "Devastator",
        "Dictator",
        "Drone",
        "Enemy",
        "Executioner",
        "Fallout",
        "Fanatic",
        "Fighter",
        "Force",
        "Fury",
        "General",
        "Guard",
        "Guerrilla",
        "Gun",
        "Grunt",
        "Hazard",
        "Hacker",
        "Hogan",
        "Impact",
        "Infantry",
        "Jarhead",
        "Khan",
        "Lieutenant",
        "Liberator",
        "Leatherneck",
        "Maverick",
        "Marine",
        "Marauder",
        "Meathead",
        "Militia",
        "Missile",
        "Muscle",
        "Ninja",
        "Offender",
        "Operator",
        "Operative",
        "Outlaw",
        "Pain",
        "Patriot",
        "Payload",
        "Pistol",
        "Predator",
        "Psychopath",
        "Ranger",
        "Razor",
        "Reaper",
        "Rebel",
        "Recruit",
        "Recoil",
        "Rocket",
        "Samurai",
        "Sergeant",
        "Shogun",
        "Shock",
        "Soldier",
        "Slaughter",
        "Slayer",
        "Sniper",
        "Specialist",
        "Spy",
        "Stalker",
        "Strategist",
        "Striker",
        "Storm",
        "Tactician",
        "Technician",
        "Tank",
        "Terror",
        "Thunder",
        "Torpedo",
        "Trooper",
        "Unit",
        "Veteran",
        "Viking",
        "Warhead",
        "Warplane",
        "Warlord",
        "Warmonger"
    };

    /// <summary>
    /// Coin balance, loaded in Awake. It starts at 40 when nothing is saved.
    /// </summary>
    public static int numCoins;

    /// <summary>
    /// Maps total XP to a level. Past the last total, each further 2000 XP (the last step) adds one
    /// level, so 11450 gives 17 + 2000/2000 = 18. Below that, the scan stops at the first total
    /// larger than xp: 150 is below 205, so the level is 1. Negative XP gives level 0.
    /// </summary>
    public static int XpToLevel(int xp)
    {
        if (xp >= levelXpTotals[levelXpTotals.Length - 1])
        {
            return (levelXpTotals.Length - 1) + (xp - levelXpTotals[levelXpTotals.Length - 1]) / levelXpSteps[levelXpSteps.Length - 1]; 
        }

        for (int i = 0; i < levelXpTotals.Length - 1; i++)
        {
            if (xp < levelXpTotals[i + 1])
            {
                return i;
            }
        }

        return 0;
    }

    /// <summary>
    /// Inverse of XpToLevel: the total XP at which a level starts. Levels past 17 add 2000 each, so
    /// level 18 needs 11450. A negative level indexes outside the array.
    /// </summary>
    public static int LevelToXp(int level)
    {
        if (level > levelXpTotals.Length - 1)
        {
            return levelXpTotals[levelXpTotals.Length - 1] + (level - (levelXpTotals.Length - 1)) * levelXpSteps[levelXpSteps.Length - 1];
        }

        return levelXpTotals[level];
    }

    /// <summary>
    /// How far xp has gone from the current level's start to the next level's start, as 0 to 1. For
    /// 150 XP, level 1 starts at 100 and level 2 at 205, so the result is 50/105 ≈ 0.48.
    /// </summary>
    public static float ProgressToNextLevelNormalized(int xp)
    {
        int currentLevel = XpToLevel(xp);
        int currentLevelXp = LevelToXp(currentLevel);
        int nextLevelXp = LevelToXp(currentLevel + 1);

        return Mathf.InverseLerp(currentLevelXp, nextLevelXp, xp);
    }

	// Use this for initialization
	void Awake ()
	{
        // Compute level xp totals
        levelXpTotals = new int[levelXpSteps.Length];
        // Accumulates the steps so each total is the XP at which that level starts.
        int levelXpSum = 0;
        for (int i = 0; i < levelXpTotals.Length; i++)
        {
            levelXpSum += levelXpSteps[i];
            levelXpTotals[i] = levelXpSum;
        }

        Application.targetFrameRate = 60;
		// Keeps this controller alive across scene loads instead of rebuilding it with each scene.
		DontDestroyOnLoad (gameObject);

        // Make sure it's true
        foreach (string body in starterBodies)
        {
            PlayerPrefs.SetInt(body, 1);
        }

        foreach (string head in starterHeads)
        {
            PlayerPrefs.SetInt(head, 1);
        }

        // The default body is chosen at random only once and then stored, so later launches reuse
        // it. The head below works the same way.
        if (!PlayerPrefs.HasKey("defaultBodyId"))
        {
            defaultBodyId = starterBodies[UnityEngine.Random.Range(0, starterBodies.Length)];
            PlayerPrefs.SetString("defaultBodyId", defaultBodyId);
        }
        else
        {
            defaultBodyId = PlayerPrefs.GetString("defaultBodyId");
        }

        if (!PlayerPrefs.HasKey("defaultHeadId"))
        {
            defaultHeadId = starterHeads[UnityEngine.Random.Range(0, starterHeads.Length)];
            PlayerPrefs.SetString("defaultHeadId", defaultHeadId);
        }
        else
        {
            defaultHeadId = PlayerPrefs.GetString("defaultHeadId");
        }

        // Only a first launch gets a random name; an existing name is left alone.
        if (!PlayerPrefs.HasKey("playerName"))
        {
            PlayerPrefs.SetString("playerName", RandomName());
        }

        numCoins = PlayerPrefs.GetInt("numCoins", 40);

        // Compute performance rating
        int deviceMemory = Mathf.RoundToInt(Mathf.Lerp(SystemInfo.systemMemorySize, SystemInfo.graphicsMemorySize, 0.4f));
        // deviceMemory sits 40% of the way from system to graphics memory (MB), and deviceCpu is
        // clock speed in MHz times core count. The rating sits 70% of the way toward the CPU
        // figure. Example: 4000 MB system and 1000 MB graphics memory give 2800; 4 cores at 2000
        // MHz give 8000; the rating is 2800 + 0.7 × 5200 = 6440.
        int deviceCpu = SystemInfo.processorFrequency * SystemInfo.processorCount;
        performanceRating = Mathf.RoundToInt(Mathf.Lerp(deviceMemory, deviceCpu, 0.7f));
    }

    public static void SetDoneTutorial()
    {
        PlayerPrefs.SetInt("didTutorial", 1);
    }

    /// <summary>
    /// Checks only that the key exists, not its value.
    /// </summary>
    public static bool HasDoneTutorial()
    {
        return PlayerPrefs.HasKey("didTutorial");
    }

    private void Start()
    {
        LeaderboardManager.LEADERBOARDID = "YOUR_LEADERBOARD_ID";
        
        // Writes to disk the prefs set during Awake.
        PlayerPrefs.Save();

        // The static flag makes later GameController instances skip LeaderboardManager.Init.
        if (!LeaderboardManager.LEADERBOARD_INIT_IS_INITIALIZED)
        {
            LeaderboardManager.Init();
        }
        LeaderboardManager.LEADERBOARD_INIT_IS_INITIALIZED = true;
    }

    /// <summary>
    /// A negative amount lowers the balance, with no floor. The balance reaches disk only when Save
    /// or PlayerPrefs.Save runs.
    /// </summary>
    public static void GetCoins(int amount)
    {
        numCoins += amount;
        PlayerPrefs.SetInt("numCoins", numCoins);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    void Update()
    {
    }

    /// <summary>
    /// Rerolls the last name while it equals the first, since words such as Ninja, General and
    /// Veteran are in both lists. The result reads "First Last".
    /// </summary>
    public static string RandomName()
    {
        string firstName = firstNames[Random.Range(0, firstNames.Length)];
        string lastName = lastNames[Random.Range(0, lastNames.Length)];
        while (string.Equals(firstName, lastName))
        {
            lastName = lastNames[Random.Range(0, lastNames.Length)];
        }
        

        return string.Format("{0} {1}", firstName, lastName);
    }
}
