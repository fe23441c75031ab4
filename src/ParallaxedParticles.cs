/*
 * While enabled, shifts this object's live particles back by each player movement delta that
 * Global reports.
 */
using UnityEngine;

public class ParallaxedParticles : MonoBehaviour {

	void OnEnable() {
		if (Global.Instance) {
			Global.Instance.OnPlayerMove += Moved;
		}
	}
	
	void OnDisable() {
		if (Global.Instance) {
			Global.Instance.OnPlayerMove -= Moved;
		}
	}
	
	void Moved(Vector3 delta) {
		// Only world-space systems are shifted; local-space particles are left unchanged.
		if (particleSystem && particleSystem.simulationSpace == ParticleSystemSimulationSpace.World) {
			ParticleSystem.Particle[] allParticles = new ParticleSystem.Particle[particleSystem.particleCount];
			int count = particleSystem.GetParticles(allParticles);
			
			for (int i = 0; i < count; i++) {
				allParticles[i].position -= delta;
			}
			
			particleSystem.SetParticles(allParticles, count);
		}
	}
}
