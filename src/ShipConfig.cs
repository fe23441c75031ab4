using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class ShipConfig : MonoBehaviour {

	public int girderTypesMin = 1;
	public int girderTypesMax = 1;
	public int launcherTypesMin = 1;
	public int launcherTypesMax = 1;
	public int thrusterTypesMin = 1;
	public int thrusterTypesMax = 1;

	[Tooltip("Minimum percentage of wing placements that must be launchers")]
	public float launcherPercentageMin;
	[Tooltip("Minimum percentage of wing placements that must be thrusters")]
	public float thrusterPercentageMin;
	[Tooltip("Minimum number of wing placements that must be launchers")]
	public int launcherCountMin;
	[Tooltip("Minimum number of wing placements that must be thrusters")]
	public int thrusterCountMin;
	
	protected List<UnlockableUnit> girders;
	protected List<UnlockableUnit> launchers;
	protected List<UnlockableUnit> thrusters;
	protected List<UnlockableUnit> caps;

	protected virtual void Awake() {
		BuildUnitLists();
	}
	
	public virtual void BuildUnitLists() {
		// The int Random.Range excludes its maximum, so the +1 makes the Max fields inclusive:
		// 1..3 yields 1, 2 or 3 types.
		girders = UnlockManager.Instance.PickGirders(Random.Range(girderTypesMin, girderTypesMax + 1));
		launchers = UnlockManager.Instance.PickLaunchers(Random.Range(launcherTypesMin, launcherTypesMax + 1));
		thrusters = UnlockManager.Instance.PickThrusters(Random.Range(thrusterTypesMin, thrusterTypesMax + 1));
		caps = UnlockManager.Instance.PickCaps(1);
	}

	public Unit PickGirder(int maxLength = -1) {
		return PickUnit(girders, maxLength);
	}

	public Unit PickLauncher() {
		return PickUnit(launchers);
	}

	public Unit PickThruster() {
		return PickUnit(thrusters);
	}

	public Unit PickCap() {
		return PickUnit(caps);
	}

	/// <summary>
	/// Weighted pick: weights 1 and 3 give a total of 4. A roll of 0 picks the first, and 1-3 pick
	/// the second.
	/// </summary>
	private Unit PickUnit(List<UnlockableUnit> items, int maxLength = -1) {

		// A single candidate is returned without applying maxLength.
		if(items.Count == 1) {
			return items[0].prefab;
		}
		
		// A maxLength of zero or below means no length limit.
		if(maxLength > 0) {
			items = items.Where(item => item.prefab.length <= maxLength).ToList();
		}
		
		// Get total weight of items
		int totalWeight = 0;
		for (int i = 0; i < items.Count; i++) {
			totalWeight += items[i].constructionWeight;
		}
		// Set random position (0 to totalWeight-1)
		int randomWeightValue = Random.Range(0, totalWeight);
		totalWeight = 0; // now use totalWeight as the current accumulated weight
		// Iterate over the weighting field of probabilities to pick an item.
		for (int i = 0; i < items.Count; i++) {
			// Add weight of candidate
			totalWeight += items[i].constructionWeight;
			// If past the weighted position, then the candidate currently being 
			// evaluated is the item we must return.
				if (totalWeight > randomWeightValue) {
					return items[i].prefab;
				}
		}
		
		// Reached when nothing passes the length filter or all weights are zero.
		return null;
	}
}
