/*
 * Keeps game progress alive across scene loads and on disk. It is a lazily created singleton that
 * reloads saved data when created and after every scene load, and saves on demand and on quit.
 * Progress, the kit and sandbox-item dictionaries and the nemesis fields are written as one
 * Progress object to progress.dat, with the dictionaries flattened into parallel lists. The ship
 * history goes to ships.dat as an array. Scene code also reads one-shot flags such as skipToMenu
 * from it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

public class PersistentState : MonoBehaviour {

	private static PersistentState instance;

	public bool skipToMenu;

	public bool requestSandboxMode;
	public bool crashReportingInitialized;
	
	public Progress progress = new Progress();
	public Dictionary<string, KitProgress> allKitProgress = new Dictionary<string, KitProgress>();
	public Dictionary<string, SandboxMenuItemData> allSandboxMenuItemData = new Dictionary<string, SandboxMenuItemData>();
	public List<ShipBlueprint> shipHistory = new List<ShipBlueprint>();
	public Dictionary<string, ShipBlueprint> kitMemory = new Dictionary<string, ShipBlueprint>();
	
	public int MetagameCurrency {
		get {
			return progress.metagameCurrency;
		}
		
		// Setting the value also adds the change to CurrencyThisGame: going from 100 to 130 adds
		// 30.
		set {
			CurrencyThisGame += value - progress.metagameCurrency;
			progress.metagameCurrency = value;
		}
	}
	public int HighestStageReached {
		get {
			return highestStageReached;
		}
	}
	/// <summary>
	/// Recomputed on each load as the sum of every kit's gameCompletions.
	/// </summary>
	public int GameCompletions {
		get; private set;
	}

	public int CurrencyThisGame {
		get; set;
	}

	public int stageStreak;

	public int nemesisStage;
	public int nemesisLevel;
	public int nemesisSeed;
	public int nemesisPersona;
	public string nemesisName;

	/// <summary>
	/// SaveToShipHistory keeps the list below this size by dropping unnamed blueprints.
	/// </summary>
	public static int shipHistoryLimit = 5000;
	public int ShipsAddedToHistory {
		get; private set;
	}
	
	private int highestStageReached;
	private DateTime sessionStartTime;

	/// <summary>
	/// Survives scene loads and pulls in the saved state as soon as the component exists.
	/// </summary>
	void Awake() {
		DontDestroyOnLoad(gameObject);
		RestoreFromPrefs();
	}

	/// <summary>
	/// Saved state is reloaded on every scene load, and the per-game currency count restarts at
	/// zero.
	/// </summary>
	void OnLevelWasLoaded(int level) {
		RestoreFromPrefs();
		CurrencyThisGame = 0;
	}

	public static PersistentState Instance {
		get {
			// Created on first use; AddComponent runs Awake, so the new object loads the saved
			// state immediately.
			if (!instance) {
				instance = new GameObject("PersistentState").AddComponent<PersistentState>();
			}
			return instance;
		}
	}

	private void RestoreFromPrefs() {
		// The PlayerPrefs value is only a starting point; LoadProgress raises it to the highest
		// kit highStage.
		highestStageReached = PlayerPrefs.GetInt("HighestStageReached", -1);
		LoadProgress();
		LoadShipHistory();
	}

	/// <summary>
	/// Replaces every collection with an empty one, clears the nemesis, then overwrites both save
	/// files.
	/// </summary>
	public void Reset() {
		progress = new Progress();
		allKitProgress = new Dictionary<string, KitProgress>();
		allSandboxMenuItemData = new Dictionary<string, SandboxMenuItemData>();
		shipHistory = new List<ShipBlueprint>();
		kitMemory = new Dictionary<string, ShipBlueprint>();
		ResetNemesis();
		SaveProgress();
		SaveShipHistory();
	}
	
	/// <summary>
	/// Copies the ship's details into both the fields and progress, so the next SaveProgress stores
	/// them; a null ship changes nothing.
	/// </summary>
	public void SetNemesis(AIShip aiShip, int stage) {
		if (aiShip == null) {
			return;
		}
		
		nemesisStage = stage;
		nemesisLevel = aiShip.Level;
		nemesisSeed = aiShip.Seed;
		nemesisPersona = aiShip.personaIndex;
		nemesisName = aiShip.designation;
		progress.nemesisStage = nemesisStage;
		progress.nemesisLevel = nemesisLevel;
		progress.nemesisSeed = nemesisSeed;
		progress.nemesisPersona = nemesisPersona;
		progress.nemesisName = nemesisName;
	}
	
	/// <summary>
	/// A value of -1 and an empty name mark that there is no nemesis, in both the fields and
	/// progress.
	/// </summary>
	public void ResetNemesis() {
		nemesisStage = -1;
		nemesisLevel = -1;
		nemesisSeed = -1;
		nemesisPersona = -1;
		nemesisName = string.Empty;
		progress.nemesisStage = nemesisStage;
		progress.nemesisLevel = nemesisLevel;
		progress.nemesisSeed = nemesisSeed;
		progress.nemesisPersona = nemesisPersona;
		progress.nemesisName = nemesisName;
	}
	
	public void SaveToShipHistory() {
		if (shipHistory != null) {
			bool trim = true;
			// At the limit, removes the earliest blueprint with no customName, one per pass. If
			// every blueprint is named, trim becomes false and the current ship is not recorded.
			while (shipHistory.Count >= shipHistoryLimit && trim) {
				int? toRemove = null;
				for (int i = 0; i < shipHistory.Count; i++) {
					ShipBlueprint bp = shipHistory[i];
					if (bp.customName == null || bp.customName == string.Empty) {
						toRemove = i;
					}
					
					if (toRemove.HasValue) {
						break;
					}
				}
				
				if (toRemove.HasValue) {
					shipHistory.RemoveAt(toRemove.Value);
				}
				else {
					trim = false;
				}
			}
			
			if (trim) {
				// Records the player's ship stamped with this session's start time and counts it
				// for the session.
				ShipBlueprint battleEnd = Global.Instance.playerShip.Export();
				battleEnd.sessionStartTime = sessionStartTime;
				shipHistory.Add(battleEnd);
				ShipsAddedToHistory++;
			}
		} //history wouldn't be null ever, but in case	
	}
	
	public void SaveShipHistory() {
		string saveFile = Application.persistentDataPath + "/ships.dat";
		using FileStream file = File.Create(saveFile);

		BinaryFormatter bf = new BinaryFormatter();
		// Written as an array; LoadShipHistory casts it back to ShipBlueprint[].
		bf.Serialize(file, shipHistory.ToArray());
		file.Close();
	}
	
	void LoadShipHistory() {
		string saveFile = Application.persistentDataPath + "/ships.dat";
		if (File.Exists(saveFile)) {
			using FileStream file = File.Open(saveFile, FileMode.Open);

			BinaryFormatter bf = new BinaryFormatter();
			ShipBlueprint[] shipArray = ((ShipBlueprint[])bf.Deserialize(file));
			shipHistory = new List<ShipBlueprint>(shipArray);
			file.Close();
		}
		// Runs whether or not the file exists, so every load starts a new session count and start
		// time.
		ShipsAddedToHistory = 0;
		sessionStartTime = System.DateTime.Now;
	}

	public void SaveProgress() {
		// The lists are cleared first so that repeated saves do not duplicate entries.
		progress.kitNameList.Clear();
		progress.kitProgressList.Clear();
		progress.sandboxMenuItemNameList.Clear();
		progress.sandboxMenuItemDataList.Clear();

		foreach (var kvp in allKitProgress) {
			progress.kitNameList.Add(kvp.Key);
			progress.kitProgressList.Add(kvp.Value);
		}
		
		foreach (var kvp in allSandboxMenuItemData) {
			progress.sandboxMenuItemNameList.Add(kvp.Key);
			progress.sandboxMenuItemDataList.Add(kvp.Value);
		}

		string saveFile = Application.persistentDataPath + "/progress.dat";
		using FileStream file = File.Create(saveFile);
		
		BinaryFormatter bf = new BinaryFormatter();
		bf.Serialize(file, progress);
		file.Close();

		print ("SaveProgress");
		PrintProgress();
	}
	
	void LoadProgress() {
		string saveFile = Application.persistentDataPath + "/progress.dat";
		if (File.Exists(saveFile)) {
			using FileStream file = File.Open(saveFile, FileMode.Open);
			
			BinaryFormatter bf = new BinaryFormatter();
			progress = (Progress)bf.Deserialize(file);
			file.Close();
			
			GameCompletions = 0;
			// Rebuilds the dictionaries from the parallel lists by key; existing entries under
			// other keys stay.
			for (int i = 0; i < progress.kitNameList.Count; i++) {
				allKitProgress[progress.kitNameList[i]] = progress.kitProgressList[i];
				highestStageReached = Mathf.Max(highestStageReached, progress.kitProgressList[i].highStage);
				GameCompletions += progress.kitProgressList[i].gameCompletions;
			}
			
			for (int i = 0; i < progress.sandboxMenuItemNameList.Count; i++) {
				allSandboxMenuItemData[progress.sandboxMenuItemNameList[i]] = progress.sandboxMenuItemDataList[i];
			}
			
			nemesisStage = progress.nemesisStage;
			nemesisLevel = progress.nemesisLevel;
			nemesisSeed	= progress.nemesisSeed;
			nemesisPersona = progress.nemesisPersona;
			nemesisName = progress.nemesisName;

			print ("LoadProgress");
			PrintProgress();
		}
	}

	void PrintProgress() {
		print ("tutorial: " + progress.tutorial);
		print ("nemesisStage: " + progress.nemesisStage);
		print ("nemesisLevel: " + progress.nemesisLevel);
		print ("nemesisSeed: " + progress.nemesisSeed);
		print ("nemesisPersona: " + progress.nemesisPersona);
		print ("nemesisName: " + progress.nemesisName);
		print ("metagameCurrency: " + progress.metagameCurrency);

		foreach (var kvp in allKitProgress) {
			var key = kvp.Key;
			var data = kvp.Value;
			print (key + " " + data.unlocked + " " + data.highStage);
		}

		foreach (var kvp in allSandboxMenuItemData) {
			var key = kvp.Key;
			var data = kvp.Value;
			print (key + " " + data.unlocked);
		}
	}

	/// <summary>
	/// Progress is saved on quit; ship history is saved only when SaveShipHistory is called.
	/// </summary>
	void OnApplicationQuit() {
		SaveProgress();
	}
}
