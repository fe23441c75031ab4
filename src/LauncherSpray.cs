/*
 * A launcher that also shows continuous muzzle particles while Space is held. Awake turns their
 * emission off, and Update switches emission and the firing animation on key press and release.
 * The spray sound plays every frame the key is held, and an empty PlayLaunchAnim leaves out
 * recoil.
 */
using UnityEngine;

public class LauncherSpray : Launcher
{
    public GameObject muzzleEffectParent;

    private bool fire;
    private ParticleSystem[] muzzleEffects;


    protected override void Awake()
    {
        base.Awake();

        // Collects every particle system under muzzleEffectParent, which must be assigned.
        muzzleEffects = muzzleEffectParent.GetComponentsInChildren<ParticleSystem>();

        foreach (ParticleSystem particle in muzzleEffects)
            particle.enableEmission = false;
    }

    protected override void Update()
    {
        base.Update();

        if (Cluster == null)
            return;

        bool fireOld = fire;
        fire = Cluster.keys[KeyCode.Space];

        if (fireOld != fire)
        {
            animator.SetTrigger(fire ? "StartFiring" : "StopFiring");

            foreach (ParticleSystem particle in muzzleEffects)
                particle.enableEmission = fire;
        }

        if (fire)
            PlayLaunchSound();
    }

    #region Override Launcher

    protected override void PlayLaunchSound()
    {
        if (Ship)
            Ship.PlaySpraySound(Level);
    }

    protected override void PlayLaunchAnim()
    {
        // Override to disable recoil
    }

    #endregion
}
