// Stands in for NGUI's UISpriteAnimation: steps the UISprite beside it through the atlas sprites
// named namePrefix..., in name order, framesPerSecond a second. isInReverse (this game's
// addition) plays them last to first. Without frames it stops at once.
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(UISprite))]
public class UISpriteAnimation : MonoBehaviour
{
	public int framesPerSecond = 30;
	public string namePrefix = "";
	public bool loop = true;
	public bool isInReverse;

	private UISprite _sprite;
	private readonly List<string> _frames = new List<string>();
	private int _index;
	private float _delta;
	private bool _active = true;

	public bool isPlaying { get { return _active; } }

	private void Start()
	{
		_sprite = GetComponent<UISprite>();
		if (_sprite.atlas != null)
		{
			foreach (UISpriteData data in _sprite.atlas.spriteList)
			{
				if (data.name.StartsWith(namePrefix)) _frames.Add(data.name);
			}
			_frames.Sort(string.CompareOrdinal);
		}
		ShowFrame();
	}

	private void Update()
	{
		if (!_active) return;
		if (_frames.Count == 0 || framesPerSecond <= 0)
		{
			_active = false;
			return;
		}
		_delta += Time.deltaTime;
		float rate = 1f / framesPerSecond;
		while (_active && _delta >= rate)
		{
			_delta -= rate;
			if (_index + 1 < _frames.Count) _index++;
			else if (loop) _index = 0;
			else _active = false;
			ShowFrame();
		}
	}

	// Plays again from the first frame (the last one when in reverse).
	public void ResetToBeginning()
	{
		_active = true;
		_index = 0;
		_delta = 0f;
		ShowFrame();
	}

	private void ShowFrame()
	{
		if (_sprite == null || _frames.Count == 0) return;
		_sprite.spriteName = _frames[isInReverse ? _frames.Count - 1 - _index : _index];
	}
}
