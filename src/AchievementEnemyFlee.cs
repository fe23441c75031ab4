/*
 * Counts each enemy that flees, reported by the Global event, toward the target.
 */
using UnityEngine;

public class AchievementEnemyFlee : Achievement
{
	protected override void Setup()
	{
		base.Setup();

		Global.Instance.OnEnemyFled += OnEnemyFled;
	}

	public void OnEnemyFled()
	{
		IncrementCount();
	}
}
