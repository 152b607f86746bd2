// The scenes of the build, as the editor's scene files would hold them.
using UnityEngine.Hosting;

namespace Host
{
    public static class Scenes
    {
        public static void Register()
        {
            Engine.RegisterScene(Game.BootScene, BootScene.Build);
            Engine.RegisterScene("level_AirportA", () => ArenaScenes.Build(Level.AIRPORT));
            Engine.RegisterScene("level_DesertB", () => ArenaScenes.Build(Level.DESERT));
            Engine.RegisterScene("level_JungleC", () => ArenaScenes.Build(Level.JUNGLE));
            Engine.RegisterScene("Tutorial", ArenaScenes.BuildTutorial);
            Engine.RegisterScene("Empty", () => { });
        }
    }
}
