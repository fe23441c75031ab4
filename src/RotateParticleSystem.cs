/*
 * Each frame sets the particle start rotation to localRotation minus the parent's z rotation,
 * converted to radians, so that new particles are not turned with the parent.
 */
using UnityEngine;

public class RotateParticleSystem : MonoBehaviour {
    public float localRotation;

    private void Update() {
        ParticleSystem particleSystem = GetComponent<ParticleSystem>();
        particleSystem.startRotation = (localRotation - transform.parent.rotation.eulerAngles.z) * Mathf.Deg2Rad;
    }
}
