// Stand-in for Steamworks.NET and its SteamManager: a signed-in client with no network.
// Callbacks and call results are queued and delivered by SteamAPI.RunCallbacks(), which SteamManager
// calls from its Update once a frame (never inside the call that queued them).
// Workshop items live under <persistentDataPath>/workshop/: folder <id>/ holds the item's content
// (its install folder), <id>.txt its title, description, visibility and change note, <id>.png its
// preview. Every item there counts as subscribed and installed.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SteamManager : MonoBehaviour
{
	static SteamManager instance;

	// Always signed in; the first ask puts a SteamManager in the world to deliver callbacks.
	public static bool Initialized
	{
		get
		{
			if (instance == null)
			{
				GameObject go = new GameObject("SteamManager");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<SteamManager>();
			}
			return true;
		}
	}

	void Update()
	{
		Steamworks.SteamAPI.RunCallbacks();
	}
}

namespace Steamworks
{
	public enum EResult { k_EResultOK = 1, k_EResultFail = 2 }
	public enum EWorkshopFileType { k_EWorkshopFileTypeCommunity = 0 }
	public enum ERemoteStoragePublishedFileVisibility { k_ERemoteStoragePublishedFileVisibilityPrivate = 2 }

	public struct AppId_t
	{
		public uint m_AppId;
		public AppId_t(uint value) { m_AppId = value; }
		public static explicit operator AppId_t(uint value) { return new AppId_t(value); }
		public static bool operator ==(AppId_t x, AppId_t y) { return x.m_AppId == y.m_AppId; }
		public static bool operator !=(AppId_t x, AppId_t y) { return x.m_AppId != y.m_AppId; }
		public override bool Equals(object other) { return other is AppId_t && ((AppId_t)other).m_AppId == m_AppId; }
		public override int GetHashCode() { return m_AppId.GetHashCode(); }
		public override string ToString() { return m_AppId.ToString(); }
	}

	public struct PublishedFileId_t
	{
		public ulong m_PublishedFileId;
		public PublishedFileId_t(ulong value) { m_PublishedFileId = value; }
		public override string ToString() { return m_PublishedFileId.ToString(); }
	}

	public struct SteamAPICall_t
	{
		public ulong m_SteamAPICall;
	}

	public struct UGCUpdateHandle_t
	{
		public ulong m_UGCUpdateHandle;
	}

	public struct CreateItemResult_t
	{
		public EResult m_eResult;
		public PublishedFileId_t m_nPublishedFileId;
		public bool m_bUserNeedsToAcceptWorkshopLegalAgreement;
	}

	public struct SubmitItemUpdateResult_t
	{
		public EResult m_eResult;
	}

	public struct UserStatsReceived_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserStatsStored_t
	{
		public ulong m_nGameID;
		public EResult m_eResult;
	}

	public struct UserAchievementStored_t
	{
		public ulong m_nGameID;
		public string m_rgchAchievementName;
	}

	public static class SteamAPI
	{
		static List<Action> queue = new List<Action>();
		static ulong lastCall;

		internal static void Post<T>(T value)
		{
			queue.Add(() => Callback<T>.Dispatch(value));
		}

		// The result is made when it is delivered, so work the call stands for happens then.
		internal static SteamAPICall_t Call<T>(Func<T> makeResult)
		{
			SteamAPICall_t call = new SteamAPICall_t { m_SteamAPICall = ++lastCall };
			queue.Add(() => CallResult<T>.Dispatch(call, makeResult()));
			return call;
		}

		public static void RunCallbacks()
		{
			List<Action> now = queue;
			queue = new List<Action>();
			foreach (Action a in now)
				a();
		}
	}

	public sealed class Callback<T>
	{
		public delegate void DispatchDelegate(T param);

		static readonly List<Callback<T>> registered = new List<Callback<T>>();
		DispatchDelegate func;

		public static Callback<T> Create(DispatchDelegate func)
		{
			Callback<T> c = new Callback<T> { func = func };
			registered.Add(c);
			return c;
		}

		internal static void Dispatch(T value)
		{
			foreach (Callback<T> c in registered.ToArray())
				c.func(value);
		}
	}

	public sealed class CallResult<T>
	{
		public delegate void APIDispatchDelegate(T param, bool bIOFailure);

		static readonly Dictionary<ulong, CallResult<T>> waiting = new Dictionary<ulong, CallResult<T>>();
		APIDispatchDelegate func;
		ulong call;

		public static CallResult<T> Create(APIDispatchDelegate func)
		{
			return new CallResult<T> { func = func };
		}

		public void Set(SteamAPICall_t hAPICall)
		{
			waiting.Remove(call);
			call = hAPICall.m_SteamAPICall;
			waiting[call] = this;
		}

		internal static void Dispatch(SteamAPICall_t hAPICall, T value)
		{
			CallResult<T> c;
			if (waiting.TryGetValue(hAPICall.m_SteamAPICall, out c))
			{
				waiting.Remove(hAPICall.m_SteamAPICall);
				// The failure flag is always false here, where Steamworks passes true when the
				// call failed at the I/O level.
				c.func(value, false);
			}
		}
	}

	public static class SteamUtils
	{
		public static AppId_t GetAppID()
		{
			// A fixed id whatever app is running, unlike Steamworks, which returns the running
			// app's id.
			return new AppId_t(480);
		}
	}

	public static class SteamUser
	{
		public static bool BLoggedOn()
		{
			return true;
		}
	}

	public static class SteamFriends
	{
		public static void ActivateGameOverlayToWebPage(string pchURL)
		{
			Debug.Log("Steam overlay would open: " + pchURL);
		}
	}

	public static class SteamUserStats
	{
		static readonly Dictionary<string, int> stats = new Dictionary<string, int>();
		static readonly Dictionary<string, bool> achievements = new Dictionary<string, bool>();
		static readonly List<string> unstored = new List<string>();

		static ulong GameID { get { return SteamUtils.GetAppID().m_AppId; } }

		public static bool RequestCurrentStats()
		{
			SteamAPI.Post(new UserStatsReceived_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
			return true;
		}

		public static bool GetStat(string pchName, out int pData)
		{
			// A name never set gives true with 0 here, where Steamworks gives false for a stat the
			// app does not define.
			stats.TryGetValue(pchName, out pData);
			return true;
		}

		public static bool SetStat(string pchName, int nData)
		{
			stats[pchName] = nData;
			return true;
		}

		public static bool GetAchievement(string pchName, out bool pbAchieved)
		{
			// As with GetStat, an unknown name gives true with false here instead of a failed
			// call.
			achievements.TryGetValue(pchName, out pbAchieved);
			return true;
		}

		public static bool SetAchievement(string pchName)
		{
			// Any name is accepted and returns true, where Steamworks rejects an achievement the
			// app does not define.
			if (!achievements.ContainsKey(pchName))
				unstored.Add(pchName);
			achievements[pchName] = true;
			return true;
		}

		public static bool StoreStats()
		{
			SteamAPI.Post(new UserStatsStored_t { m_nGameID = GameID, m_eResult = EResult.k_EResultOK });
			foreach (string name in unstored)
				SteamAPI.Post(new UserAchievementStored_t { m_nGameID = GameID, m_rgchAchievementName = name });
			unstored.Clear();
			return true;
		}

		public static bool ResetAllStats(bool bAchievementsToo)
		{
			stats.Clear();
			if (bAchievementsToo)
				achievements.Clear();
			return true;
		}
	}

	public static class SteamUGC
	{
		class ItemUpdate
		{
			public ulong item;
			public string content, title, description, preview;
			public ERemoteStoragePublishedFileVisibility visibility;
		}

		static readonly Dictionary<ulong, ItemUpdate> updates = new Dictionary<ulong, ItemUpdate>();
		static ulong lastHandle;

		static string Root
		{
			get { return Directory.CreateDirectory(Path.Combine(Application.persistentDataPath, "workshop")).FullName; }
		}

		static List<ulong> Items()
		{
			List<ulong> ids = new List<ulong>();
			foreach (string dir in Directory.GetDirectories(Root))
			{
				ulong id;
				if (ulong.TryParse(Path.GetFileName(dir), out id))
					ids.Add(id);
			}
			ids.Sort();
			return ids;
		}

		/// <summary>
		/// Both arguments are ignored and the new id is one above the highest numeric folder, so
		/// ids start at 1 and come back if the last folder is deleted, and the legal-agreement flag
		/// is always false.
		/// </summary>
		public static SteamAPICall_t CreateItem(AppId_t nConsumerAppId, EWorkshopFileType eFileType)
		{
			List<ulong> ids = Items();
			ulong id = ids.Count > 0 ? ids[ids.Count - 1] + 1 : 1;
			Directory.CreateDirectory(Path.Combine(Root, id.ToString()));
			return SteamAPI.Call(() => new CreateItemResult_t { m_eResult = EResult.k_EResultOK, m_nPublishedFileId = new PublishedFileId_t(id) });
		}

		public static UGCUpdateHandle_t StartItemUpdate(AppId_t nConsumerAppId, PublishedFileId_t nPublishedFileID)
		{
			UGCUpdateHandle_t handle = new UGCUpdateHandle_t { m_UGCUpdateHandle = ++lastHandle };
			updates[handle.m_UGCUpdateHandle] = new ItemUpdate { item = nPublishedFileID.m_PublishedFileId };
			return handle;
		}

		public static bool SetItemTitle(UGCUpdateHandle_t handle, string pchTitle)
		{
			updates[handle.m_UGCUpdateHandle].title = pchTitle;
			return true;
		}

		public static bool SetItemDescription(UGCUpdateHandle_t handle, string pchDescription)
		{
			updates[handle.m_UGCUpdateHandle].description = pchDescription;
			return true;
		}

		public static bool SetItemContent(UGCUpdateHandle_t handle, string pszContentFolder)
		{
			updates[handle.m_UGCUpdateHandle].content = pszContentFolder;
			return true;
		}

		public static bool SetItemPreview(UGCUpdateHandle_t handle, string pszPreviewFile)
		{
			updates[handle.m_UGCUpdateHandle].preview = pszPreviewFile;
			return true;
		}

		public static bool SetItemVisibility(UGCUpdateHandle_t handle, ERemoteStoragePublishedFileVisibility eVisibility)
		{
			updates[handle.m_UGCUpdateHandle].visibility = eVisibility;
			return true;
		}

		// The files are copied when the result is delivered (a frame later), as an upload would take time.
		public static SteamAPICall_t SubmitItemUpdate(UGCUpdateHandle_t handle, string pchChangeNote)
		{
			ItemUpdate u = updates[handle.m_UGCUpdateHandle];
			updates.Remove(handle.m_UGCUpdateHandle);
			return SteamAPI.Call(() => new SubmitItemUpdateResult_t { m_eResult = Apply(u, pchChangeNote) });
		}

		static EResult Apply(ItemUpdate u, string changeNote)
		{
			string item = Path.Combine(Root, u.item.ToString());
			if (!Directory.Exists(item) || (u.content != null && !Directory.Exists(u.content)))
				return EResult.k_EResultFail;
			if (u.content != null)
			{
				foreach (string file in Directory.GetFiles(item))
					File.Delete(file);
				foreach (string file in Directory.GetFiles(u.content))
					File.Copy(file, Path.Combine(item, Path.GetFileName(file)));
			}
			if (u.preview != null && File.Exists(u.preview))
				File.Copy(u.preview, item + ".png", true);
			File.WriteAllText(item + ".txt", "title: " + u.title + "\ndescription: " + u.description
				+ "\nvisibility: " + u.visibility + "\nchange note: " + changeNote + "\n");
			return EResult.k_EResultOK;
		}

		public static uint GetNumSubscribedItems()
		{
			return (uint)Items().Count;
		}

		public static uint GetSubscribedItems(PublishedFileId_t[] pvecPublishedFileID, uint cMaxEntries)
		{
			List<ulong> ids = Items();
			uint n = Math.Min(cMaxEntries, Math.Min((uint)ids.Count, (uint)pvecPublishedFileID.Length));
			for (int i = 0; i < n; i++)
				pvecPublishedFileID[i] = new PublishedFileId_t(ids[i]);
			return n;
		}

		public static bool GetItemInstallInfo(PublishedFileId_t nPublishedFileID, out ulong punSizeOnDisk, out string pchFolder, uint cchFolderSize, out uint punTimeStamp)
		{
			DirectoryInfo dir = new DirectoryInfo(Path.Combine(Root, nPublishedFileID.m_PublishedFileId.ToString()));
			punSizeOnDisk = 0;
			punTimeStamp = 0;
			pchFolder = null;
			if (!dir.Exists)
				return false;
			foreach (FileInfo f in dir.GetFiles())
				punSizeOnDisk += (ulong)f.Length;
			punTimeStamp = (uint)new DateTimeOffset(dir.LastWriteTimeUtc).ToUnixTimeSeconds();
			pchFolder = dir.FullName;
			return true;
		}
	}
}
