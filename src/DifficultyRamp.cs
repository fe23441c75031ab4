using UnityEngine;

/// <summary>
/// Ramp tuning: each Min value applies at start kills and each Max value at end kills.
/// </summary>
public class DifficultyRamp : MonoBehaviour
{
	// The difficulty starts ramping up when the player has accumulated this number of kills
	[Tooltip("Number of kills at which level difficulty begins to increase")]
	public int start;

	// The difficulty finishes ramping up when the player has accumulated this number of kills
	[Tooltip("Number of kills at which level difficulty stops increasing")]
	public int end = 12;

	// The higher an enemy's level, the more points it contributes to the difficulty ramp (when destroyed);
	// successive levels vary by this factor
	[Tooltip("The higher an enemy's level, the more points it contributes to the difficulty ramp (when destroyed); successive levels vary by this factor")]
	public float levelMultiplier = 1.5f;

	// The minimum and maximum quota is the average number of AIs floating around the map (at a given level of difficulty)
	[Tooltip("At the start of the difficulty ramp: the number of enemies")]
	public int aiQuotaMin = 2;
	/// <summary>
	/// The quota is an average number of enemies at once, not a hard cap.
	/// </summary>
	[Tooltip("At the end of the difficulty ramp: the number of enemies")]
	public int aiQuotaMax = 8;

	// The chance that a high-level AI is hostile (aggro), as opposed to passive
	[Tooltip("At the start of the difficulty ramp: the chance that a high-level enemy will spawn as hostile to the player")]
	public float aiAttackChanceMin = 0.4f;
	/// <summary>
	/// The Max can go above 1, so the chance may reach certainty before the ramp ends if it is used
	/// as a probability.
	/// </summary>
	[Tooltip("At the end of the difficulty ramp: the chance that a high-level enemy will spawn as hostile to the player")]
	public float aiAttackChanceMax = 1.5f;

	// The chance that a (passive) high-level AI spawns instead of a low-level one; this influences the presence of high-level enemies
	[Tooltip("At the start of the difficulty ramp: the chance that a high-level enemy will spawn")]
	public float aiHighLevelChanceMin = 0.35f;
	/// <summary>
	/// Like the attack chance, 1.2 goes past 1 at the top of the ramp.
	/// </summary>
	[Tooltip("At the end of the difficulty ramp: the chance that a high-level enemy will spawn")]
	public float aiHighLevelChanceMax = 1.2f;

	// The chance that a nemesis spawns instead of an enemy; this influences the presence of difficult enemies.
	[Tooltip("The chance that a saved nemesis will spawn (in place of a same-level enemy)")]
	public float aiNemesisChance = 0.5f;
}
