/*
 * Counts stage events that meet the stage, upgrade and destroyed-enemy conditions. Setup
 * subscribes to both stage change and stage completion, and the onComplete match in Check decides
 * which of the two events can count.
 */
using UnityEngine;

public class AchievementStage : Achievement
{
	public int targetStage;
	public bool onComplete;
	public int requiredUpgradeUnits;

	[Tooltip("-1: no min")]
	public int minDestroyed = -1;

	[Tooltip("-1: no max")]
	public int maxDestroyed = -1;

	protected override void Setup()
	{
		base.Setup();

		Global.Instance.OnStageChange += OnStageChange;
		Global.Instance.OnStageComplete += OnStageComplete;
	}

	public void OnStageChange(int stage)
	{
		if(Check(false))
		{
			IncrementCount();
		}
	}

	public void OnStageComplete(int stage)
	{
		if(Check(true))
		{
			IncrementCount();
		}
	}

	private bool Check(bool stageComplete)
	{
		// Any stage at or beyond targetStage matches, so later stage events count as well.
		bool stageMatches = (Global.Instance.Stage >= targetStage);
		bool onCompleteMatches = (onComplete == stageComplete);
		bool upgradesMatch = (requiredUpgradeUnits <= 0 || (Global.Instance.playerShip.GetUpgradeGirders().Count >= requiredUpgradeUnits)); // list must not have fewer entries that we require
		
		bool destroyedMinMax = true;
		// Both bounds are inclusive and -1 disables either one. For example, minDestroyed 5 fails
		// with 4 enemies destroyed.
		if(minDestroyed >= 0 && minDestroyed > Global.Instance.EnemiesDestroyedThisGame)
		{
			destroyedMinMax = false;
		}
		if(maxDestroyed >= 0 && maxDestroyed < Global.Instance.EnemiesDestroyedThisGame)
		{
			destroyedMinMax = false;
		}

		return stageMatches && onCompleteMatches && upgradesMatch && destroyedMinMax;
	}
}
