/*
 * Emits pooled sprite particles at a fixed rate while enabled. Each one is placed at a random
 * point of an emitRange box under this transform, and this system is passed to the particle's
 * SetUp. Every frame it advances each live particle and returns dead ones to the pool. On destroy
 * it despawns those still alive.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIParticleSystem : MonoBehaviour
{
    public float life = 1f;
    public PoolObject spritePrefab;
    public Gradient color;
    public float emitRatePerSecond = 1f;

    public float startSize = 1f;
    public float endSize = 1f;
    public float maxLife;

    public int preWarmNumber = 10;

    public Vector3 emitRange;
    public Vector3 initVelocity;
    public bool randomVelocity;
    public Vector3 maxInitVelocity;
    public Vector3 windForce;
    public float angularVelocity;


    float _emitEveryXTime;
    float _nextEmitTime;
    Pool _pool;
    List<SpriteParticle> _sprites = new List<SpriteParticle>();
    Transform _cachedTransform;

    [System.NonSerialized]
    [HideInInspector]
    public bool isEmitting;

    void Awake()
    {
        _cachedTransform = transform;
        _pool = Pool.Get(spritePrefab, preWarmNumber);
    }

    void OnDestroy()
    {
        // If we are just exiting the app, there's no point in following this logic.
        if (App.isQuitting == true)
        {
            return;
        }

        for (int i = 0; i < _sprites.Count; i++)
        {
            _sprites[i].Despawn();
        }
        _sprites.Clear();
    }

    void OnEnable()
    {
        // Sets the interval between emissions, e.g. 10 per second → 0.1 s, with the first emission
        // scheduled from the moment of enabling.
        _emitEveryXTime = 1f / emitRatePerSecond;
        _nextEmitTime = Time.time;
        isEmitting = true;
    }
    void Update()
    {
        if (isEmitting)
        {
            // Catches up after a long frame: at rate 10, with _nextEmitTime at t and the clock at
            // t + 0.35, the loop emits 4 times.
            while (Time.time > _nextEmitTime)
            {
                _nextEmitTime += _emitEveryXTime;
                Emit();
            }
        }

        // Walks backwards so that removing a dead particle does not skip the next one.
        for (int i = _sprites.Count - 1; i >= 0; i--)
        {
            SpriteParticle p = _sprites[i];
            p.UpdateParticle();
            if (p.IsDead())
            {
                p.Despawn();
                _sprites.Remove(p);
            }
        }
    }

    void Emit() {
        SpriteParticle spriteParticle = _pool.Spawn().GetComponent<SpriteParticle>();
        _sprites.Add(spriteParticle);
        spriteParticle.cachedTransform.parent = _cachedTransform;
        spriteParticle.SendMessage("ParentHasChanged");
        // Offsets are uniform within ±half the range on x and y, and z stays 0.
        Vector3 emitPosition = new Vector3(Random.Range(-emitRange.x / 2f, emitRange.x / 2f), Random.Range(-emitRange.y / 2f, emitRange.y / 2f));
        spriteParticle.SetUp(emitPosition, this);
    }
}
