// Stand-in for UnityEngine.ParticleSystem (with Particle and EmissionModule) and Gradient. Particles are
// simulated, not drawn: the system emits at its rate while playing, moves them by their velocity and
// drops them when their lifetime runs out, catching up with Time.time whenever it is used.
using System;
using System.Collections.Generic;
namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		public struct Particle
		{
			public Vector3 position { get; set; }
			public Vector3 velocity { get; set; }
			public float startLifetime { get; set; }
			// The lifetime left.
			public float lifetime { get; set; }
			public Color32 startColor { get; set; }
			public float startSize { get; set; }
		}

		// A view onto the system's emission, as in Unity (a struct whose setters change the system).
		public struct EmissionModule
		{
			readonly ParticleSystem _system;

			internal EmissionModule(ParticleSystem system) { _system = system; }

			public bool enabled { get => _system._emitting; set { _system.Advance(); _system._emitting = value; } }
		}

		readonly List<Particle> _particles = new List<Particle>();
		/// <summary>
		/// Every system is seeded with 0, so each one emits the same sequence of directions. Unity
		/// by default picks a new random seed for each system.
		/// </summary>
		readonly System.Random _rng = new System.Random(0);
		bool _playing = true, _emitting = true;
		float _last = float.NaN, _playTime, _toEmit;

		public float duration { get; set; } = 5f;
		public bool loop { get; set; } = true;
		public float emissionRate { get; set; } = 10f;
		public float startLifetime { get; set; } = 5f;
		public float startSpeed { get; set; } = 5f;
		public float startSize { get; set; } = 1f;
		public Color startColor { get; set; } = Color.white;
		public int maxParticles { get; set; } = 1000;

		public EmissionModule emission => new EmissionModule(this);
		public bool isPlaying { get { Advance(); return _playing; } }

		void Advance()
		{
			float now = Time.time;
			float dt = float.IsNaN(_last) ? 0f : now - _last;
			_last = now;
			if (dt <= 0f) return;
			for (int i = _particles.Count - 1; i >= 0; i--)
			{
				Particle p = _particles[i];
				p.lifetime -= dt;
				p.position += p.velocity * dt;
				if (p.lifetime <= 0f) _particles.RemoveAt(i);
				else _particles[i] = p;
			}
			if (!_playing) return;
			float run = loop ? dt : Math.Min(dt, duration - _playTime);
			_playTime += dt;
			if (_emitting && run > 0f)
			{
				_toEmit += emissionRate * run;
				EmitNow((int)_toEmit);
				_toEmit -= (int)_toEmit;
			}
			if (!loop && _playTime >= duration) _playing = false;
		}

		void EmitNow(int count)
		{
			for (int i = 0; i < count && _particles.Count < maxParticles; i++)
			{
				var dir = new Vector3((float)_rng.NextDouble() * 2f - 1f, (float)_rng.NextDouble() * 2f - 1f, (float)_rng.NextDouble() * 2f - 1f);
				_particles.Add(new Particle
				{
					position = transform.position, velocity = dir.normalized * startSpeed,
					startLifetime = startLifetime, lifetime = startLifetime, startColor = startColor, startSize = startSize
				});
			}
		}

		public void Play()
		{
			Advance();
			if (!_playing) _playTime = 0f;
			_playing = true;
		}

		public void Stop()
		{
			Advance();
			_playing = false;
		}

		public void Emit(int count)
		{
			Advance();
			EmitNow(count);
		}

		public int GetParticles(Particle[] particles)
		{
			Advance();
			int n = Math.Min(particles.Length, _particles.Count);
			_particles.CopyTo(0, particles, 0, n);
			return n;
		}

		public void SetParticles(Particle[] particles, int size)
		{
			Advance();
			_particles.Clear();
			for (int i = 0; i < size && i < particles.Length; i++)
				if (particles[i].lifetime > 0f) _particles.Add(particles[i]);
		}
	}

	public struct GradientColorKey
	{
		public Color color;
		public float time;

		public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
	}

	public struct GradientAlphaKey
	{
		public float alpha;
		public float time;

		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	// Colour and alpha keys over 0..1, blended linearly.
	public class Gradient
	{
		public GradientColorKey[] colorKeys { get; set; } = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		public GradientAlphaKey[] alphaKeys { get; set; } = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		/// <summary>
		/// The arrays passed in are kept as they are, and the properties hand back the same arrays,
		/// so later edits to their elements change this gradient. Unity copies the keys in and out.
		/// </summary>
		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		public Color Evaluate(float time)
		{
			Color c = Blend(colorKeys, k => k.time, k => k.color, time);
			c.a = Blend(alphaKeys, k => k.time, k => new Color(k.alpha, 0, 0), time).r;
			return c;
		}

		static Color Blend<T>(T[] keys, Func<T, float> at, Func<T, Color> value, float t)
		{
			if (keys.Length == 0) return Color.white;
			if (t <= at(keys[0])) return value(keys[0]);
			for (int i = 1; i < keys.Length; i++)
				if (t <= at(keys[i]))
					return Color.Lerp(value(keys[i - 1]), value(keys[i]), (t - at(keys[i - 1])) / (at(keys[i]) - at(keys[i - 1])));
			return value(keys[keys.Length - 1]);
		}
	}
}
