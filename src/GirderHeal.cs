/*
 * A girder that each frame heals partly damaged attached units, at a rate that doubles per level,
 * and shows a looping heal effect until each unit is full.
 */
using UnityEngine;
using System.Collections.Generic;

public class GirderHeal : Girder
{
	float healRate;

	protected override void ConfigureFromLevel()
	{
		base.ConfigureFromLevel();
		mass = 5 + Level * 5;
		healRate = Mathf.Pow(2, Level) * 0.5f;
	}

	protected override void Update()
	{
		base.Update();

		List<Unit> attachedUnits = GetAttachedUnits();
		foreach (var unit in attachedUnits)
		{
			// Units at 0 health and units already at full health are skipped.
			if (0f < unit.Health && unit.Health < 1f)
			{
				// A unit gains healRate / DamageScale health per second, capped at 1. For example,
				// Level 2 gives healRate 2, so a unit with DamageScale 4 heals 0.5 per second.
				unit.Health = Mathf.Min(unit.Health + Time.deltaTime * healRate / unit.DamageScale, 1);

				if (unit.Health < 1)
				{
					unit.PlayHealEffect(loop: true, light: true);
				}
				else
				{
					unit.StopHealEffect();
				}
			}
		}
	}
}
