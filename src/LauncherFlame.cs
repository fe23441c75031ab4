/*
 * A spray launcher that plays the ship's flame sound instead of the spray sound.
 */
using UnityEngine;

public class LauncherFlame : LauncherSpray
{
    protected override void PlayLaunchSound()
    {
        if (Ship)
            Ship.PlayFlameSound(Level);
    }
}
