// Stand-in for UnityEngine.AssetBundle: a downloaded bundle of art; its assets are blank placeholders.
using System;
namespace UnityEngine
{
	public class AssetBundle : Object
	{
		bool _unloaded;

		public Object LoadAsset(string name, Type type) => _unloaded ? null : Resources.Placeholder(type, name);

		public void Unload(bool unloadAllLoadedObjects) => _unloaded = true;
	}
}
