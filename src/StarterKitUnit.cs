/*
 * Serializable kit entry: quantity copies of prefab, each created at level.
 */
using UnityEngine;

[System.Serializable]
public struct StarterKitUnit
{
	public Unit prefab;
	public int quantity;
	public int level;
}
