/*
 * Health pickup that, when collected, restores every unit of the player ship and plays each unit's
 * heal effect. It then shows a "Healed!" blip, spawns the optional effect prefab and plays a 3D
 * sound at the pickup's position.
 */
using UnityEngine;

using System.Collections.Generic;

public class PickupHealth : Pickup {
    public int value;
    public GameObject pickupEffectPrefab;

    protected override void PickedUp() {
        List<Unit> units = Global.Instance.playerShip.GetUnits();
        foreach (Unit unit in units) {
            // Health is assigned 1 outright, not increased, so the result does not depend on how
            // damaged the unit was.
            unit.Health = 1;
            unit.PlayHealEffect();
        }

        // Notify with a blip
        Blip blip = Instantiate(Global.Instance.refs.blipPrefab) as Blip;
        blip.at = transform.position;
        blip.autoHide = true;
        blip.autoHideTime = 2;
        blip.label = "Healed!";

        if (pickupEffectPrefab) {
            Instantiate(pickupEffectPrefab, transform.position, transform.rotation);
        }

        MasterAudio.PlaySound3DAtTransformAndForget("HealthPackCollected", transform);
    }
}
