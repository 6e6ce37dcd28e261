// Stand-in for UnityEngine.Rect: an axis-aligned 2D rectangle (x, y, width, height).
namespace UnityEngine
{
	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }

		public float xMin => x;
		public float yMin => y;
		public float xMax => x + width;
		public float yMax => y + height;
		public Vector2 position => new Vector2(x, y);
		public Vector2 size => new Vector2(width, height);
		public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

		public bool Contains(Vector2 p) => p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax;
		public bool Contains(Vector3 p) => Contains((Vector2)p);

		public override string ToString() => System.FormattableString.Invariant($"(x:{x:F2}, y:{y:F2}, width:{width:F2}, height:{height:F2})");
	}
}
