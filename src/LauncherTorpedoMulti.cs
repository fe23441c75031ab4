/*
 * A torpedo launcher with three muzzles, Muzzle0 to Muzzle2, and a matching three-slot sight array
 * for them.
 */
using UnityEngine;

public class LauncherTorpedoMulti : LauncherTorpedo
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
