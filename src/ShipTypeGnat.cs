using UnityEngine;

// gnat is very small: only two units
// as an inverse Flipper. weaker than the Flipper
public class ShipTypeGnat : ShipType
{
	public override void Build()
	{
		ShipConfig shipConfig = GetComponent<ShipConfig>();

		// Launcher goes up, thruster down; the cap prefab and level are shared so the left and
		// right caps match.
		AddUnitDrop(shipConfig.PickLauncher(), PickLevel(), IntVector2.up, 0);
		AddUnitDrop(shipConfig.PickThruster(), PickLevel(), IntVector2.down, 0);

		int capLevel = PickLevel();
		Unit capUnit = shipConfig.PickCap();
		AddUnitDrop(capUnit, capLevel, IntVector2.right, 0);
		AddUnitDrop(capUnit, capLevel, IntVector2.left, 0);
	}
}
