using UnityEngine;

public class AchievementShare : Achievement
{
	protected override void Setup()
	{
		base.Setup();

		Global.Instance.OnShipShared += OnShipShared;
	}

	public void OnShipShared()
	{
		// Every ship-shared event counts once toward the target.
		IncrementCount();
	}
}
