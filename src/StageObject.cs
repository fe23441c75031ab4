/*
 * Holds inspector-tunable spawn, despawn and clearance radii for a stage object.
 */
using UnityEngine;

public class StageObject : MonoBehaviour {

	public float spawnRadius = 100f;
	public float despawnRadius = 120f;
	public float sameTypeRadius = 5f;
	public float clearRadius = 5f;
	public float playerClearRadius = 8f;

}
