/*
 * Destroys its GameObject once every particle system found under it at Start has finished or been
 * destroyed; with none found, this happens on the first Update.
 */
using UnityEngine;

public class ParticleSystemAutoDestroy : MonoBehaviour {
	private ParticleSystem[] particleSystems;
	
	void Start() {
		particleSystems = GetComponentsInChildren<ParticleSystem>();
	} 
		
	void Update() 	{
		bool shouldDie = true;
		foreach (ParticleSystem ps in particleSystems) {
			bool finished = ps == null || !ps.IsAlive() || (ps.playOnAwake && ps.isStopped);
			if (!finished) {
				shouldDie = false;
			}
		}
		if (shouldDie) {
			Destroy(gameObject);
		}
	}
}
