/// <summary>
/// Lazily creates one shared instance on first access to Instance and holds no other state.
/// </summary>
public class InGameLevelEditor {
	private static InGameLevelEditor _instance;

	public static InGameLevelEditor Instance {
		get {
			if (_instance == null) {
				_instance = new InGameLevelEditor();
			}
			return _instance;
		}
	}
}
