using UnityEngine;

public class ShipTypeFlipper : ShipTypeMirrored
{
	// not mirrored by design: only use 1 cap
	// and two units are added separately to the sides
	// for flipper ships, they're sort of reversed three-eyed ships
	public override void Build()
	{
		ShipConfig shipConfig = GetComponent<ShipConfig>();

		// Flip with mirror sends mirrored girders out the opposite face instead of the same face
		// at the mirrored position.
		AddGirders(shipConfig, 1, true, true);

		Unit unit = PickUnit(shipConfig);

		// use length instead of width
		// to match up with Three-Eyed ships
		bool wide = IsWide();
		if(wide)
		{
			// Each side gets its own level roll, so the pair can differ in level even though the
			// prefab matches.
			AddUnitDrop(unit, PickLevel(), IntVector2.up, 0);
			AddUnitDrop(unit, PickLevel(), IntVector2.down, 0);
		}
		else
		{
			AddUnitDrop(unit, PickLevel(), IntVector2.right, 0);
			AddUnitDrop(unit, PickLevel(), IntVector2.left, 0);
		}

		// add the rest of the launchers and thrusters
		AddLaunchersAndThrusters(shipConfig, true);
	}

	private Unit PickUnit(ShipConfig shipConfig)
	{
		// One prefab is chosen for both side drops, so the two side units always match in type.
		return (Random.value > 0.5f ? shipConfig.PickLauncher() : shipConfig.PickThruster());
	}
}
