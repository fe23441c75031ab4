using UnityEngine;

/**
 * Any game object that inherits from this class becomes a child of the gameplay entities container
 */
public class GameplayEntity : MonoBehaviour
{
	private void Start ()
	{
		// Reparenting is done in Start so that Global.Instance exists, and it groups the entity
		// for the finale's mass cleanup.
		transform.parent = Global.Instance.GameplayEntities.transform;
	}
}
