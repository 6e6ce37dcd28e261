// Stand-in for UnityEngine.SceneManagement: scenes are not written; PlayerLoop.RegisterScene gives the
// code that builds each scene's objects. A load completes on the next frame, as in the engine.
namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		public string name { get; internal set; }
		public int buildIndex { get; internal set; }
		public bool isLoaded => PlayerLoop.IsLoaded(name);
		public bool IsValid() => name != null;
	}

	public static class SceneManager
	{
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single) => PlayerLoop.QueueScene(sceneName, -1, mode == LoadSceneMode.Additive, false);
		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode = LoadSceneMode.Single) => PlayerLoop.QueueScene(null, sceneBuildIndex, mode == LoadSceneMode.Additive, false);
		public static bool UnloadScene(string sceneName) => PlayerLoop.QueueScene(sceneName, -1, false, true);
		public static bool UnloadScene(int sceneBuildIndex) => PlayerLoop.QueueScene(null, sceneBuildIndex, false, true);
		public static Scene GetActiveScene() => PlayerLoop.ActiveScene;
	}
}
