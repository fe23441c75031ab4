/*
 * Counts the unlock of one configured starter kit; unlocks of any other kit are ignored.
 */
using UnityEngine;

public class AchievementUnlockKit : Achievement
{
	public StarterKit kit;

	protected override void Setup()
	{
		base.Setup();

		Global.Instance.OnKitUnlocked += OnKitUnlocked;
	}

	public void OnKitUnlocked(StarterKit unlockedKit)
	{
		if(kit == unlockedKit)
		{
			IncrementCount();
		}
	}
}
