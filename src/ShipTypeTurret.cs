/*
 * Base for turret builds. SetupTurretLaunchers runs after a subclass has placed its units and sets
 * every Launcher on the cluster to this class's lifespan multiplier.
 */
using UnityEngine;
using System.Collections.Generic;


public class ShipTypeTurret : ShipType
{
	public float projectileLifespanMultiplier = 2f;

    protected void SetupTurretLaunchers()
    {
        List<Unit> units = cluster.GetUnits(false);
        foreach(Unit unit in units)
        {
            Launcher launcher = unit.GetComponent<Launcher>();
            if(launcher)
            {
                launcher.projectileLifespanMultiplier = projectileLifespanMultiplier;
            }
        }
    }
}
