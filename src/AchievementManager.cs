/*
 * Keeps one copy of each listed achievement prefab for the session and restores their counts from
 * the platform's stored stats. Awake works only once the platform is initialised: it instantiates
 * the allowed prefabs as children, requests current stats if the user is logged on, and registers
 * the callbacks. The received callback then copies each stat into the matching copy's count, so
 * IncrementCount continues from the stored value.
 */
using UnityEngine;
using Steamworks;
using System.Collections.Generic;

public class AchievementManager : MonoBehaviour
{
	public Achievement[] achievements;

	protected Callback<UserStatsReceived_t> userStatsReceived;
	protected Callback<UserStatsStored_t> userStatsStored;
	protected Callback<UserAchievementStored_t> achievementStored;

	/// <summary>
	/// Only these instantiated copies are updated when stats arrive; the prefabs in achievements
	/// are left untouched.
	/// </summary>
	protected List<Achievement> achievementInstances = new List<Achievement>();

	public static AchievementManager Instance
	{
		get;
		private set;
	}

	public void ResetAllAchievements()
	{
        if(Application.HasProLicense() && SteamManager.Initialized)
		{
			// Passing true clears achievements as well as stats, and StoreStats then uploads the
			// reset.
			SteamUserStats.ResetAllStats(true);
			SteamUserStats.StoreStats();
		}
	}
    
	private void Awake()
	{
		Instance = this;

        if(Application.HasProLicense() && SteamManager.Initialized)
		{
			// instantiate and parent achievement components to us
			foreach(Achievement p in achievements)
			{
				// In sandbox mode only prefabs with allowedInSandbox are instantiated, so the
				// others never run Setup.
				if(!Global.Instance.SandboxMode || p.allowedInSandbox)
				{
					Achievement a = Instantiate(p) as Achievement;
					a.transform.parent = transform;
					achievementInstances.Add(a);
				}
			}

			// request the stats now that we're initialized
			if(SteamUser.BLoggedOn())
			{
				bool result = SteamUserStats.RequestCurrentStats();
				print("RequestCurrentStats result: " + result);
			}

			// callbacks
			userStatsReceived = Callback<UserStatsReceived_t>.Create(OnUserStatsReceived);
			userStatsStored = Callback<UserStatsStored_t>.Create(OnUserStatsStored);
			achievementStored = Callback<UserAchievementStored_t>.Create(OnAchievementStored);
		}
	}

	private void OnUserStatsReceived(UserStatsReceived_t pCallback)
	{
		bool outAchieved;
		// Results for other app IDs are ignored, and only an OK result restores counts.
		if((AppId_t)pCallback.m_nGameID == SteamUtils.GetAppID())
		{
			print("OnUserStatsReceived result: " + pCallback.m_eResult);

			// add our count recorded stats from steam
			if(pCallback.m_eResult == EResult.k_EResultOK)
			{
				print("OnUserStatsReceived");

				// check achievements and stat count
				foreach(Achievement a in achievementInstances)
				{
					if(!string.IsNullOrEmpty(a.steamAchievementName))
					{
						// The achieved flag is only printed here; Granted on the copy is not set
						// from it.
						SteamUserStats.GetAchievement(a.steamAchievementName, out outAchieved);
						print("Achievement " + a.steamAchievementName + " achieved? " + outAchieved);
					}

					if(!string.IsNullOrEmpty(a.steamStatName))
					{
						// GetStat writes directly into the copy's count field through the out
						// parameter.
						SteamUserStats.GetStat(a.steamStatName, out a.count);
						print("Restored stat " + a.steamStatName + " count: " + a.count);
					}
				}
			}
		}
	}

	private void OnUserStatsStored(UserStatsStored_t pCallback)
	{
		// we may get callbacks for other games' stats arriving, ignore them
		if(pCallback.m_nGameID == SteamUtils.GetAppID().m_AppId)
		{
			print("OnUserStatsStored result: " + pCallback.m_eResult);
		}
	}

	private void OnAchievementStored(UserAchievementStored_t pCallback)
	{
		// we may get callbacks for other games' stats arriving, ignore them
		if(pCallback.m_nGameID == SteamUtils.GetAppID().m_AppId)
		{
			print("OnAchievementStored: " + pCallback.m_rgchAchievementName);
		}
	}
}
