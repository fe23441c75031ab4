/*
 * Base collectible that reparents under gameplay entities on Awake; touching any collider under a
 * PlayerShip runs the PickedUp hook, then destroys the pickup.
 */
using UnityEngine;

public class Pickup : MonoBehaviour {
    private void Awake() {
        transform.parent = Global.Instance.GameplayEntities.transform;
    }

    private void OnTriggerEnter2D(Collider2D other) {
        PlayerShip playerShip = other.GetComponentInParent<PlayerShip>();
        if (playerShip) {
            PickedUp();
            Destroy(gameObject);
        }
    }

    protected virtual void PickedUp() {}
}
