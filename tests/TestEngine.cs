// Shared set-up for the tests: a clean engine, a fresh PlayerPrefs file and a fixed random seed,
// one test at a time (the engine is one static world).
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public abstract class TestEngine : IDisposable
    {
        private readonly string prefsFile = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N") + ".prefs");

        protected TestEngine()
        {
            Environment.SetEnvironmentVariable("GAME_PREFS", prefsFile);
            Environment.SetEnvironmentVariable("PHOTON_UNREACHABLE", null);
            Engine.Reset();
            PlayerPrefs.Reload();
            UnityEngine.Random.InitState(7);
        }

        protected static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Engine.Frame();
            }
        }

        public void Dispose()
        {
            Engine.Reset();
            File.Delete(prefsFile);
        }
    }
}
