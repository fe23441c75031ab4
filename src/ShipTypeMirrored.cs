using System.Collections.Generic;
using UnityEngine;

public class ShipTypeMirrored : ShipType
{
	public int unitCountMin = 1;

	public int unitCountMax = 3;

	public int unitCountFixed = -1;

	public float unitCountBias;

	// this ship type adds girders symmetrically on the short side
	// for instance, wide ship will only add girders on the north/south transects
	public override void Build()
	{
		ShipConfig shipConfig = GetComponent<ShipConfig>();
		// place girders to form the skeleton of the ship first

		AddGirders(shipConfig, 1, false, true);

		// wings
		if(IsWide())
		{
			AddWingCaps(shipConfig);
		}

		// fill out the edges
		// north/south edges
		AddUnitDrop(shipConfig.PickLauncher(), PickLevel(), IntVector2.up, 0);
		AddUnitDrop(shipConfig.PickThruster(), PickLevel(), IntVector2.down, 0);

		// east/west edges, if the ship is long
		if(!IsWide() && cluster.Level > 1 && Random.value < 0.75f)
		{
			AddUnitDrop(shipConfig.PickLauncher(), PickLevel(), IntVector2.right, 0);
			AddUnitDrop(shipConfig.PickLauncher(), PickLevel(), IntVector2.left, 0);
		}
		
		// add the rest of the launchers and thrusters
		AddLaunchersAndThrusters(shipConfig);
	}

	protected virtual void AddGirders(ShipConfig shipConfig, int dropCount = 1, bool flip = false, bool mirror = true)
	{
		// add at least a min and max count
		// scale with level a bit as well
		int min = Mathf.Max(cluster.Level + unitCountMin, 0);
		int max = Mathf.Max(cluster.Level + unitCountMax, 0);
		int count = PickNumberInRange(min, max, unitCountBias);

		// A non-negative fixed count skips the random pick, but level scaling and doubling still
		// apply afterwards.
		if(unitCountFixed >= 0)
		{
			count = unitCountFixed;
		}

		if(!mirror)
		{
			// count will determine who many rows to add
			// so double it because there it not top/bottom symmetry in this case
			count *= 2;
		}

		// every three levels, double size
		count *= 1 + (cluster.Level / 3);

		// build a list of girders to create
		List<GirderData> girders = new List<GirderData>();

		if(cluster.Level < Global.Instance.levelCount)
		{
			// at least upgrade girders for the current stage should be added
			int stageCount = Mathf.Max(0, cluster.Level - Global.Instance.Stage);
			for(int i=0;i<stageCount;++i)
			{
				var gd = new GirderData();
				gd.prefab = Global.Instance.refs.upgradeGirderPrefabs[Random.Range(0, Global.Instance.refs.upgradeGirderPrefabs.Length)];
				girders.Add(gd);
				count -= gd.prefab.length;
			}
		}

		// now add the random girders needed to reach the count
		for(int n=0;n<count;)
		{
			var gd = new GirderData();
			gd.prefab = shipConfig.PickGirder(-1);
			girders.Add(gd);
			n += gd.prefab.length;
		}

		// now, add them all in a random order
		while(girders.Count > 0)
		{
			// pick random index and remove
			int index = Random.Range(0, girders.Count);
			var gd = girders[index];
			girders.RemoveAt(index);

			Unit unit = gd.prefab;

			// pick level
			int level = PickLevel();

			int pos;
			IntVector2 dir;

			// pick direction
			if(Random.value < 0.5f)
			{
				dir = (Random.value < 0.5f ? IntVector2.up : IntVector2.down);
				pos = Random.Range(cluster.MinX, cluster.MaxX + 1);

				for(int n = 0; n < dropCount; n++)
				{
					AddUnitDrop(unit, level, dir, pos);
				}

				if(mirror)
				{
					// mirror to opposite side, but not exactly on the ship's midpoint
					if(pos != 0 || flip)
					{
						if(flip)
						{
							dir = -dir;
						}
						for(int n = 0; n < dropCount; n++)
						{
							AddUnitDrop(unit, level, dir, -pos);
						}
					}
				}
			}
			else
			{
				dir = (Random.value < 0.5f ? IntVector2.right : IntVector2.left);
				pos = Random.Range(cluster.MinY, cluster.MaxY + 1);

				for(int n = 0; n < dropCount; n++)
				{
					AddUnitDrop(unit, level, dir, pos);
				}

				if(mirror)
				{
					// In the horizontal branch, mirroring always uses the opposite direction; flip
					// also negates the row.
					if(flip)
					{
						pos = -pos;
					}
					for(int n = 0; n < dropCount; n++)
					{
						AddUnitDrop(unit, level, -dir, pos);
					}
				}
			}
		}
	}

	protected virtual void AddWingCaps(ShipConfig shipConfig)
	{
		// only add wingcaps if ship is wide
		// and only for some ships
		if(cluster.Level > 1 && Random.value < 0.75f)
		{
			// Searches outward from row 0 until some row at MaxX is occupied. This never ends if
			// column MaxX is empty at every row.
			for(int i=0;;++i)
			{
				int y = 0;
				bool found = false;
				if(cluster.ReadGrid(new IntVector2(cluster.MaxX, i)) != null)
				{
					y = i;
					found = true;
				}
				else if(cluster.ReadGrid(new IntVector2(cluster.MaxX, -i)) != null)
				{
					y = -i;
					found = true;
				}

				if(found)
				{
					int level = PickLevel();
					Unit prefab = shipConfig.PickCap();
					// Both caps share one prefab and level and use the same row, keeping the wings
					// symmetric.
					AddUnitDrop(prefab, level, IntVector2.right, y);
					AddUnitDrop(prefab, level, IntVector2.left, y);
					break;
				}
			}
		}
	}

	protected virtual void AddLaunchersAndThrusters(ShipConfig shipConfig, bool flip = false)
	{
		bool wide = IsWide();
		List<int> spots = new List<int>();
		List<int> spotsBelowMidline = new List<int>();
		if(wide)
		{
			// Wide ships use positive columns and mirror them to -s; tall ships use rows above and
			// below 0 separately.
			for(int i=1;i<=cluster.MaxX;++i)
			{
				if(Random.value < 0.5f)
				{
					spots.Add(i);
				}
				if(Random.value < 0.5f)
				{
					spotsBelowMidline.Add(i);
				}
			}
		}
		else
		{
			for(int i=1;i<=cluster.MaxY;++i)
			{
				if(Random.value < 0.5f)
				{
					spots.Add(i);
				}
			}

			for(int i=cluster.MinY; i <= -1; ++i)
			{
				if(Random.value < 0.5f)
				{
					spotsBelowMidline.Add(i);
				}
			}
		}

		// result is number of units in a single column out on each wing
		int total = spots.Count + spotsBelowMidline.Count;

		// prevent sum of percentages from exceeding 1:
		// remove from thruster percentage if needed
		if(shipConfig.thrusterPercentageMin + shipConfig.launcherPercentageMin > 1f)
		{
			// This writes into the shared ShipConfig, so the reduced minimum stays in effect for
			// later calls.
			shipConfig.thrusterPercentageMin = 1f - shipConfig.launcherPercentageMin;
		}

		// Example: 0.3 of 7 spots truncates to 2.
		int numThrusters = (int)(shipConfig.thrusterPercentageMin * total);
		int numLaunchers = (int)(shipConfig.launcherPercentageMin * total);

		// clamp to minimums
		numThrusters = Mathf.Max(numThrusters, shipConfig.thrusterCountMin);
		numLaunchers = Mathf.Max(numLaunchers, shipConfig.launcherCountMin);

		// clamp if we don't have enough slots
		{
			int antiInfLoopCount = 0; // prevent inf loops by adding some randomness to how we subtract
			while(numThrusters + numLaunchers > total)
			{
				if(antiInfLoopCount % 2 == 0)
				{
					--numThrusters;
				}
				else
				{
					--numLaunchers;
				}
				++antiInfLoopCount;
			}
		}

		// build a list of units to drop out of the thruster/launcher percentages
		List<Unit> units = new List<Unit>();
		for(int i = 0; i < numThrusters; ++i)
		{
			units.Add(shipConfig.PickThruster());
		}
		for(int i = 0; i < numLaunchers; ++i)
		{
			units.Add(shipConfig.PickLauncher());
		}

		// fill out any remaining slots with a 50/50
		while(units.Count < total)
		{
			if(Random.value < 0.5f)
			{
				units.Add(shipConfig.PickThruster());
			}
			else
			{
				units.Add(shipConfig.PickLauncher());
			}
		}

		// refill spots list
		// randomly add above or below midline on alternating maps
		foreach(int s in spots)
		{
			// pick a unit and remove
			int index = Random.Range(0, units.Count);
			// Units are drawn without replacement; units holds exactly total entries, so both spot
			// loops together use them all.
			Unit u = units[index];
			units.RemoveAt(index);

			// pick level
			int level = PickLevel();

			if(wide)
			{
				IntVector2 direction = IntVector2.up;
				AddUnitDrop(u, level, direction, s);
				if(flip)
				{
					direction = -direction;
				}
				AddUnitDrop(u, level, direction, -s);
			}
			else
			{
				int pos = s;
				AddUnitDrop(u, level, IntVector2.right, pos);
				if(flip)
				{
					pos = -pos;
				}
				AddUnitDrop(u, level, IntVector2.left, pos);
			}
		}

		// refill spots list
		// this time, add below midline on alternating maps
		foreach(int s in spotsBelowMidline)
		{
			// pick a unit and remove
			int index = Random.Range(0, units.Count);
			Unit u = units[index];
			units.RemoveAt(index);

			// pick level
			int level = PickLevel();

			if(wide)
			{
				IntVector2 direction = IntVector2.down;
				AddUnitDrop(u, level, direction, s);
				if(flip)
				{
					direction = -direction;
				}
				AddUnitDrop(u, level, direction, -s);
			}
			else
			{
				int pos = s;
				AddUnitDrop(u, level, IntVector2.right, pos);
				if(flip)
				{
					pos = -pos;
				}
				AddUnitDrop(u, level, IntVector2.left, pos);
			}
		}
	}

	protected bool IsWide()
	{
		// We consider a ship "wide" if its width is greater or equal to its height. Otherwise, it is "tall".
		int width = cluster.MaxX - cluster.MinX;
		int height = cluster.MaxY - cluster.MinY;
		// Ties count as wide, so a square cluster takes the wide layouts.
		return width >= height;
	}

	protected struct GirderData
	{
		public Unit prefab;
	}
}
