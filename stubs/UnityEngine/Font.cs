// Stand-in for UnityEngine.Font and FontStyle: a dynamic font a label may use (nothing is drawn).
namespace UnityEngine
{
	public class Font : Object
	{
	}

	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
}
