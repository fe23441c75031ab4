/*
 * Drops one launcher from above and one from below at column 0, each at its own picked level.
 */
using UnityEngine;

public class ShipTypeTurret1x1Double : ShipTypeTurret
{
    public override void Build()
    {
        ShipConfig shipConfig = GetComponent<ShipConfig>();

        AddUnitDrop(shipConfig.PickLauncher(), PickLevel(), IntVector2.up, 0);
        AddUnitDrop(shipConfig.PickLauncher(), PickLevel(), IntVector2.down, 0);

        SetupTurretLaunchers();
    }
}
