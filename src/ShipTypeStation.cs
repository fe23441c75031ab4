/*
 * Builds a station: a deck pair on one randomly chosen axis, girders dropped twice each, then
 * launcher pairs scattered over the edges with a quarter chance per slot.
 */
using UnityEngine;

public class ShipTypeStation : ShipTypeMirrored
{
	public Unit[] deckPrefabs;

	public override void Build()
	{
		ShipConfig shipConfig = GetComponent<ShipConfig>();

		// deck
		Unit unit = deckPrefabs[Random.Range(0, deckPrefabs.Length)];

		// The deck uses cluster.Level directly instead of PickLevel, so the unit level ranges
		// don't apply to it.
		if(Random.value < 0.5f)
		{
			AddUnitDrop(unit, cluster.Level, IntVector2.right, 0);
			AddUnitDrop(unit, cluster.Level, IntVector2.left, 0);
		}
		else
		{
			AddUnitDrop(unit, cluster.Level, IntVector2.up, 0);
			AddUnitDrop(unit, cluster.Level, IntVector2.down, 0);
		}

		// girders
		AddGirders(shipConfig, 2, false, true);

		// launchers
		for(int i = 1; i <= cluster.MaxX; ++i)
		{
			// Each column rolls separately for up and down, and a launcher and level are picked
			// even when the roll fails. A hit mirrors columns i and -i with the same direction.
			unit = shipConfig.PickLauncher();
			int level = PickLevel();
			float r = Random.value;
			if(r < 0.25f)
			{
				AddUnitDrop(unit, level, IntVector2.up, i);
				AddUnitDrop(unit, level, IntVector2.up, -i);
			}

			unit = shipConfig.PickLauncher();
			level = PickLevel();
			r = Random.value;
			if(r < 0.25f)
			{
				AddUnitDrop(unit, level, IntVector2.down, i);
				AddUnitDrop(unit, level, IntVector2.down, -i);
			}
		}

		// Rows span the full Y range, including 0, and each hit is dropped from both right and
		// left at the same row.
		for(int i = cluster.MinY; i <= cluster.MaxY; ++i)
		{
			unit = shipConfig.PickLauncher();
			int level = PickLevel();
			float r = Random.value;
			if(r < 0.25f)
			{
				AddUnitDrop(unit, level, IntVector2.right, i);
				AddUnitDrop(unit, level, IntVector2.left, i);
			}
		}
	}
}
