/*
 * Moves and uniformly scales this object so its content fits inside a box on screen, and
 * optionally pushes it against one side of that box. Optional reference widgets and
 * per-orientation margins define the box. Edges converts each reference widget into a screen
 * coordinate divided by ScreenScaleFactor, and Margins adds the margin values in that same
 * reference space before multiplying back to pixels. CalculatePositionAndScale centres the object
 * in the box and shrinks it (scale never exceeds 1) until its unscaled half-extents fit. The
 * layout runs in LateUpdate on three consecutive frames after each enable and after each
 * orientation-change notification.
 */
using UnityEngine;

public class FitToMargins : MonoBehaviour
{
	[System.Serializable]
	public class MarginValue
	{
		/// <summary>
		/// Measured in the reference space that ScreenScaleFactor divides by; with isFromCenter set
		/// it is a distance outward from the box centre instead of inward from the edge.
		/// </summary>
		public float value;
		public bool isFromCenter;

		public override string ToString() {
			return value + " from center " + isFromCenter;
		}
	}

	[System.Serializable]
	public class Edges
	{
		public Transform top;
		public Transform bottom;
		public Transform left;
		public Transform right;

		public float Left
		{
			get
			{
				if(left == null) return 0;
				
				// The left box side is the right edge (max.x) of the left widget, so the box
				// starts where that widget ends. Example: if max.x projects to pixel 200 on a
				// 2048-pixel-high portrait screen (factor 2), Left is 100.
				float value = NGUIMath.CalculateAbsoluteWidgetBounds(left).max.x;
				value = UICamera.mainCamera.WorldToScreenPoint(new Vector3(value, 0, 0)).x;
				return value / ScreenScaleFactor;
			}
		}

		public float Right
		{
			get
			{
				// With no widget, Right and Top fall back to the full screen size in reference
				// units and Left and Bottom to 0, so a Margins with no edge widgets spans the
				// whole screen.
				if(right == null) return Screen.width / ScreenScaleFactor;
				
				float value = NGUIMath.CalculateAbsoluteWidgetBounds(right).min.x;
				value = UICamera.mainCamera.WorldToScreenPoint(new Vector3(value, 0, 0)).x;
				return value / ScreenScaleFactor;
			}
		}

		public float Top
		{
			get
			{
				if(top == null) return Screen.height / ScreenScaleFactor;

				// The top side uses the lower edge (min.y) of the top widget, mirroring Left using
				// max.x.
				float value = NGUIMath.CalculateAbsoluteWidgetBounds(top).min.y;
				value = UICamera.mainCamera.WorldToScreenPoint(new Vector3(0, value, 0)).y;
				return value / ScreenScaleFactor;
			}
		}

		public float Bottom
		{
			get
			{
				if(bottom == null) return 0;

				float value = NGUIMath.CalculateAbsoluteWidgetBounds(bottom).max.y;
				value = UICamera.mainCamera.WorldToScreenPoint(new Vector3(0, value, 0)).y;
				return value / ScreenScaleFactor;
			}
		}
	}

	[System.Serializable]
	public class Margins
	{
		public MarginValue top;
		public MarginValue bottom;
		public MarginValue left;
		public MarginValue right;
		public Edges edges;

		public float Left
		{
			get
			{
				// Example with edges 0..768 and left = 200 from centre: half width 384, 384 − 200
				// = 184, so the side sits 200 units left of the centre; Mathf.Max stops it passing
				// the left edge when the value exceeds the half width.
				return (edges.Left + (left.isFromCenter ? Mathf.Max(0, (edges.Right - edges.Left) / 2 - left.value) : left.value)) * FitToMargins.ScreenScaleFactor;
			}
		}
		
		public float Right
		{
			get
			{
				// Same example for the right side: Mathf.Min(768, 0 + 384 + 200) = 584, giving a
				// 400-unit-wide box centred on 384.
				return (right.isFromCenter ? Mathf.Min(edges.Right, edges.Left + (edges.Right - edges.Left) / 2 + right.value) : (edges.Right - right.value)) * FitToMargins.ScreenScaleFactor;
			}
		}
		
		public float Top
		{
			get
			{
				return (top.isFromCenter ? Mathf.Min(edges.Top, edges.Bottom + (edges.Top - edges.Bottom) / 2 + top.value) : (edges.Top - top.value)) * FitToMargins.ScreenScaleFactor;
			}
		}
		
		public float Bottom
		{
			get
			{
				// Bottom mirrors Left on the vertical axis, and Top mirrors Right.
				return (edges.Bottom + (bottom.isFromCenter ? Mathf.Max(0, (edges.Top - edges.Bottom) / 2 - bottom.value) : bottom.value)) * FitToMargins.ScreenScaleFactor;
			}
		}
	}

	public Transform contentTransform;
	public UIAnchor.Side anchorPortrait = UIAnchor.Side.Center;
	public UIAnchor.Side anchorLandscape = UIAnchor.Side.Center;
	public Margins portraitMargins;
	public Margins landscapeMargins;
	public bool showGuideLines;
	public Transform horizontalDebugLine;
	public Transform verticalDebugLine;
	public Color guideLinesColor = Color.white;

	private Transform _topDebugLine;
	private Transform _bottomDebugLine;
	private Transform _leftDebugLine;
	private Transform _rightDebugLine;  
	/// <summary>
	/// Counts the remaining LateUpdate calls that recompute the layout; OnEnable and
	/// OnOrientationChanged reset it to CALCULATION_FRAMES, and it stops at 0.
	/// </summary>
	private int _calculateFramesLeft = CALCULATION_FRAMES;

	private const int CALCULATION_FRAMES = 3;

	private void Awake()
	{
		// Without an explicit content transform, this object's own widgets are measured.
		if(this.contentTransform == null) this.contentTransform = this.transform;
	}

	private void OnEnable()
	{
		NotificationCenter.AddListener(OnOrientationChanged, NotificationType.OrientationChanged);
		_calculateFramesLeft = CALCULATION_FRAMES;
	}

	private void OnDisable()
	{
		// Listener removal is skipped while the application is quitting.
		if(App.isQuitting) return;
		NotificationCenter.RemoveListener(OnOrientationChanged, NotificationType.OrientationChanged);
	}

	private void OnOrientationChanged(Notification note)
	{
		_calculateFramesLeft = CALCULATION_FRAMES;
	}

	private void LateUpdate()
	{
		if(_calculateFramesLeft > 0)
		{
			CalculatePositionAndScale();
			_calculateFramesLeft--;
		}
	}

	private Margins GetMarginsAccordingToOrientation() {
		if(DeviceOrientationChecker.IsPortrait()) {
			return this.portraitMargins;
		} else {
			return this.landscapeMargins;
		}
	}

	private void CalculatePositionAndScale()
	{
		// The margin set is chosen on every pass, so after an orientation change the next passes
		// use the other set.
		Margins margins = GetMarginsAccordingToOrientation();
		
		// All four values are screen pixels, because Margins multiplies back by ScreenScaleFactor.
		float contentWidth = margins.Right - margins.Left;
		float contentCenterX = margins.Left + contentWidth / 2;
		float contentHeight = margins.Top - margins.Bottom;
		float contentCenterY = margins.Bottom + contentHeight / 2;

		// The box centre becomes the world position, keeping this object's current z.
		this.transform.position = UICamera.mainCamera.ScreenToWorldPoint(new Vector3(contentCenterX, contentCenterY, this.transform.position.z));

		// This is the box's top-right corner, so distance is the box's half-size in world units.
		Vector3 trulyCentered = UICamera.mainCamera.ScreenToWorldPoint(new Vector3(contentCenterX + contentWidth / 2, contentCenterY + contentHeight / 2));
		Vector3 distance = trulyCentered - this.transform.position;

		float scaleToMultiplyX = 1;
		Vector2 dims = GetContentDimensions();
		// Scale only ever shrinks. Example: distance.x = 2 and dims.x = 4 give 0.5; distance.y = 3
		// and dims.y = 2 keep 1; the smaller value, 0.5, is applied to all three axes.
		if(distance.x < dims.x) scaleToMultiplyX = distance.x / dims.x;

		float scaleToMultiplyY = 1;
		if(distance.y < dims.y) scaleToMultiplyY = distance.y / dims.y;

		float amountToScale = Mathf.Min(scaleToMultiplyX, scaleToMultiplyY);
		this.transform.localScale = new Vector3(amountToScale, amountToScale, amountToScale);

		UIAnchor.Side anchor = DeviceOrientationChecker.IsPortrait() ? anchorPortrait : anchorLandscape;
		if(anchor != UIAnchor.Side.Center) {
			// A side anchor moves the centre so the scaled content touches that side of the box.
			// For Left the shift is -distance.x + dims.x.
			dims *= amountToScale;
			Vector3 adjust;
			switch (anchor)
			{
				case UIAnchor.Side.Bottom:
					adjust = new Vector3(0, -distance.y + dims.y);
					break;
				case UIAnchor.Side.BottomLeft:
					adjust = new Vector3(-distance.x + dims.x, -distance.y + dims.y);
					break;
				case UIAnchor.Side.BottomRight:
					adjust = new Vector3(distance.x - dims.x, -distance.y + dims.y);
					break;
				case UIAnchor.Side.Left:
					adjust = new Vector3(-distance.x + dims.x, 0);
					break;
				case UIAnchor.Side.Right:
					adjust = new Vector3(distance.x - dims.x, 0);
					break;
				case UIAnchor.Side.Top:
					adjust = new Vector3(0, distance.y - dims.y);
					break;
				case UIAnchor.Side.TopLeft:
				Debug.Log(distance.x + ", " + dims.x);
					adjust = new Vector3(-distance.x + dims.x, distance.y - dims.y);
					break;
				case UIAnchor.Side.TopRight:
					adjust = new Vector3(distance.x - dims.x, distance.y - dims.y);
					break;
				default:
					adjust = Vector3.zero;
					break;
			}
			this.transform.position += adjust;
		}
	}

	/// <summary>
	/// Converts pixels to a reference space that is 1024 high in portrait and 768 wide in
	/// landscape. Example: a 2048-high portrait screen gives 2.
	/// </summary>
	private static float ScreenScaleFactor {
		get {
			if(DeviceOrientationChecker.IsPortrait()) {
				return Screen.height / 1024f;
			} else {
				return Screen.width / 768f;
			}
		}
	}

	private Vector2 GetContentDimensions()
	{
		// Scale is reset to one while measuring so the extents are unscaled. The old scale is
		// restored so the caller sees no change before it sets the new scale.
		Vector3 oldScale = transform.localScale;
		transform.localScale = Vector3.one;
		Bounds bounds = NGUIMath.CalculateAbsoluteWidgetBounds(contentTransform);
		Vector2 dimensions = new Vector2(bounds.extents.x, bounds.extents.y);
		transform.localScale = oldScale;
		return dimensions;
	}
}
