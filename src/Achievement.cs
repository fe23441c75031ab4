/*
 * Base for a counter that grants a platform achievement once enough qualifying events have
 * arrived. Start calls the virtual Setup only when a Global instance exists, an achievement name
 * is set and the achievement isn't already granted. Subclasses subscribe to game events in Setup
 * and call IncrementCount. IncrementCount mirrors the count into a stat and tries to grant the
 * achievement once the count reaches targetCount.
 */
using System.Linq;
using UnityEngine;

public class Achievement : MonoBehaviour
{
	public bool allowedInSandbox = false;
	public string steamAchievementName;
	public string steamStatName;

	/// <summary>
	/// AchievementManager restores this from the stored stat, so progress carries across sessions;
	/// here it only changes through IncrementCount.
	/// </summary>
	[HideInInspector]
	public int count = 0;

	[Tooltip("If array is empty, all difficulties are allowed")]
	public Difficulty[] allowedDifficulties;

	[Tooltip("If array is empty, all kits are allowed")]
	public StarterKit[] allowedKits;

	public bool failOnAttach = false;
	public bool failOnAttachUpgrade = false;

	public int targetCount = 1;

	[Tooltip("-1: no time limit")]
	public float timeLimit = -1f;

	public bool Granted { get; private set; }

	private void Start()
	{
		if(!Granted && Global.Instance && !string.IsNullOrEmpty(steamAchievementName))
		{
			print("Achievement " + name + " started");
			Setup();
		}
	}

	protected virtual void Setup()
	{

	}

	protected void IncrementCount(int increment = 1)
	{
		count += increment;

		if(Application.HasProLicense() && SteamManager.Initialized && !string.IsNullOrEmpty(steamStatName))
		{
			print("Incremented stat " + steamStatName + ": " + count);
			bool result = Steamworks.SteamUserStats.SetStat(steamStatName, count);
			print("SetStat result: " + result);
		}

		// handle awarding steam achievements
		if(count >= targetCount)
		{
			// Every increment at or past the target retries the grant. With targetCount 3, a grant
			// blocked by a condition at count 3 can still succeed at count 4.
			TryGrant();
		}
	}

	private void TryGrant()
	{
		// check all conditions before granting it
		// first, make sure we're within the time limit
		bool withinTimeLimit = (timeLimit <= 0f || Global.Instance.GameDuration < timeLimit);

		bool difficultyAllowed = (allowedDifficulties.Length == 0 || allowedDifficulties.Contains(Global.Instance.currentDifficulty));
		bool kitAllowed = (allowedKits.Length == 0 || allowedKits.Contains(UnlockManager.Instance.GetCurrentKit()));
		// With failOnAttach set, this passes only if the run began with the heart alone and
		// nothing was attached during it.
		bool attach = (!failOnAttach || ((Global.Instance.StartedWithHeartOnly && !Global.Instance.AttachedDuringGame)));
		bool upgrade = (!failOnAttachUpgrade || !Global.Instance.AttachedUpgradeDuringGame);

		// setting granted grants the achievement
		if(!Granted && withinTimeLimit && difficultyAllowed && kitAllowed && attach && upgrade)
		{
			print("Achievement " + steamAchievementName + " granted!");
			Granted = true;

			if(Application.HasProLicense() && SteamManager.Initialized)
			{
				Steamworks.SteamUserStats.SetAchievement(steamAchievementName);

				// StoreStats uploads the achievement set above together with any stats changed by
				// earlier SetStat calls.
				bool result = Steamworks.SteamUserStats.StoreStats();
				print("StoreStats result: " + result);
			}
		}
	}
}
