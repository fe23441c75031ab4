// Stand-in for Unity's player loop, Time, Application (scenes, quit, save folder) and PlayerPrefs, written from the
// calls in src/. EngineHost (not Unity) is the host side: example/ and the tests register scene builders and
// drive frames with it.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class EngineHost
	{
		internal static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<Component> s_components = new List<Component>();
		internal static readonly List<Object> s_destroyQueue = new List<Object>();
		internal static readonly List<Component> s_startQueue = new List<Component>();
		static readonly List<KeyValuePair<string, Action>> s_scenes = new List<KeyValuePair<string, Action>>();
		internal static int s_pendingLoad = -1;
		static double s_fixedAccum;

		public static bool QuitRequested { get; internal set; }

		// Exceptions thrown by game code inside engine callbacks: Unity logs them and goes on, and so does this.
		public static List<string> Errors { get; } = new List<string>();

		// Registering a name again replaces its builder and keeps its index.
		public static void RegisterScene(string name, Action build)
		{
			int i = SceneIndex(name);
			if (i < 0) s_scenes.Add(new KeyValuePair<string, Action>(name, build));
			else s_scenes[i] = new KeyValuePair<string, Action>(name, build);
		}

		public static void LoadScene(string name)
		{
			int i = SceneIndex(name);
			if (i < 0) throw new ArgumentException("scene not registered: " + name);
			FlushDestroy();
			Load(i);
		}

		public static void Frame(float dt)
		{
			Time.frameCount++;
			float delta = dt * Time.timeScale;
			Time.deltaTime = delta;
			Time.s_time += delta;
			Input.BeginFrame();
			RunStarts();
			s_fixedAccum += delta;
			float fdt = Time.fixedDeltaTime;
			// The loop runs as many fixed steps as the time allows, with no cap, unlike Unity,
			// which limits how much FixedUpdate catches up through Time.maximumDeltaTime.
			while (fdt > 0f && s_fixedAccum >= fdt - 1e-6) {
				s_fixedAccum -= fdt;
				Time.deltaTime = fdt;
				Each(i => i.FixedUpdate);
				Physics2D.Simulate(fdt);
			}
			Time.deltaTime = delta;
			Physics2D.UpdateMouseOver();
			RunStarts();
			Each(i => i.Update);
			Sched.Tick();
			Each(i => i.LateUpdate);
			GUI.RunPasses();
			Sched.EndOfFrame();
			FlushDestroy();
			if (s_pendingLoad >= 0) Load(s_pendingLoad);
			Prune();
		}

		public static void Run(float seconds, float dt = 1f / 30f)
		{
			int n = (int)Math.Ceiling(seconds / dt - 1e-4);
			for (int i = 0; i < n && !QuitRequested; i++) Frame(dt);
		}

		public static void Reset()
		{
			foreach (GameObject go in s_objects.ToArray())
				if (!go.m_destroyed && go.m_transform.m_parent is null) Life.DestroyNow(go);
			s_objects.Clear();
			s_components.Clear();
			s_destroyQueue.Clear();
			s_startQueue.Clear();
			Sched.Clear();
			s_pendingLoad = -1;
			s_fixedAccum = 0;
			Time.s_time = 0;
			Time.deltaTime = 0f;
			Time.frameCount = 0;
			Time.timeScale = 1f;
			Time.fixedDeltaTime = 0.02f;
			Input.Clear();
			QuitRequested = false;
			PlayerPrefs.s_data = null;
			Application.loadedLevel = 0;
			Screen.SetResolution(1280, 720, false);
			QualitySettings.vSyncCount = 1;
			GUI.contentColor = Color.white;
			Errors.Clear();
		}

		internal static int SceneIndex(string name) { return s_scenes.FindIndex(s => s.Key == name); }
		internal static int SceneCount { get { return s_scenes.Count; } }
		internal static void BuildAdditive(int index) { s_scenes[index].Value(); }

		// LoadLevel: everything not kept by DontDestroyOnLoad goes, the builder runs, then OnLevelWasLoaded(index).
		static void Load(int index)
		{
			s_pendingLoad = -1;
			foreach (GameObject go in s_objects.ToArray())
				if (!go.m_destroyed && go.m_transform.m_parent is null && !go.m_dontDestroy) Life.DestroyNow(go);
			FlushDestroy();
			Prune();
			Application.loadedLevel = index;
			s_scenes[index].Value();
			Broadcast("OnLevelWasLoaded", index);
		}

		internal static void Broadcast(string method, object arg)
		{
			foreach (Component c in s_components.ToArray())
				if (!c.m_destroyed && c.m_awoken && c.m_go.activeInHierarchy) Msg.Call(c, Msg.Find(c.GetType(), method), arg);
		}

		static void RunStarts()
		{
			while (s_startQueue.Count > 0) {
				Component[] list = s_startQueue.ToArray();
				s_startQueue.Clear();
				foreach (Component c in list) {
					c.m_queued = false;
					if (c.m_destroyed || c.m_started || !c.IsOn || !c.m_go.activeInHierarchy) continue;
					c.m_started = true;
					if (Msg.Call(c, c.Info.Start, null) is System.Collections.IEnumerator e && c is MonoBehaviour mb)
						mb.StartCoroutine(e);
				}
			}
		}

		static void Each(Func<Msg.Info, Msg.H> pick)
		{
			foreach (Component c in s_components.ToArray()) {
				if (c.m_destroyed || !c.m_started) continue;
				Msg.H h = pick(c.Info);
				if (h != null && c.IsOn && c.m_go.activeInHierarchy) Msg.Call(c, h, null);
			}
		}

		internal static void FlushDestroy()
		{
			while (s_destroyQueue.Count > 0) {
				Object[] list = s_destroyQueue.ToArray();
				s_destroyQueue.Clear();
				foreach (Object o in list) Life.DestroyNow(o);
			}
		}

		static void Prune()
		{
			s_objects.RemoveAll(g => g.m_destroyed);
			s_components.RemoveAll(c => c.m_destroyed);
		}

		internal static void Error(Exception e, string where)
		{
			string s = e == null ? where : e.GetType().Name + " in " + where + ": " + e.Message + "\n" + e.StackTrace;
			Console.Error.WriteLine(s);
			Errors.Add(s);
		}
	}

	public static class Time
	{
		internal static double s_time;

		public static float deltaTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
	}

	public static class Application
	{
		// A licence check: it stays in force.
		public static bool HasProLicense() { return false; }

		public static string persistentDataPath
		{
			get
			{
				// The folder comes from the GAME_SAVE_DIR environment variable, or else a fixed
				// folder under the user's home, unlike Unity, which builds it from the project's
				// company and product names.
				string p = Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
				if (string.IsNullOrEmpty(p))
					p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "shipbuilder-save");
				Directory.CreateDirectory(p);
				return p;
			}
		}

		public static int loadedLevel { get; internal set; }

		public static void LoadLevel(string name)
		{
			int i = EngineHost.SceneIndex(name);
			if (i < 0) EngineHost.Error(null, "LoadLevel: scene '" + name + "' is not registered");
			else EngineHost.s_pendingLoad = i;
		}

		public static void LoadLevel(int index)
		{
			if (index < 0 || index >= EngineHost.SceneCount) EngineHost.Error(null, "LoadLevel: no scene " + index);
			else EngineHost.s_pendingLoad = index;
		}

		public static void LoadLevelAdditive(string name)
		{
			int i = EngineHost.SceneIndex(name);
			if (i < 0) EngineHost.Error(null, "LoadLevelAdditive: scene '" + name + "' is not registered");
			else EngineHost.BuildAdditive(i);
		}

		public static void Quit()
		{
			if (EngineHost.QuitRequested) return;
			// Only sets the flag and notifies the components, and the program keeps running, so
			// Frame still works if called, unlike a Unity player, which shuts down.
			EngineHost.QuitRequested = true;
			EngineHost.Broadcast("OnApplicationQuit", null);
		}
	}

	// Int preferences in "<persistentDataPath>/playerprefs.txt" (key TAB value per line), written on every change.
	public static class PlayerPrefs
	{
		/// <summary>
		/// Holds ints only, unlike Unity's PlayerPrefs, which also keeps floats and strings.
		/// </summary>
		internal static Dictionary<string, int> s_data;
		static string s_file;

		static Dictionary<string, int> Data
		{
			get
			{
				if (s_data != null) return s_data;
				s_data = new Dictionary<string, int>();
				s_file = Path.Combine(Application.persistentDataPath, "playerprefs.txt");
				if (File.Exists(s_file))
					foreach (string line in File.ReadAllLines(s_file)) {
						int tab = line.LastIndexOf('\t');
						if (tab > 0 && int.TryParse(line.Substring(tab + 1), out int v)) s_data[line.Substring(0, tab)] = v;
					}
				return s_data;
			}
		}

		public static int GetInt(string key, int defaultValue = 0) { return Data.TryGetValue(key, out int v) ? v : defaultValue; }
		public static bool HasKey(string key) { return Data.ContainsKey(key); }

		public static void SetInt(string key, int value)
		{
			Data[key] = value;
			Save();
		}

		public static void DeleteKey(string key)
		{
			Data.Remove(key);
			Save();
		}

		public static void DeleteAll()
		{
			Data.Clear();
			Save();
		}

		public static void Save()
		{
			var lines = new List<string>();
			foreach (KeyValuePair<string, int> kv in Data) lines.Add(kv.Key + "\t" + kv.Value);
			File.WriteAllLines(s_file, lines);
		}
	}
}

namespace UnityEngine.SceneManagement
{
}
