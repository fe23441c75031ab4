/*
 * Fires mines from a single muzzle and drives the animator's Loading flag so the reload animation
 * ends as the cooldown does; sightAllowed is cleared after the base Start.
 */
using UnityEngine;

public class LauncherMine : Launcher
{
    public AnimationClip loadAnimation;

    protected override void Start()
    {
        base.Start();

        sightAllowed = false;
    }

    protected override void OnAttach()
    {
        base.OnAttach();

        if (IsPlayerShipUnit() && animator)
            animator.SetBool("Loading", true);
    }

    protected override void Update()
    {
        base.Update();

        // Loading is raised once the remaining cooldown fits inside the clip. With a 0.5 s clip
        // and a 2 s cooldown, it starts with 0.5 s left.
        if (animator && cooldown > 0 && cooldown <= loadAnimation.length && !animator.GetBool("Loading"))
            animator.SetBool("Loading", true);
    }

    protected override void PlayLaunchAnim()
    {
        if (animator)
        {
            animator.SetTrigger("Fire");
            animator.SetBool("Loading", false);
        }
    }

    protected override void PlayLaunchSound()
    {
        if (Ship)
            Ship.PlayMineSound(Level);
    }
}
