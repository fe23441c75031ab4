using System.Collections.Generic;
using UnityEngine;

public class AchievementDestroy : Achievement
{
	public bool nemesisOnly;
	public bool stunnedOnly;
	public bool plusTwoLevelOnly;
	public bool maxLevelOnly;
	public bool modulesIntactOnly;
	
	public Unit[] requiredUnits; // required player units

	[Tooltip("-1: no min")]
	public int requiredUnitMin = -1; // required player unit min

	[Tooltip("-1: no max")]
	public int requiredUnitMax = -1; // required player unit max

	protected override void Setup()
	{
		base.Setup();

		Global.Instance.OnEnemyDestroyed += OnEnemyDestroyed;
	}

	// this will always be called after both risk and nemesis calls
	public void OnEnemyDestroyed(AIShip aiShip, bool nemesis)
	{
		// Each flag turns into a requirement only when it is set; unset flags pass automatically.
		bool effectiveNemesis = !nemesisOnly || nemesis;
		bool stunned = !stunnedOnly || aiShip.IsStunned();
		bool plusTwo = !plusTwoLevelOnly || aiShip.Level == Global.Instance.playerShip.Level + 2;
		bool maxLevel = !maxLevelOnly || aiShip.Level == Global.Instance.levelCount;
		bool modulesIntact = !modulesIntactOnly || aiShip.startingModuleCount == aiShip.endingModuleCount;

		// check if player has required units connected
		bool hasUnits = true;
		if(requiredUnits != null && requiredUnits.Length > 0)
		{
			// get our player's units
			List<Unit> units = Global.Instance.playerShip.GetUnits(true);
			int numFound = 0;
			foreach(Unit unit in units)
			{
				foreach(Unit requiredUnit in requiredUnits)
				{
					// Matched by serializedName; each player unit counts at most once, even when
					// several required entries match it.
					if(unit.serializedName == requiredUnit.serializedName)
					{
						++numFound;
						break;
					}
				}
			}

			// check against minimums and maximums
			if(requiredUnitMin >= 0 && requiredUnitMin > numFound)
			{
				hasUnits = false;
			}
			if(requiredUnitMax >= 0 && requiredUnitMax < numFound)
			{
				hasUnits = false;
			}
		}

		if(effectiveNemesis && stunned && plusTwo && maxLevel && modulesIntact && hasUnits)
		{
			IncrementCount();
		}
	}
}
