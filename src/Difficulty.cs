using UnityEngine;

/**
 * A "meta" difficulty descriptor
 *
 * Either (1) a static difficulty that the player can select in advance or
 * (2) a difficulty ramp, whereby difficulty increases per the player's progress/performance
 */
public class Difficulty : MonoBehaviour
{
	// HUD label
	public string label;

	// Used by UI component
	public string description;

	// Weighted scenario sets that fill the stage slots left empty
	public ScenarioSet[] randomScenarios;

	/// <summary>
	/// -1 is the default for both grace period times.
	/// </summary>
	public float gracePeriodBaseTime = -1;

	public float gracePeriodIncrementalTime = -1;

	/// <summary>
	/// The default is 0.25 of enemy shots firing.
	/// </summary>
	public float enemyFireChance = 0.25f;
}
