/*
 * Drops three launchers from above at columns -1, 0 and 1, then applies the turret lifespan
 * multiplier to all launchers.
 */
using UnityEngine;

public class ShipTypeTurret3x3 : ShipTypeTurret
{
    public override void Build()
    {
        ShipConfig shipConfig = GetComponent<ShipConfig>();

        AddUnitDrop(shipConfig.PickLauncher(), PickLevel(), IntVector2.up, 0);
        AddUnitDrop(shipConfig.PickLauncher(), PickLevel(), IntVector2.up, -1);
        AddUnitDrop(shipConfig.PickLauncher(), PickLevel(), IntVector2.up, 1);

        SetupTurretLaunchers();
    }
}
