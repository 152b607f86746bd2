// The connection branches that quick join and the online toggle rest on (issue 3), from the host:
// playing offline, playing while the server is not reached yet, and losing it in a match.
using System;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

namespace Game.Tests
{
    public class ConnectionTests : HostTests
    {
        [Fact]
        public void OfflineQuickJoinPlaysInAnOfflineRoomWithBots()
        {
            Start();
            // Toggling online from the start menu switches to offline mode, so the play button's
            // quick join makes an offline room filled with bots and shows no loading prompt.
            Run("press MenuStart.ToggleOnline");
            Run("press MenuSwitchButton.OnClick");
            // Until fails the test if no MatchManager exists after 10 frames; the two frames after
            // it run before any state is read.
            Until(() => MatchManager.Instance() != null, 10);
            Frames(2);

            Assert.True(PhotonNetwork.offlineMode);
            Assert.True(PhotonNetwork.inRoom);
            Assert.StartsWith("level_", Engine.ActiveScene);
            Assert.NotEmpty(UnityEngine.Object.FindObjectsOfType<AIPlayer>());
            Assert.False(Field(ConnectionOverlay.Instance(), "loadingPrompt").activeSelf);
        }

        [Fact]
        public void PlayWhileTheServerIsUnreachedConnectsFirstThenJoins()
        {
            // The variable is set before Start so the server is unreachable from the first
            // attempt; the 120 frames let the attempts run out and the connectivity prompt show.
            Environment.SetEnvironmentVariable("PHOTON_UNREACHABLE", "1");
            Start(120);
            Assert.True(Field(ConnectionOverlay.Instance(), "connectivityPrompt").activeSelf);

            // With the server reachable again, one frame after the play button shows the
            // connecting prompt, and the join must end in an online room within 60 frames.
            PhotonNetwork.ServerUnreachable = false;
            Run("press MenuSwitchButton.OnClick");
            Frames(1);
            Assert.True(Field(ConnectionOverlay.Instance(), "connectingPrompt").activeSelf);
            Until(() => MatchManager.Instance() != null, 60);

            Assert.True(PhotonNetwork.inRoom);
            Assert.False(PhotonNetwork.offlineMode);
        }

        [Fact]
        public void LosingTheServerInAMatchEndsItAndEndsInTheConnectivityPrompt()
        {
            JoinArena();
            // Losing the server mid-match shows the in-match failure object within two frames; the
            // match must then reach the match-over menu within 320 frames, and 120 frames later
            // the connectivity prompt is up and the client is disconnected.
            PhotonNetwork.ServerUnreachable = true;
            Frames(2);
            Assert.True(Field(UIManager.Instance(), "connectionFailureObj").activeSelf);

            Until(() => Menu() == MenuType.MP_MATCH_OVER, 320);
            Frames(120);

            Assert.True(Field(ConnectionOverlay.Instance(), "connectivityPrompt").activeSelf);
            Assert.False(PhotonNetwork.connected);
        }
    }
}
