/*
 * Emits bursts ("clusters") of particles from a source transform. After a short delay, it bends
 * each cluster's velocities toward that cluster's target and recolors the cluster along a
 * gradient. Fire emits a fixed number of particles and records a cluster. Each frame, Update reads
 * all live particles into one shared buffer, treats cluster c as owning the slice starting at c *
 * numOfParticlesPerCluster, and writes the buffer back. Clusters are dropped from the front of the
 * list once the live count no longer covers them, so the oldest cluster is taken to die first.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnParticlesTowardsTransform : MonoBehaviour
{
	public ParticleSystem specialTilesParticleSystem;
	public Gradient[] gradients;

	private ParticleSystem.Particle [] _particles;

	public float changeDirForce = 30.0f;
	public float suckingDelay = 0.1f;
	public int numOfParticlesPerCluster = 20;
	public int maxNumOfClusters = 5;

	private class ParticlesCluster
	{
		public Vector3 [] originalVelocities;
		public bool justFired;
		public Transform target;
		public Gradient gradient;

		/// <summary>
		/// float.MaxValue keeps Update from steering until Fire sets a real start time.
		/// </summary>
		public float startSuckingEffectTime = float.MaxValue;
	}

	private List < ParticlesCluster > clusters = new List < ParticlesCluster > ();

	void Awake()
	{
		// The buffer holds the most particles all clusters together can have, and it must exist
		// before the first Update reads into it.
		_particles = new ParticleSystem.Particle[numOfParticlesPerCluster * maxNumOfClusters];
	}

	public void Fire(TileColor tileColor, Transform source, Transform target)
	{
		// Extra fires past the cluster limit are ignored, which keeps emissions within the buffer
		// size.
		if (clusters.Count >= maxNumOfClusters)
			return;

		specialTilesParticleSystem.transform.position = source.position;
	    specialTilesParticleSystem.Emit(numOfParticlesPerCluster);

		var cluster = new ParticlesCluster();
		// The color's integer value indexes gradients directly, so gradients needs an entry for
		// every color passed in.
		int rnd = (int)tileColor;
		cluster.gradient = gradients[rnd];
		cluster.startSuckingEffectTime = Time.time + suckingDelay;
		cluster.justFired = true;
		cluster.target = target;
		cluster.originalVelocities = new Vector3[numOfParticlesPerCluster];
		clusters.Add(cluster);
	}

	void Update()
	{
		int numOfParticles = specialTilesParticleSystem.GetParticles(_particles);

		//Remove clusters if needed
		int numOfClusters = numOfParticles / numOfParticlesPerCluster;
		while (clusters.Count > numOfClusters)
		{
			clusters.RemoveAt(0);
		}

		if (numOfParticles == 0)
			return;

		//Handle sucking effect
		for (int c = 0; c < clusters.Count; ++c)
		{
			var cluster = clusters[c];

			if (Time.time > cluster.startSuckingEffectTime)
			{
				ParticleSystem.Particle chosenParticle = _particles[0 + c * numOfParticlesPerCluster];
				// factor is the share of lifetime elapsed since the delay, read from the cluster's
				// first particle. With startLifetime 1.1, remaining 0.6 and delay 0.1, it is
				// (1.1-0.6-0.1)/1.0 = 0.4.
				float factor = (chosenParticle.startLifetime - chosenParticle.lifetime - suckingDelay) / (chosenParticle.startLifetime - suckingDelay);
				
				if (factor < 0.0f)
					factor = 0.0f;
				
				Color newColor = cluster.gradient.Evaluate(1.0f - factor);
				
				for (int i = 0; i < numOfParticlesPerCluster; ++i)
				{
					int trueIdx = i + c * numOfParticlesPerCluster;
					ParticleSystem.Particle p = _particles[trueIdx];
					p.startColor = newColor;
					
					// The first pass after the delay only records velocities as the blend base.
					// Later passes mix that base with a pull toward the target, weighted by
					// factor.
					if (cluster.justFired)
						cluster.originalVelocities[i] = p.velocity;
					else
					{
						Vector3 toTargetDir = cluster.target.position - p.position;
						toTargetDir.Normalize();
						p.velocity = (cluster.originalVelocities[i] * (1.0f - factor)) + (toTargetDir * changeDirForce * factor);
						_particles[trueIdx] = p;
					}
				}
				
				if (cluster.justFired)
					cluster.justFired = false;

			}
		}
	    

	    specialTilesParticleSystem.SetParticles(_particles, numOfParticles);
	}
}
