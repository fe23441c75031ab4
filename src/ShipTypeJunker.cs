/*
 * Builds a ship with unmirrored girders, then adds a launcher from above and a thruster from below
 * for every column from MinX to MaxX.
 */
using UnityEngine;

// same as basic, but with more columns
public class ShipTypeJunker : ShipTypeMirrored
{
    public override void Build()
    {
        ShipConfig shipConfig = GetComponent<ShipConfig>();

        AddGirders(shipConfig, 1, true, false);

        for(int i = cluster.MinX; i <= cluster.MaxX; ++i)
        {
            // add columns
            AddUnitDrop(shipConfig.PickLauncher(), PickLevel(), IntVector2.up, i);
            AddUnitDrop(shipConfig.PickThruster(), PickLevel(), IntVector2.down, i);
        }
    }
}
