// Starting and running the game as a device build does: the scenes and prefabs are registered,
// the boot scene loads, and frames run.
using UnityEngine;
using UnityEngine.Hosting;

namespace Host
{
    public static class Game
    {
        public const string BootScene = "Boot";

        /// <summary>Forgets any earlier run, registers the scenes and prefabs and loads the boot scene.</summary>
        public static void Start()
        {
            Engine.Reset();
            PlayerPrefs.Reload();
            Scenes.Register();
            Prefabs.Register();
            Engine.LoadScene(BootScene);
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Frame();
            }
        }
    }
}
