/*
 * A launcher with three muzzles, Muzzle0 to Muzzle2, and a matching three-slot sight array, so
 * each shot fires three projectiles.
 */
using UnityEngine;

public class LauncherMulti : Launcher
{
    protected override void CreateMuzzles()
    {
        muzzles = new Transform[3];
        muzzles[0] = transform.FindChild("Muzzle0");
        muzzles[1] = transform.FindChild("Muzzle1");
        muzzles[2] = transform.FindChild("Muzzle2");

        sights = new GameObject[3];
    }
}
