/*
 * Counts each missile destroyed, reported by the Global event, toward the target.
 */
using UnityEngine;

public class AchievementDestroyMissile : Achievement
{
	protected override void Setup()
	{
		base.Setup();

		Global.Instance.OnMissileDestroyed += OnMissileDestroyed;
	}

	public void OnMissileDestroyed()
	{
		IncrementCount();
	}
}
