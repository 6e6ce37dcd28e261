/*
 * A pass button whose sprite fills linearly over 40 seconds each time it is enabled. Its collider
 * stays off until the fill ends, so the click that asks AnagramUI to pass only works after that.
 */
using UnityEngine;

public class AnagramTimedPass : MonoBehaviour {
	private const float TIME_TO_PASS = 40f;
	
	public AnagramUI anagramUI;
	private UISprite _sprite;
	private Collider _collider;
	
	private void Awake() {
		_sprite = GetComponent<UISprite>();
		_collider = GetComponent<Collider>();
	}
	
	private void OnEnable() {
		_sprite.fillAmount = 0f;
		_collider.enabled = false;
		System.Action endAction = () => _collider.enabled = true;
		MyTween.ValueTo(_sprite, 0f, 1f, TIME_TO_PASS, (f) => _sprite.fillAmount = f, 0f, MyTween.Ease.linear, endAction);
	}
	
	private void OnClick() {
		anagramUI.Pass();
	}
}
