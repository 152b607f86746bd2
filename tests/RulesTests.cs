// The rules of the game's own code that need the engine alone: GameController's level tables and Util.
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// Each test starts from the clean engine and the fixed random seed that TestEngine sets up.
    /// </summary>
    public class RulesTests : TestEngine
    {
        private static void AwakeGameController()
        {
            // The level test calls this first, so a built GameController is in the engine before
            // any static level lookup runs.
            Engine.Build(() => new GameObject("GameController").AddComponent<GameController>());
        }

        [Fact]
        public void LevelTablesFollowTheXpStepsAndGoOnPastTheLastStep()
        {
            AwakeGameController();

            // Levels are thresholds: 99 XP is still level 0 and 100 reaches level 1, while 9449 is
            // level 16 and 9450 is level 17.
            Assert.Equal(0, GameController.XpToLevel(99));
            Assert.Equal(1, GameController.XpToLevel(100));
            Assert.Equal(16, GameController.XpToLevel(9449));
            Assert.Equal(17, GameController.XpToLevel(9450));
            // Past 9450 the table keeps going: level 18 starts at 11450, 2000 XP later, and
            // LevelToXp(18) gives back that same 11450.
            Assert.Equal(18, GameController.XpToLevel(11450));
            Assert.Equal(205, GameController.LevelToXp(2));
            Assert.Equal(11450, GameController.LevelToXp(18));
            // Progress is the fraction of the current step: 50 is half of 0 to 100, and 10450 is
            // half of 9450 to 11450.
            Assert.Equal(0.5f, GameController.ProgressToNextLevelNormalized(50), 3);
            Assert.Equal(0.5f, GameController.ProgressToNextLevelNormalized(10450), 3);
        }

        [Fact]
        public void SetLayerRecursivelyReachesEveryDescendant()
        {
            GameObject root = new GameObject("root");
            GameObject child = new GameObject("child");
            GameObject grandChild = new GameObject("grandChild");
            child.transform.SetParent(root.transform);
            grandChild.transform.SetParent(child.transform);

            Util.SetLayerRecursively(root, 5);
            // A null root must be accepted, since a throw here would fail the test.
            Util.SetLayerRecursively(null, 5);

            Assert.Equal(5, root.layer);
            Assert.Equal(5, grandChild.layer);
        }

        [Fact]
        public void FindChildRecursiveSearchesDepthFirst()
        {
            GameObject root = new GameObject("root");
            GameObject a = new GameObject("a");
            // Two objects share the name "target". The deeper one sits under the first child, so a
            // depth-first search reaches it before the shallower one under root.
            GameObject deep = new GameObject("target");
            GameObject b = new GameObject("target");
            a.transform.SetParent(root.transform);
            deep.transform.SetParent(a.transform);
            b.transform.SetParent(root.transform);

            Assert.Same(deep.transform, Util.FindChildRecursive(root.transform, "target"));
            Assert.Null(Util.FindChildRecursive(root.transform, "missing"));
        }

        [Fact]
        public void AngleSignedIsNegativeFromRightToForwardAboutUp()
        {
            // The sign follows the turn about the axis: right to forward about up is −90 degrees,
            // and the reverse is +90.
            Assert.Equal(-90f, Util.AngleSigned(Vector3.right, Vector3.forward, Vector3.up), 3);
            Assert.Equal(90f, Util.AngleSigned(Vector3.forward, Vector3.right, Vector3.up), 3);
        }

        [Fact]
        public void TimeToStringWithAndWithoutHours()
        {
            // 3725 seconds is 1 hour, 2 minutes and 5 seconds. Without hours the minutes run on to
            // 62, and a negative time shows as 0:00.
            Assert.Equal("1:02:05", Util.TimeToString(3725));
            Assert.Equal("62:05", Util.TimeToString(3725, false));
            Assert.Equal("0:00", Util.TimeToString(-1, false));
        }
    }
}
