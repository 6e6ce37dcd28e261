// Stand-in for UnityEngine.Material and Renderer: what a renderer would draw with (nothing is drawn).
namespace UnityEngine
{
	public class Material : Object
	{
		public Material() { }
		public Material(Material source) { mainTexture = source.mainTexture; color = source.color; name = source.name; }

		public Texture mainTexture { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; } = true;
		public Material sharedMaterial { get; set; }

		// As in Unity, reading material gives this renderer its own copy of the shared one.
		public Material material
		{
			get
			{
				if (sharedMaterial != null && !_ownsMaterial)
				{
					sharedMaterial = new Material(sharedMaterial);
					_ownsMaterial = true;
				}
				return sharedMaterial;
			}
			set
			{
				sharedMaterial = value;
				_ownsMaterial = true;
			}
		}

		// A copy made by Instantiate shares the material until it asks for its own.
		[System.NonSerialized] bool _ownsMaterial;
	}
}
