/*
 * Each time the object is enabled, replays a splash from the local origin. The sprite widens from
 * zero to its original x scale over expandTime, then moves endPosXBy along x over moveTime.
 */
using UnityEngine;

public class WaterStripeSplashSpriteMovement : MonoBehaviour 
{
    public float expandTime = 0.2f;
    public float moveTime = 0.3f;
    public float endPosXBy = 400.0f;

    private float _originalScaleX;
    private float _originalScaleY;

    void Awake()
    {
        _originalScaleX = transform.localScale.x;
        _originalScaleY = transform.localScale.y;
    }

	void OnEnable()
    {
	    Launch();
	}

    void Launch()
    {
        transform.localScale = new Vector3(0, _originalScaleY, 1);
        transform.localPosition = Vector3.zero;
        // The move target is read when the scale tween ends, from a position just reset to zero.
        MyTween.ScaleXTo(this, _originalScaleX, expandTime, onComplete: () => MyTween.MoveXTo(this, transform.localPosition.x + endPosXBy, moveTime));
    }
}
