/*
 * A heart that reports having weapons but creates no muzzles, so its Launch returns at once.
 */
using UnityEngine;

public class Heart3x3 : Heart
{
	public override bool HasWeapons()
	{
		return true;
	}
}
