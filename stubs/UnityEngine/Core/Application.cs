// Stand-in for UnityEngine.Application: the platform, level loading and OpenURL, which prints the address.
using UnityEngine.Hosting;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        IPhonePlayer = 8,
        Android = 11
    }

    public static class Application
    {
        public static int targetFrameRate = -1;

        /// <summary>The stand-in runs as an Android device build.</summary>
        public static RuntimePlatform platform
        {
            get { return RuntimePlatform.Android; }
        }

        public static void LoadLevel(string name)
        {
            Engine.RequestSceneLoad(name);
        }

        public static void OpenURL(string url)
        {
            Debug.Log("OpenURL: " + url);
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            Engine.RequestSceneLoad(sceneName);
        }
    }
}
