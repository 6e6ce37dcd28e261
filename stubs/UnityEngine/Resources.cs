// Stand-in for UnityEngine.Resources and TextAsset: assets under <AppContext.BaseDirectory>/Resources.
// A data file loads as a TextAsset; art (textures, prefabs, atlases, fonts) loads as a blank placeholder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
namespace UnityEngine
{
	public class TextAsset : Object
	{
		public TextAsset(byte[] bytes) { this.bytes = bytes; }

		public byte[] bytes { get; }

		public string text
		{
			get
			{
				string s = Encoding.UTF8.GetString(bytes);
				return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
			}
		}
	}

	public static class Resources
	{
		// An asset loads once: later loads of the same path and type give the same object.
		static readonly Dictionary<(string, Type), Object> _loaded = new Dictionary<(string, Type), Object>();

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		public static Object Load(string path, Type type)
		{
			if (_loaded.TryGetValue((path, type), out Object asset) && asset) return asset;
			asset = type == typeof(Object) || type == typeof(TextAsset) ? LoadText(path) : Placeholder(type, Path.GetFileName(path));
			if (asset != null) _loaded[(path, type)] = asset;
			return asset;
		}

		static TextAsset LoadText(string path)
		{
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			string dir = Path.GetDirectoryName(full);
			string file = Directory.Exists(dir)
				? Directory.GetFiles(dir, Path.GetFileName(full) + ".*").FirstOrDefault(f => !f.EndsWith(".meta"))
				: null;
			return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
		}

		// The blank object that stands in for a piece of art of the given type.
		internal static Object Placeholder(Type type, string name)
		{
			if (type == typeof(GameObject))
				return PlayerLoop.MakePrefab(new GameObject(name));
			if (typeof(Component).IsAssignableFrom(type))
				return PlayerLoop.MakePrefab(new GameObject(name)).AddComponent(type);
			if (type == typeof(Texture2D) || type == typeof(Texture))
				return new Texture2D(2, 2) { name = name };
			var asset = (Object)Activator.CreateInstance(type);
			asset.name = name;
			return asset;
		}

		public static void UnloadAsset(Object asset)
		{
			foreach (var key in _loaded.Where(kv => kv.Value == asset).Select(kv => kv.Key).ToList())
				_loaded.Remove(key);
		}

		// Assets still referenced stay loaded; the rest are the garbage collector's.
		public static void UnloadUnusedAssets() => GC.Collect();
	}
}
