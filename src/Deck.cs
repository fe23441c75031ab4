/*
 * A girder variant whose damage scale grows tenfold per level step and whose mass comes from an
 * Inspector-set value.
 */
using UnityEngine;

public class Deck : Girder
{
	public float massOverride = 1f;

	protected override void ConfigureFromLevel()
	{
		base.ConfigureFromLevel();
		damageScale *= 10 * (Level + 1);
		mass = massOverride;
	}
}
