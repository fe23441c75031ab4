using UnityEngine;
using System.Collections.Generic;

/*
 * A ship config that allows the user to hardcode which girders, launchers, etc. the enemy can use.
 * Useful for level design and debugging. 
 */
public class ShipConfigCustom : ShipConfig {

	public List<UnlockableUnit> customGirders;
	public List<UnlockableUnit> customLaunchers;
	public List<UnlockableUnit> customThrusters;
	public List<UnlockableUnit> customCaps;

	/// <summary>
	/// base.Awake runs first so the random lists exist. Each non-empty custom list then replaces
	/// its counterpart, and empty ones keep the random pick.
	/// </summary>
	protected override void Awake() {
		base.Awake();
		if (customGirders.Count > 0)
			girders = customGirders;
		if (customLaunchers.Count > 0)
			launchers = customLaunchers;
		if (customThrusters.Count > 0)
			thrusters = customThrusters;
		if (customCaps.Count > 0)
			caps = customCaps;
	}
}
