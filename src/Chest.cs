/*
 * Implements a breakable chest that bursts into loose units. On a valid hit it destroys itself
 * once and plays an explosion, a shake and a sound. It then spends a random value budget on units
 * drawn by weight, filtered to unlocked ones if set, with levels around the current stage. Each
 * unit's cost grows or shrinks with its level relative to the stage. Spawned units are scattered
 * on a circle around the chest and made briefly invincible.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class WeightedUnit {
	public Unit unitPrefab;
	/// <summary>
	/// Relative chance against the other entries; a weight of 0 is never picked.
	/// </summary>
	public int weight = 1;
}

public class Chest : MonoBehaviour, IDestructible
{
	public List<WeightedUnit> units;
	public bool unlockedUnitsOnly = true;
	public float incrementalMass = 0.0f;
	public float minValue = 3;
	public float maxValue = 5;
	public int unitLevelMin = -1;
	public int unitLevelMax = 1;
	public float levelValueMultiplier = 2;
	public bool destructibleByPlayerOnly = true;
	public float unitInvincibilityDuration = 3;
	public int spawnFailLimit = 100;
	public GameObject explosionPrefab;
    public float baseMass = 1.0f;

	UnitShake unitShake;
	bool destroyed;

	void Awake() {
		transform.parent = Global.Instance.GameplayEntities.transform;
		unitShake = GetComponent<UnitShake>();
	}

	/// <summary>
	/// Any unit may hit it; the player-only rule is applied inside TakeDamage.
	/// </summary>
	public bool IsDamageableBy(Unit culpritUnit) {
		return true;
	}

	public virtual bool TakeDamage(float damage, Unit culpritUnit) {
		// A hit with no culprit unit still counts.
		if (destructibleByPlayerOnly && culpritUnit && culpritUnit.Cluster != Global.Instance.playerShip) {
			return false;
		}

		// Destroy takes effect at the end of the frame, so this transform is still used below for
		// the explosion, sound and spawn position; a second hit in that frame finds it destroyed.
		if (destroyed) {
			return false;
		}
		destroyed = true;
		Destroy(gameObject);
		if (explosionPrefab) {
			Instantiate(explosionPrefab, transform.position, transform.rotation);
		}

		if (unitShake) {
			unitShake.DestroyedShake();
		}

		MasterAudio.PlaySound3DAtTransformAndForget("ChestDestroyed", transform);
		

		if (unlockedUnitsOnly) {
			List<WeightedUnit> unlockedUnits = new List<WeightedUnit>();
			foreach (WeightedUnit unit in units) {
				bool unitUnlockable = UnlockManager.Instance.IsUnitUnlockable(unit.unitPrefab);
				// Keeps a unit if it cannot be unlocked at all, or if it can and is unlocked.
				if (!unitUnlockable || unitUnlockable && UnlockManager.Instance.IsUnitUnlocked(unit.unitPrefab)) {
					unlockedUnits.Add(unit);
				}
			}
			// Replaces the list itself, so the filter applies to every pick below.
			units = unlockedUnits;
		}

		float availableValue = UnityEngine.Random.Range(minValue, maxValue);

		int spawnFailCount = 0;
		// Stops when the budget is spent or after spawnFailLimit consecutive misses; each
		// successful spawn resets the count.
		while (availableValue > 0 && spawnFailCount < spawnFailLimit) { //Spawn units
			//Pick a random unit type
			int weightSum = 0;
			for (int i = 0; i < units.Count; i++) {
				weightSum += units[i].weight;
			}
			// Weights 1 and 3 give a sum of 4 and a roll of 0–3. A roll of 0 selects the first
			// entry and 1–3 the second. An empty list gives a sum of 0, no pick, and a counted
			// miss.
			int rand = UnityEngine.Random.Range(0, weightSum);
			Unit randUnit = null;
			weightSum = 0;
			for (int i = 0; i < units.Count; i++) {
				weightSum += units[i].weight;
				if (rand < weightSum) {
					randUnit = units[i].unitPrefab;
					break;
				}
			}

			//Pick a random level
			int currentStage = Global.Instance.Stage;
			int minLevel = Mathf.Clamp(currentStage + unitLevelMin, 0, Global.Instance.levelCount);
			int maxLevel = Mathf.Clamp(currentStage + unitLevelMax, 0, Global.Instance.levelCount);
			// The int Range excludes its upper bound, hence the + 1; both ends are already clamped
			// to 0..levelCount.
			int randomLevel = UnityEngine.Random.Range(minLevel, maxLevel + 1);

			if (randUnit) {
				// Cost is scaled by the multiplier per level above or below the stage. A value of
				// 2 with multiplier 2 costs 4 at stage + 1 and 1 at stage - 1.
				float unitValue = randUnit.value * Mathf.Pow(levelValueMultiplier, randomLevel - currentStage);
				if (unitValue <= availableValue) {
					availableValue -= unitValue;
					spawnFailCount = 0;

					//Instantiate item
					Unit newUnit = randUnit.NewUnit(randomLevel);
					newUnit.NewDebris();
					newUnit.transform.position = transform.position;
					newUnit.transform.rotation = transform.rotation;
					PlaceRandomly(newUnit.transform, 2);
					newUnit.SetInvincible(unitInvincibilityDuration);
				} else {
					spawnFailCount++;
				}
			} else {
				spawnFailCount++;
			}
		}

		return true;
	}

	/// <summary>
	/// Offsets the position by a random point on a circle of the given radius and sets a random
	/// whole-degree z rotation (0–359).
	/// </summary>
	void PlaceRandomly(Transform t, float radius) {
		float angle = UnityEngine.Random.value * Mathf.PI * 2.0f;
		float r_x = Mathf.Sin(angle) * radius;
		float r_y = Mathf.Cos(angle) * radius;
		t.position += new Vector3(r_x, r_y);
		t.rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));
	}
}
