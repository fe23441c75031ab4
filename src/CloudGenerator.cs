/*
 * Treats a particle cloud as an asteroid: on wake it tints all child particle systems with one
 * colour picked from cloudColors and starts a looping sound tied to its transform. Die and Discard
 * both move the particle parent out from under this object before stopping emission. That lets
 * particles already emitted outlive it, and its sounds end with it.
 */
using UnityEngine;

public class CloudGenerator : Asteroid, ISpawnObject
{
    public Transform particleSystemParent;
    public Color[] cloudColors;
    private ParticleSystem[] particleSystems;

    protected override void Awake() 
    {
        base.Awake();
        
        particleSystems = particleSystemParent.GetComponentsInChildren<ParticleSystem>();

        if (cloudColors.Length > 0)
        {
            var color = cloudColors[Random.Range(0, cloudColors.Length)];
            foreach(var ps in particleSystems)
                ps.startColor = color;
        }

        MasterAudio.PlaySound3DFollowTransform("CloudGeneratorLoop", transform);
    }

    public override void Die(Cluster culprit, bool silent = true)
    {
        var parent = transform.parent;
        // Reparented to this object's own parent so the particles are not destroyed with it.
        particleSystemParent.transform.parent = parent;
        StopParticles();
        MasterAudio.StopAllSoundsOfTransform(transform);
        base.Die(culprit, silent);
    }


    protected void StopParticles()
    {
        foreach (var ps in particleSystems)
            ps.Stop();
    }

    /// <summary>
    /// Only stops emission; the object and its sound stay alive.
    /// </summary>
    public void Deactivate()
    {
        StopParticles();
    }

    public void Discard()
    {
        var parent = transform.parent;
        particleSystemParent.transform.parent = parent;
        StopParticles();
        MasterAudio.StopAllSoundsOfTransform(transform);
        Destroy(gameObject);
    }
}
