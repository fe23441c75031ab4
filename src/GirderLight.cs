/*
 * A girder with half the normal damage scale and half the normal mass.
 */
using UnityEngine;

public class GirderLight : Girder
{
	protected override void ConfigureFromLevel()
	{
		base.ConfigureFromLevel();
		damageScale *= 0.5f;
		mass *= 0.5f;
	}
}
