/*
 * A heart with four muzzles found by child name, which fire in the four grid directions.
 */
using UnityEngine;

public class HeartPeacekeeper : Heart
{
	protected override void CreateMuzzles()
	{
		base.CreateMuzzles();

		// The names must match those CanLauncherFire maps; a child that is not found leaves a null
		// entry.
		muzzles = new Transform[4];
		muzzles[0] = transform.FindChild("Muzzle0");
		muzzles[1] = transform.FindChild("Muzzle1");
		muzzles[2] = transform.FindChild("Muzzle2");
		muzzles[3] = transform.FindChild("Muzzle3");
	}

	public override bool HasWeapons()
	{
		return true;
	}
}
