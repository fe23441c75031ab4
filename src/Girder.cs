/*
 * A base girder unit: while attached to a non-debris cluster it plays a rotate animation at a
 * random speed, and it derives damage scale and mass from its level and length.
 */
using UnityEngine;

public class Girder : Unit
{
	public float rotateAnimSpeedMin = 1f;
	public float rotateAnimSpeedMax = 5f;

	public override UnitType GetUnitType()
	{
		return UnitType.Girder;
	}

	protected override void OnAttach()
	{
		base.OnAttach();

		if (animator && !cluster.IsDebrisCluster())
		{
			animator.SetBool("Rotate", true);
			animator.speed = Random.Range(rotateAnimSpeedMin, rotateAnimSpeedMax);
		}
	}

	protected override void OnDetach()
	{
		base.OnDetach();

		if (animator)
		{
			animator.SetBool("Rotate", false);
			animator.speed = 1f;
		}
	}

	protected override void ConfigureFromLevel()
	{
		base.ConfigureFromLevel();
		damageScale *= 2f;

		int levelMass;
		// Levels at or beyond the global level count all use a mass factor of 5.
		if (Level < Global.Instance.levelCount)
		{
			levelMass = Level + 1;
		}
		else
		{
			levelMass = 5;
		}

		// Integer division, so the divisor steps up every three levels. For example, Level 4 gives
		// levelMass 5 and divisor 2, so a girder of length 3 gets mass 5 * 3 / 2 = 7.5.
		int divisor = Level / 3 + 1;
		mass = (float)levelMass * (float)length / divisor;
	}
}
