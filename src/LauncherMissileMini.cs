/*
 * Turns each missile launch into a timed burst by running the base missile Launch repeatedly from
 * a coroutine. With 3 projectiles and a 0.2 s delay, shots leave at 0, 0.2 and 0.4 s and the burst
 * ends at 0.6 s.
 */
using UnityEngine;
using System.Collections;

public class LauncherMissileMini : LauncherMissile
{
    public int projectilesInBurst = 3;
    public float delayBetweenProjectiles = 0.2f;
    
    private IEnumerator burst;


    protected override void Launch()
    {
        burst = LaunchBurst();
        StartCoroutine(burst);
    }

    IEnumerator LaunchBurst()
    {
        for (int i = 0; i < projectilesInBurst; i++ )
        {
            base.Launch();
            // Undoes the true that base.Launch sets, so resetCooldown stays false until the whole
            // burst is out.
            resetCooldown = false;
            yield return new WaitForSeconds(delayBetweenProjectiles);
        }
        resetCooldown = true;

        DelayShipMovement();
    }


    protected override void OnDisable()
    {
        base.OnDisable();

        if (burst != null) {
            // Stops a burst in progress when the launcher is disabled.
            StopCoroutine(burst);
        }
    }
}
