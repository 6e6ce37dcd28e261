using UnityEngine;

/// <summary>
/// Dresses a character in one of the masks (0 to 25) and eyes. Unless set, a random mask is chosen
/// when the character starts.
/// </summary>
public class CharacterMaskSetter : MonoBehaviour, IDescribed
{
	private const int NUM_OF_MASKS = 26;
	private const int NUM_OF_EYES = 4;

	private int _mask;
	private int _eyes = 1;
	private bool _isRandomMaskChoosingEnabled = true;

	protected virtual void Start()
	{
		if (_isRandomMaskChoosingEnabled)
		{
			_mask = Random.Range(0, NUM_OF_MASKS);
			_eyes = Random.Range(1, NUM_OF_EYES + 1);
		}
	}

	public void SetMaskAndDisableRandomMaskChoosing(int mask, int eyes = 1)
	{
		_isRandomMaskChoosingEnabled = false;
		_mask = mask;
		_eyes = eyes;
	}

	public virtual string Describe()
	{
		return "mask " + _mask + " eyes " + _eyes;
	}
}
