/*
 * Holds the perk definitions set in the inspector and the formulas that turn a perk level into a
 * gameplay value. The selector draws perks by weight with GetRandomDefinition, passing the types
 * it must leave out. The static methods map a level to crit chance, view size, range, health,
 * regeneration and armour, combine active perks into shot damage, and scale kill experience by the
 * level gap. Most of the level mappings use level 0 as the base value and give the top value to
 * every level of 3 or more.
 */
using UnityEngine;
using System.Collections.Generic;

public class PerkManager : MonoBehaviour{
    
    /// <summary>
    /// Besides being the base regeneration speed, this value is also the base shot damage and the
    /// explosion damage.
    /// </summary>
    public const float defaultHealthRegenSpeed = .05f;

    /// <summary>
    /// Awake sets this, so the instance that woke last replaces any earlier one.
    /// </summary>
    private static PerkManager _instance;
    [SerializeField]
    private PerkDefinition[] perkDefinitions;

    [System.Serializable]
    public class PerkDefinition{
        public PerkType type;
        public bool stackable;
        /// <summary>
        /// PerkSelector treats 0 as having no limit.
        /// </summary>
        public int stackLimit;
        public Sprite icon;
        /// <summary>
        /// This is the relative chance of being drawn, compared with the sum of all weights still
        /// in the list.
        /// </summary>
        public float weight;
        public string description;
    }

	void Awake(){
        DontDestroyOnLoad (gameObject);
		_instance = this;
	}

	public static PerkManager Instance(){
		return _instance;
	}

    public PerkDefinition GetDefinition(PerkType forType)
    {
        for (int n = 0; n < perkDefinitions.Length; ++n) {
            if (perkDefinitions [n].type == forType) {
                return perkDefinitions [n];
            }
        }
        // If no definition matches, this returns null.
        return null;
    }

    public PerkDefinition GetRandomDefinition(PerkType[] exclusions)
    {
        List<PerkDefinition> definitions = new List<PerkDefinition> (perkDefinitions);
        for (int n = 0; n < exclusions.Length; ++n) {
            // When a type has no definition, GetDefinition returns null and removing null leaves
            // the list unchanged.
            definitions.Remove (GetDefinition (exclusions [n]));
        }
        float totalWeight = 0;
        for(int n = 0; n < definitions.Count; ++n){
            totalWeight += definitions [n].weight;
        }
        // The draw walks the running total. For example, with weights 1 and 3 the total is 4, and
        // a roll of 2.5 passes 1 and stops at 4, which picks the second definition.
        float rand = Random.Range (0, totalWeight);
        totalWeight = 0;
        for (int n = 0; n < definitions.Count; ++n) {
            totalWeight += definitions [n].weight;
            if (rand <= totalWeight) {
                return definitions [n];
            }
        }
        // This is reached when every definition was excluded, because the total is then 0 and the
        // loop has nothing to check.
        return null;
    }

    public static void PlaySelectSound(PerkType type){
        switch (type) {
        case PerkType.WEAPON_SPREAD:
        case PerkType.WEAPON_RAPID:
        case PerkType.WEAPON_SEEKING:
        case PerkType.WEAPON_LASER:
        case PerkType.WEAPON_FIRE:
        case PerkType.WEAPON_EXPLOSION:
        case PerkType.WEAPON_DMG_INCREASE:
        case PerkType.WEAPON_PIERCING:
        case PerkType.WEAPON_RICOCHET:
        case PerkType.WEAPON_TAR:
        case PerkType.WEAPON_HEALTH_DRAIN:
        case PerkType.WEAPON_CRITICAL_HIT:
        case PerkType.WEAPON_RANGE:
        case PerkType.PLAYER_MINES:
            SoundManager.PlaySound2D (GameSound.PerkSelect_Weapon, 1f);
            break;
        case PerkType.PLAYER_ARMOR:
            SoundManager.PlaySound2D (GameSound.PerkSelect_Armour, 1f);
            break;
        default:
            SoundManager.PlaySound2D (GameSound.PerkSelect_Other, 1f);
            break;
        }
    }

    /// <summary>
    /// A level of 3 or higher uses the 30% chance.
    /// </summary>
    public static bool CritCheck(int level){
        switch (level) {
        case 0:
            return false;
        case 1:
            return Random.Range (0f, 1f) <= .16f;
        case 2:
            return Random.Range (0f, 1f) <= .23f;
        default:
            return Random.Range (0f, 1f) <= .30f;
        }
    }

    public static float HealthDrainAmount(NetworkedPlayer giver, NetworkedPlayer taker, float damage){
        if (giver == null || taker == null) {
            return damage * defaultHealthRegenSpeed;
        }
        // The gap is clamped to 0 through 10. A gap of 0 drains 25% of the damage and a gap of 10
        // drains 5%. For example, a gap of 5 gives 15%, so damage 0.2 drains 0.03.
        int levelGap = taker.level - giver.level;
        if (levelGap < 0) {
            levelGap = 0;
        }
        if (levelGap > 10) {
            levelGap = 10;
        }
        return damage * Mathf.Lerp (defaultHealthRegenSpeed, .25f, Mathf.InverseLerp(10, 0, levelGap));
    }

    public static float WideViewOrthographicSize(int level){
        switch (level) {
        case 0:
            return 6f;
        case 1:
            return 6.5f;
        case 2:
            return 7f;
        default:
            return 7.5f;
        }
	}

    /// <summary>
    /// For example, laser with damage increase level 2 and spread level 1 gives 0.1 × 1.2 × 0.7 =
    /// 0.084.
    /// </summary>
    public static float Damage(Dictionary<PerkType, int> activePerks){
        float damage = defaultHealthRegenSpeed;
        if (activePerks.ContainsKey (PerkType.WEAPON_LASER)) {
            damage += defaultHealthRegenSpeed;
        }
        int lvl = 0;
        if (activePerks.ContainsKey (PerkType.WEAPON_DMG_INCREASE)) {
            lvl = activePerks [PerkType.WEAPON_DMG_INCREASE];
        }
        switch (lvl) {
        case 0:
            break;
        case 1:
            damage *= 1.1f;
            break;
        case 2:
            damage *= 1.2f;
            break;
        default:
            damage *= 1.3f;
            break;
        }
        int spread = 0;
        if (activePerks.ContainsKey (PerkType.WEAPON_SPREAD)) {
            spread = activePerks [PerkType.WEAPON_SPREAD];
        }
        switch (spread) {
        case 0:
            break;
        case 1:
            damage *= .7f;
            break;
        case 2:
            damage *= .56f;
            break;
        default:
            damage *= .5f;
            break;
        }
        return damage;
    }

    /// <summary>
    /// The returned value is the fraction of damage removed, 0.1 per armour level up to 0.5, and a
    /// laser shot halves it. For example, level 3 against a laser gives 0.15.
    /// </summary>
    public static float ArmorDamageResistance(int armorLevel, bool laser){
        float dmgReduce = 0f;
        switch (armorLevel) {
        case 0:
            dmgReduce = 0f;
            break;
        case 1:
            dmgReduce = .1f;
            break;
        case 2:
            dmgReduce = .2f;
            break;
        case 3:
            dmgReduce = .3f;
            break;
        case 4:
            dmgReduce = .4f;
            break;
        default:
            dmgReduce = .5f;
            break;
        }
        if(laser) {
            dmgReduce *= .5f;
        }
        return dmgReduce;
    }

    public static float ExplosionDamage(){
        return defaultHealthRegenSpeed;
    }

    public static float Range(int level){
        switch (level) {
        case 0:
            return 10f;
        case 1:
            return 13f;
        case 2:
            return 17f;
        default:
            return 21f;
        }
    }

    /// <summary>
    /// Each level adds 0.25 up to 1.75. The out value is the 0.25 step for any level above 0, and 0
    /// otherwise.
    /// </summary>
    public static float MaxHealth(int level, out float extra){
        extra = 0f;
        switch (level) {
        case 0:
            return 1f;
        case 1:
            extra = .25f;
            return 1.25f;
        case 2:
            extra = .25f;
            return 1.50f;
        default:
            extra = .25f;
            return 1.75f;
        }
    }

    public static float SpeedMultiplier(){
        return 1.2f;
    }

    public static float HealthRegenSpeed(int level){
        switch (level) {
        case 0:
            return defaultHealthRegenSpeed;
        case 1:
            return .075f;
        case 2:
            return .1f;
        default:
            return .125f;
        }
    }

    public static float XpMultiplier(){
        return 1.5f;
    }

    /// <summary>
    /// Kill experience is a share of the killer's current level span. For example, with a span of
    /// 100, a victim 4 levels lower gives Lerp(0.05, 0.5, 0.6) = 0.32, so 32. A victim 2 levels
    /// higher gives Lerp(0.5, 2, 0.4) = 1.1, so 110. An equal level gives 50.
    /// </summary>
    public static int KillXp(int killerXp, int killeeXp){
        int baseLevel = GameController.XpToLevel (killerXp);
        int baseXp = GameController.LevelToXp (baseLevel);
        int nextXp = GameController.LevelToXp (baseLevel + 1);
        int killeeLevel = GameController.XpToLevel (killeeXp);
        int bonusLevels = killeeLevel - baseLevel;

        int totalKillXp;
        if (bonusLevels < 0) {//killee is lower level, give less xp
            float xpMod = Mathf.Clamp01 (Mathf.InverseLerp (-10f, 0f, (float)bonusLevels));
            totalKillXp = Mathf.RoundToInt (Mathf.Lerp (0.05f, 0.5f, xpMod) * (nextXp - baseXp));
        } else if (bonusLevels > 0) {//you are lower level, up to double xp incentive
            float xpMod = Mathf.Clamp01 (Mathf.InverseLerp (0f, 5f, (float)bonusLevels));
            totalKillXp = Mathf.RoundToInt (Mathf.Lerp (0.5f, 2f, xpMod) * (nextXp - baseXp));
        } else {
            totalKillXp = Mathf.RoundToInt (0.5f * (nextXp - baseXp));
        }
        // Every kill is worth at least 10 experience, however small the span or the share.
        if (totalKillXp < 10) {
            totalKillXp = 10;
        }
        return totalKillXp;
    }
}
