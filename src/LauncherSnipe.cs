/*
 * A launcher whose projectiles fly twice as fast, which also doubles the range GetRange reports.
 */
using UnityEngine;

public class LauncherSnipe : Launcher
{
    protected override void ConfigureFromLevel()
    {
        base.ConfigureFromLevel();

        projectileSpeedMultiplier = 2;
    }
}
