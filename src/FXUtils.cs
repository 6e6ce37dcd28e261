using System.Collections;
using UnityEngine;

/// <summary>
/// Creates the board's special effects. The art is not here, so each effect is a blank placeholder
/// object, named after the effect, that lives for the effect's time at the effect's place.
/// </summary>
public class FXUtils : MonoBehaviour
{
	private const float EFFECT_TIME = 1f;

	private static FXUtils _instance;

	public ParticleSystem godRays;

	public static FXUtils Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(FXUtils)) as FXUtils;
			}
			return _instance;
		}
	}

	private void Awake()
	{
		_instance = this;
	}

	public void CreateLightningFromGod(Vector3 position)
	{
		CreateEffect("LightningFromGod", position, EFFECT_TIME);
	}

	public void CreateLightning(Vector3 from, Vector3 to)
	{
		CreateEffect("Lightning", Vector3.Lerp(from, to, 0.5f), EFFECT_TIME);
	}

	public void CreateFlareAt(Vector3 position)
	{
		CreateEffect("Flare", position, EFFECT_TIME);
	}

	public void CreateFlareAt(Transform target, float time)
	{
		CreateEffect("Flare", target.position, time);
	}

	public void CreateChainExplosion(Vector3 position)
	{
		CreateEffect("ChainExplosion", position, EFFECT_TIME);
	}

	public void CreateBlockerDustEffect(Transform target)
	{
		CreateEffect("BlockerDust", target.position, EFFECT_TIME);
	}

	public void CreateStripeEffect(TileColor tileColor, Transform target, bool isHorizontal)
	{
		CreateEffect((isHorizontal ? "HorizontalStripe_" : "VerticalStripe_") + tileColor, target.position, EFFECT_TIME);
	}

	public void CreateBombExplosion(Transform target, TileColor tileColor)
	{
		CreateEffect("BombExplosion_" + tileColor, target.position, EFFECT_TIME);
	}

	public void CreateBigBombExplosion(Transform target, TileColor tileColor)
	{
		CreateEffect("BigBombExplosion_" + tileColor, target.position, EFFECT_TIME);
	}

	/// <summary>
	/// A ripple over the board spreading from cell (x, y) for the given time.
	/// </summary>
	public void RippleAt(int x, int y, float time)
	{
		CreateEffect("Ripple_" + x + "_" + y, transform.position, time);
	}

	public void CreateSparksFromOutOfScreenToTransform(Transform target)
	{
		CreateEffect("Sparks", target.position, EFFECT_TIME);
	}

	public void CreateLetterTileBreakEffect(Transform target)
	{
		CreateEffect("LetterTileBreak", target.position, EFFECT_TIME);
	}

	public void CreateLetterExplosion(Transform target)
	{
		CreateEffect("LetterExplosion", target.position, EFFECT_TIME);
	}

	/// <summary>
	/// Particles of the colour that fly from source to target.
	/// </summary>
	public void SpawnParticles(TileColor tileColor, Transform source, Transform target)
	{
		CreateEffect("Particles_" + tileColor + "_To_" + target.name, source.position, EFFECT_TIME);
	}

	/// <summary>
	/// A lifetime of 0 keeps the object.
	/// </summary>
	private GameObject CreateEffect(string effectName, Vector3 position, float lifetime)
	{
		GameObject effect = new GameObject(effectName);
		effect.transform.parent = transform;
		effect.transform.position = position;
		if (lifetime > 0f)
		{
			StartCoroutine(DestroyAfterCoroutine(effect, lifetime));
		}
		return effect;
	}

	private IEnumerator DestroyAfterCoroutine(GameObject effect, float lifetime)
	{
		yield return new WaitForSeconds(lifetime);
		Destroy(effect);
	}
}
