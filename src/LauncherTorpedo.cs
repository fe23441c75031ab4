/*
 * A launcher that plays the ship's torpedo sound for each muzzle shot.
 */
using UnityEngine;

public class LauncherTorpedo : Launcher
{
    protected override void PlayLaunchSound()
    {
        if (Ship)
            Ship.PlayTorpedoSound(Level);
    }
}
