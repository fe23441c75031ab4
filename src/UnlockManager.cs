using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Singleton that tracks unlocked starter kits and modules, restores each kit's layout, scatters
/// kit parts and picks weighted random modules and enemy ships.
/// </summary>
public class UnlockManager : MonoBehaviour
{
	public int stageOfFirstUnlock = 1;
	public int unlockEveryXStages = 3;
	public StarterKit[] starterKits;
	public float kitSpawnRadius = 3.0f;
	public UnlockableUnitList[] scheduledUnits;
	public List<UnlockableUnit> unlockableUnits;
	public List<UnlockableUnit> capUnits;
	public List<Unit> specialUnits;

	public ShipType[] shipTypes;

	private List<UnlockableUnit> girderPrefabs = new List<UnlockableUnit>();
	private List<UnlockableUnit> launcherPrefabs = new List<UnlockableUnit>();
	private List<UnlockableUnit> thrusterPrefabs = new List<UnlockableUnit>();
	private List<UnlockableUnit> capPrefabs = new List<UnlockableUnit>();

	private List<Unit> spawnedKit;
	private int? kitIndex;

	[System.Serializable]
	public class ShipType
	{
		public AIShip prefab;
		public int levelMin;
		public int levelMax;
		public int weight = 1;
	}

	[System.Serializable]
	public class UnlockableUnitList
	{
		public UnlockableUnit[] list;
	}

	public Dictionary<string, Unit> UnitLookup { get; private set; }

	private static UnlockManager instance;
	public static UnlockManager Instance
	{
		get { return instance; }
	}

	void Awake()
	{
		instance = this;

		BuildUnitLookup();

		// Create list of prefabs actually created by player
		spawnedKit = new List<Unit>();

		// Add unlock progress for kits that haven't been unlocked and selected
		// before.
		foreach (var kit in starterKits)
		{
			if (!PersistentState.Instance.allKitProgress.ContainsKey(kit.savedGameName))
			{
				PersistentState.Instance.allKitProgress.Add(kit.savedGameName, new KitProgress());
			}
		}

		// Refresh unlocked state now so that UI player name selection
		// screen knows what is unlocked.
		RefreshKitUnlockStates();

		// Pre-create all unlockable units
		if (Global.Instance.poolUnits)
		{
			foreach (var listHolder in scheduledUnits)
			{
				foreach (var unlockable in listHolder.list)
				{
					ObjectPoolManager.Instance.PoolObject(unlockable.prefab.gameObject);
				}
			}

			foreach (var unlockable in unlockableUnits)
			{
				ObjectPoolManager.Instance.PoolObject(unlockable.prefab.gameObject);
			}
		}

		// If cheat is enabled, unlock all units
		if (Cheats.Instance.unlockAllUnits)
		{
			UnlockAllUnits();
		}
	}

	public void RefreshKitUnlockStates()
	{
		foreach (var kit in starterKits)
		{
			// Save previous state to see if we just unlocked now.
			var wasUnlocked = kit.unlocked;

			// Start from zero because we are going to check for previously
			// unlocked kits again.
			kit.unlocked = false;

			// Cheat to unlock all kits.
			if (Cheats.Instance.unlockAllKits)
			{
				kit.unlocked = true;
			}
			// Is this one of the base kits that unlocks the others? Those must
			// be unlocked via the regular code block.
			else if (kit.unlockRequirementKit == null)
			{
				// A requirement stage at or beyond the level count means the kit needs a full game
				// completion instead of a stage reached.
				if (kit.unlockRequirementStage >= Global.Instance.levelCount)
				{
					kit.unlocked = (PersistentState.Instance.GameCompletions >= 1);
				}
				else
				{
					kit.unlocked = (PersistentState.Instance.HighestStageReached >= kit.unlockRequirementStage);
				}
			}
			else
			{
				bool requiredToUnlock;
				if (kit.unlockRequirementStage >= Global.Instance.levelCount)
				{
					requiredToUnlock = (PersistentState.Instance.allKitProgress[kit.unlockRequirementKit.savedGameName].gameCompletions >= 1);
				}
				else
				{
					requiredToUnlock = (PersistentState.Instance.allKitProgress[kit.unlockRequirementKit.savedGameName].highStage >= kit.unlockRequirementStage);
				}
				bool previouslyUnlocked = PersistentState.Instance.allKitProgress[kit.savedGameName].unlocked;
				// Progress stored in PlayerPrefs also counts, so a kit stays unlocked when the
				// requirement was met there; -1 as default means a missing key never passes.
				bool grandfatheredSuccess = PlayerPrefs.GetInt(kit.unlockRequirementKit.savedGameName + "HighStage", -1) >= kit.unlockRequirementStage;
				bool everUnlockedAndSelected = PlayerPrefs.GetInt(kit.savedGameName, -1) == 1;

				// Any one source unlocks the kit, and the result is written back to progress
				// below, so a kit never relocks once recorded.
				kit.unlocked = requiredToUnlock || previouslyUnlocked || grandfatheredSuccess || everUnlockedAndSelected;
			}

			if (kit.unlocked)
			{
				PersistentState.Instance.allKitProgress[kit.savedGameName].unlocked = true;
			}

			// Only a change from locked to unlocked in this pass sets the new flag;
			// ClearNewKitFlags resets it.
			if (!wasUnlocked && kit.unlocked)
				kit.newFlag = true;
		}
	}

	public int GetNewKitCount()
	{
		int count = 0;
		foreach (var kit in starterKits)
		{
			if (kit.newFlag)
				count++;
		}
		return count;
	}

	public void ClearNewKitFlags()
	{
		foreach (var kit in starterKits)
		{
			kit.newFlag = false;
		}
	}

	public void PreselectKit()
	{
		if (!kitIndex.HasValue)
			kitIndex = 0;

		SetCurrentKit(kitIndex.Value, false);
	}

	public void SetCurrentKit(int index, bool saveState = true)
	{
		// Without a previous kit there is no kit state to save, so no kit's slot receives the
		// current ship.
		if (!kitIndex.HasValue)
			saveState = false;

		if (saveState)
			SaveCurrentKitState();

		// Remove everything from playerShip unit
		Global.Instance.playerShip.RemoveAllFromRoot();

		// Remove all kit items
		if (spawnedKit.Count > 0)
		{
			foreach (var unit in spawnedKit)
			{
				if (unit)
				{
					unit.Detach(true);
					unit.Cluster.Discard();
				}
			}
			spawnedKit.Clear();
		}

		kitIndex = index;
		var kit = starterKits[kitIndex.Value];

		// Ensure spawned objects secured before populating kit units
		StartCoroutine(CreateKitUnits());
	}

	private IEnumerator CreateKitUnits()
	{
		yield return new WaitForEndOfFrame();

		var kit = starterKits[kitIndex.Value];
		var key = starterKits[kitIndex.Value].savedGameName;

		// Build list of restored units (from JSON on load)
		List<StarterKitUnit> restoredUnits = new List<StarterKitUnit>();
		if (PersistentState.Instance.kitMemory.ContainsKey(key))
		{
			var blueprint = PersistentState.Instance.kitMemory[key];
			if (blueprint != null)
			{
				Global.Instance.playerShip.ImportFromBlueprint(blueprint);

				foreach (var blueprintUnit in blueprint)
				{
					var restoredUnit = new StarterKitUnit();
					// Throws if a saved name is not in UnitLookup, so every prefab a blueprint can
					// hold must be in the lists used by BuildUnitLookup.
					restoredUnit.prefab = instance.UnitLookup[blueprintUnit.unitLookupName];
					restoredUnit.level = blueprintUnit.level;
					restoredUnits.Add(restoredUnit);
				}
			}
		}

		// Add units from template kit and skip units already created
		foreach (var unitInfo in kit.unitList)
		{
			// Each template unit already present in the restored blueprint (same prefab and level)
			// is consumed once; only the shortfall is spawned fresh.
			for (int i = 0; i < unitInfo.quantity; ++i)
			{
				int found = -1;
				for (int j = 0; j < restoredUnits.Count; ++j)
				{
					var restoredUnit = restoredUnits[j];
					if (restoredUnit.prefab == unitInfo.prefab &&
						restoredUnit.level == unitInfo.level)
					{
						found = j;
						break;
					}
				}

				if (found >= 0)
				{
					restoredUnits.RemoveAt(found);
				}
				else
				{
					var unit = unitInfo.prefab.NewUnit(unitInfo.level);
					unit.NewDebris();
					PlaceRandomly(unit.Cluster.transform, kitSpawnRadius);
					spawnedKit.Add(unit);
				}
			}
		}

		// Add units from dynamically allocated kit to list
		spawnedKit.AddRange(Global.Instance.playerShip.GetUnits(false));
	}

	public void SaveCurrentKitState()
	{
		if (kitIndex.HasValue)
		{
			var key = starterKits[kitIndex.Value].savedGameName;
			var blueprint = Global.Instance.playerShip.Export();
			PersistentState.Instance.kitMemory[key] = blueprint;
		}
	}

	public StarterKit GetCurrentKit()
	{
		if (kitIndex.HasValue)
		{
			return starterKits[kitIndex.Value];
		}

		return null;
	}

	public bool SelectStarterKit()
	{
		// Check to see if unit has been unlocked (it shouldn't if the player
		// hasn't done it yet). Also need to separate this out from levels
		// completed to be able to detect.
		var kit = starterKits[kitIndex.Value];
		if (kit.unlocked)
		{
			// Add units from kit to unlockable units as unlocked
			foreach (var unitInfo in kit.unitList)
			{
				foreach (var unlockable in unlockableUnits)
				{
					if (unitInfo.prefab == unlockable.prefab)
					{
						AddUnit(unlockable);
						break;
					}
				}
			}

			// We did unlock this set, clear flags
			ClearNewKitFlags();

			return true;
		}

		return false;
	}

	private void PlaceRandomly(Transform t, float radius)
	{
		float ang = Random.value * Mathf.PI * 2.0f;
		float x = Mathf.Sin(ang) * radius;
		float y = Mathf.Cos(ang) * radius;
		t.position = t.position + new Vector3(x, y, 0.0f);
		t.rotation = Quaternion.Euler(0.0f, 0.0f, Random.Range(0, 360));
	}

	public Unit UnlockRandomUnit(int stage)
	{
		Unit result = null;

		// Unlocks only every Nth stage from the first unlock stage; with first 1 and every 3,
		// stages 1, 4, 7 qualify. A zero interval throws.
		if ((stage - UnlockManager.Instance.stageOfFirstUnlock) % UnlockManager.Instance.unlockEveryXStages == 0)
		{
			if (unlockableUnits.Count > 0)
			{
				int index = Random.Range(0, unlockableUnits.Count);
				AddUnit(unlockableUnits[index]);
				result = unlockableUnits[index].prefab;
				unlockableUnits.RemoveAt(index);
			}
		}

		return result;
	}

	public void UnlockScheduledUnits(int index)
	{
		// Out-of-range indices clamp to the first or last schedule rather than failing.
		index = Mathf.Clamp(index, 0, scheduledUnits.Length - 1);
		var units = scheduledUnits[index];
		foreach (var unit in units.list)
		{
			AddUnit(unit);
		}
	}

	public void UnlockAllUnits()
	{
		// Unlock all scheduled units in all sets
		for (int i = 0; i < scheduledUnits.Length; ++i)
		{
			UnlockScheduledUnits(i);
		}

		// Add any leftovers
		for (int i = 0; i < unlockableUnits.Count; ++i)
		{
			AddUnit(unlockableUnits[i]);
		}
		unlockableUnits.Clear();
	}

	public List<UnlockableUnit> PickGirders(int count = -1)
	{
		return PickUniqueUnits(girderPrefabs, count);
	}

	public List<UnlockableUnit> PickLaunchers(int count = -1)
	{
		return PickUniqueUnits(launcherPrefabs, count);
	}

	public List<UnlockableUnit> PickThrusters(int count = -1)
	{
		return PickUniqueUnits(thrusterPrefabs, count);
	}

	public List<UnlockableUnit> PickCaps(int count = -1)
	{
		return PickUniqueUnits(capPrefabs, count);
	}

	/// <summary>
	/// Caps are not included here.
	/// </summary>
	public List<Unit> GetUnlockedUnits()
	{
		List<Unit> prefabs = new List<Unit>();

		foreach (var unlockable in girderPrefabs)
		{
			prefabs.Add(unlockable.prefab);
		}

		foreach (var unlockable in launcherPrefabs)
		{
			prefabs.Add(unlockable.prefab);
		}

		foreach (var unlockable in thrusterPrefabs)
		{
			prefabs.Add(unlockable.prefab);
		}

		return prefabs;
	}

	public bool IsUnitUnlockable(Unit unitPrefab)
	{
		foreach (var unlockable in unlockableUnits)
		{
			if (unlockable.prefab == unitPrefab)
			{
				return true;
			}
		}

		foreach (var listHolder in scheduledUnits)
		{
			foreach (var unlockable in listHolder.list)
			{
				if (unlockable.prefab == unitPrefab)
				{
					return true;
				}
			}
		}

		return false;
	}

	public bool IsUnitUnlocked(Unit unitPrefab)
	{
		var unlocked = GetUnlockedUnits();

		foreach (var unit in unlocked)
		{
			if (unit == unitPrefab)
			{
				return true;
			}
		}

		return false;
	}

	public AIShip PickRandomShip()
	{
		return shipTypes[Random.Range(0, shipTypes.Length)].prefab;
	}

	public AIShip PickShip(int relativeLevel)
	{
		var candidates = new List<ShipType>();
		for (int i = 0; i < shipTypes.Length; ++i)
		{
			if(shipTypes[i].levelMin <= relativeLevel && relativeLevel <= shipTypes[i].levelMax)
			{
				candidates.Add(shipTypes[i]);
			}
		}

		int totalWeight = 0;
		for (int i = 0; i < candidates.Count; ++i)
		{
			totalWeight += candidates[i].weight;
		}

		// With no candidates, or all weights zero, the range is empty, Random.Range returns 0 and
		// null is returned.
		int choice = Random.Range(0, totalWeight);
		totalWeight = 0;
		for (int i = 0; i < candidates.Count; ++i)
		{
			totalWeight += candidates[i].weight;
			if (choice < totalWeight)
			{
				return candidates[i].prefab;
			}
		}

		return null;
	}

	/// <summary>
	/// Returns count units without repeats; a negative count means all. Units with weight below 1
	/// are always included and count towards the total.
	/// </summary>
	private List<UnlockableUnit> PickUniqueUnits(List<UnlockableUnit> units, int count = -1)
	{
		List<UnlockableUnit> result = new List<UnlockableUnit>();

		if (count < 0)
			count = units.Count;

		if (count < units.Count)
		{
			// Create filtered list of primaries to use as first choice
			List<UnlockableUnit> primaries = new List<UnlockableUnit>();
			foreach (var candidate in units)
			{
				if (!candidate.prefab.secondary)
				{
					primaries.Add(candidate);
				}
			}

			// Create list to pick from
			List<UnlockableUnit> items = new List<UnlockableUnit>(units);

			// Remove rare modules from list to be included: these don't need
			// to be chosen but will be appended to the returned list
			foreach (var unit in units)
			{
				if (unit.populationWeight < 1)
				{
					items.Remove(unit);
					result.Add(unit);
				}
			}

			bool primaryPicked = false;

			// The first pick comes from primaries only, so a non-secondary unit leads when one
			// exists; that pick may duplicate a rare unit already in the result.
			for (int i = result.Count; i < count; ++i)
			{
				UnlockableUnit unit;

				if (!primaryPicked)
				{
					primaryPicked = true;
					unit = PickUnit(primaries);
				}
				else
				{
					unit = PickUnit(items);
				}

				items.Remove(unit);
				result.Add(unit);
			}
		}
		else
		{
			// Use all of them - no need to choose, include all
			foreach (var unit in units)
			{
				result.Add(unit);
			}
		}

		return result;
	}

	private UnlockableUnit PickUnit(List<UnlockableUnit> items)
	{
		int totalWeight = 0;
		for (int i = 0; i < items.Count; ++i)
		{
			var unlockable = items[i];
			totalWeight += unlockable.populationWeight;
		}
		// Roll in [0, total); weights 2 and 1 give the first item rolls 0 to 1 and the second roll
		// 2.
		int roll = Random.Range(0, totalWeight);

		UnlockableUnit chosenUnlockable = null;
		totalWeight = 0;
		for (int i = 0; i < items.Count; ++i)
		{
			var unlockable = items[i];
			totalWeight += unlockable.populationWeight;
			if (roll < totalWeight)
			{
				chosenUnlockable = unlockable;
				break;
			}
		}

		return chosenUnlockable;
	}

	private void AddUnit(UnlockableUnit unit)
	{
		if (unit.prefab == null)
			return;

		// The unlocked flag makes repeat calls no-ops, keeping the type lists free of duplicates.
		if (unit.unlocked)
			return;

		unit.unlocked = true;
		print("Unlocked module " + unit.prefab.externalName);

		if (unit.prefab.GetUnitType() == Unit.UnitType.Girder)
		{
			AddUnit(girderPrefabs, unit);
		}
		else if (unit.prefab.GetUnitType() == Unit.UnitType.Launcher)
		{
			AddUnit(launcherPrefabs, unit);
		}
		else if (unit.prefab.GetUnitType() == Unit.UnitType.Thruster)
		{
			AddUnit(thrusterPrefabs, unit);
		}

		// Siphon associated caps
		foreach(var cap in capUnits)
		{
			if(cap.prefab == unit.prefab)
			{
				AddUnit(capPrefabs, cap);
				break;
			}
		}
	}

	private void AddUnit(List<UnlockableUnit> items, UnlockableUnit unit)
	{
		items.Add(unit);
	}

	private void BuildUnitLookup()
	{
		UnitLookup = new Dictionary<string, Unit>();

		// Add all units based on lists.
		foreach (var listHolder in scheduledUnits)
		{
			foreach (var unlockable in listHolder.list)
			{
				AddUnitPrefabToLookup(unlockable.prefab);
			}
		}

		foreach (var unlockable in unlockableUnits)
		{
			AddUnitPrefabToLookup(unlockable.prefab);
		}

		foreach (var unlockable in capUnits)
		{
			AddUnitPrefabToLookup(unlockable.prefab);
		}

		// Finally add special units that aren't otherwise tracked.
		foreach (var unit in specialUnits)
		{
			AddUnitPrefabToLookup(unit);
		}
	}

	private void AddUnitPrefabToLookup(Unit prefab)
	{
		// The first prefab with a given serialized name wins; later duplicates are ignored.
		if (!UnitLookup.ContainsKey(prefab.serializedName))
		{
			UnitLookup.Add(prefab.serializedName, prefab);
		}
	}
}
