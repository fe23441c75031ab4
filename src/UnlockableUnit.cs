using UnityEngine;

/// <summary>
/// One entry of the unlock lists: a unit prefab and its weights when enemies pick unit types
/// (population) and when ShipConfig picks a concrete unit (construction).
/// </summary>
[System.Serializable]
public class UnlockableUnit
{
	public Unit prefab;
	[Tooltip("Weights below 1 mark rare units, which are always added to an enemy's unit types")]
	public int populationWeight = 1;
	public int constructionWeight = 1;

	[HideInInspector]
	public bool unlocked;
}
