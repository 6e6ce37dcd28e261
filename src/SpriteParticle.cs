using UnityEngine;

/// <summary>
/// One particle of an NGUIParticleSystem: it moves with its velocity, pushed by the system's wind,
/// turns, and scales from the start size to the end size over its life.
/// </summary>
public class SpriteParticle : PoolObject
{
	[HideInInspector]
	public Transform cachedTransform;

	private NGUIParticleSystem _system;
	private Vector3 _velocity;
	private float _age;
	private float _life;

	private void Awake()
	{
		cachedTransform = transform;
	}

	public void SetUp(Vector3 localPosition, NGUIParticleSystem system)
	{
		_system = system;
		_age = 0f;
		// A maxLife above life makes each particle's life random between the two.
		_life = system.maxLife > system.life ? Random.Range(system.life, system.maxLife) : system.life;
		_velocity = system.initVelocity;
		if (system.randomVelocity)
		{
			_velocity = new Vector3(Random.Range(-system.maxInitVelocity.x, system.maxInitVelocity.x), Random.Range(-system.maxInitVelocity.y, system.maxInitVelocity.y), 0f);
		}
		cachedTransform.localPosition = localPosition;
		cachedTransform.localScale = Vector3.one * system.startSize;
	}

	public void UpdateParticle()
	{
		_age += Time.deltaTime;
		_velocity += _system.windForce * Time.deltaTime;
		cachedTransform.localPosition += _velocity * Time.deltaTime;
		cachedTransform.Rotate(0f, 0f, _system.angularVelocity * Time.deltaTime);
		cachedTransform.localScale = Vector3.one * Mathf.Lerp(_system.startSize, _system.endSize, _age / _life);
	}

	public bool IsDead()
	{
		return _age >= _life;
	}
}
