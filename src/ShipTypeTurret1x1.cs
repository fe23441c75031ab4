using UnityEngine;

// "1x1 turret": a single launcher in the middle
public class ShipTypeTurret1x1 : ShipTypeTurret
{
    public override void Build()
    {
        ShipConfig shipConfig = GetComponent<ShipConfig>();

        // A single drop at column 0, so the turret's one launcher sits on the centerline.
        AddUnitDrop(shipConfig.PickLauncher(), PickLevel(), IntVector2.up, 0);

        SetupTurretLaunchers();
    }
}
