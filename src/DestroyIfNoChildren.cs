using UnityEngine;

// Destroys the object when it has no children
public class DestroyIfNoChildren : MonoBehaviour
{
	private void Update ()
	{
		// The check runs every frame, so an object that starts out empty is destroyed on its first
		// Update.
		if (transform.childCount <= 0)
		{
			Destroy(gameObject);
		}
	}
}
