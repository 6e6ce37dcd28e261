// Stand-in for UnityEngine.SceneManagement: scenes are not written; PlayerLoop.RegisterScene gives the
// code that builds each scene's objects. A load completes on the next frame, as in the engine.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => PlayerLoop.QueueScene(sceneName, -1, mode == LoadSceneMode.Additive, false);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => PlayerLoop.QueueScene(null, sceneBuildIndex, mode == LoadSceneMode.Additive, false);
		public static bool UnloadScene(string sceneName) => PlayerLoop.QueueScene(sceneName, -1, false, true);
	}
}
