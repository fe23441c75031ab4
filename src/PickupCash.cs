/*
 * Cash pickup that adds value to the persistent metagame currency and shows a two-second blip with
 * the amount, e.g. value 50 shows "+$50".
 */
using UnityEngine;

public class PickupCash : Pickup {
    public int value;

    protected override void PickedUp() {
        PersistentState.Instance.MetagameCurrency += value;

        // Notify with a blip
        Blip blip = Instantiate(Global.Instance.refs.blipPrefab) as Blip;
        blip.at = transform.position;
        blip.autoHide = true;
        blip.autoHideTime = 2;
        blip.label = "+$" + value;
    }
}
