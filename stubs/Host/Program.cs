// The start: registers the game's scenes and prefabs, loads the boot scene and runs the commands
// of a script file (or standard input) frame by frame.
using System;
using System.IO;
using UnityEngine.Hosting;

namespace Host
{
    /// <summary>
    /// Maps options to environment variables, starts the game, and runs each script or
    /// standard-input line through Commands until input ends or Run returns false.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            string script = null;
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--prefs":
                        Environment.SetEnvironmentVariable("GAME_PREFS", args[++i]);
                        break;
                    case "--seed":
                        Environment.SetEnvironmentVariable("GAME_RANDOM_SEED", args[++i]);
                        break;
                    case "--unreachable":
                        Environment.SetEnvironmentVariable("PHOTON_UNREACHABLE", "1");
                        break;
                    case "--base-url":
                        Environment.SetEnvironmentVariable("GAME_BASE_URL", args[++i]);
                        break;
                    default:
                        script = args[i];
                        break;
                }
            }
            Game.Start();
            TextReader input = script == null ? Console.In : new StreamReader(script);
            Commands commands = new Commands(Console.Out);
            string line;
            while ((line = input.ReadLine()) != null)
            {
                if (!commands.Run(line))
                {
                    break;
                }
            }
            Engine.Quit();
            return 0;
        }
    }
}
