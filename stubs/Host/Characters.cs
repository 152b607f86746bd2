// The characters of the build: body and head ids as the prefabs and PrefabFactory hold them.
namespace Host
{
    public static class Characters
    {
        public static readonly string[] MaleBodies = { "mrBluntForce_body", "mrStrike_body", "sgtGrit_body", "goldenGeneral_body" };
        public static readonly string[] FemaleBodies = { "msRazor_body", "msVolt_body", "silverQueen_body" };
        public static readonly string[] TrophyBodies = { "goldenGeneral_body", "silverQueen_body" };
        public static readonly string[] MaleHeads = { "mrBluntForce_head", "mrStrike_head", "sgtGrit_head", "goldenGeneral_head" };
        public static readonly string[] FemaleHeads = { "msRazor_head", "msVolt_head", "silverQueen_head" };
        public static readonly string[] TrophyHeads = { "goldenGeneral_head", "silverQueen_head" };
    }
}
