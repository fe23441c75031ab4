using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// Blip attached to ships, so they can be captioned and tracked if offscreen.
/// </summary>
public class UiShipCaption : Blip {
    // Ship captions also display any Bonus upgrades the ship picked up since the last reset.
    public GameObject bonusList;
    public UiShipCaptionBonus shipCaptionBonusPrefab;
    [HideInInspector]
    public AIShip ship;

    /// <summary>
    /// Subscribes after the first caption so later losses of parts rebuild the list.
    /// </summary>
    protected override void Start() {
        base.Start();
        UpdateCaption();
        ship.OnUnitDestroyed += OnUnitDestroyed;
    }

    void OnUnitDestroyed(Unit unit, Cluster culprit) {
        UpdateCaption();
    }

    /// <summary>
    /// Rebuilds the whole list: duplicate bonuses are merged into one entry with a count, e.g.
    /// three girders with one bonus show "Nickname (x3)".
    /// </summary>
    public void UpdateCaption() {
        // Wipe standing bonus list
        foreach (Transform child in bonusList.transform) {
            // Destroy is deferred to the end of the frame, so iterating the children while
            // destroying them is allowed.
            Destroy(child.gameObject);
        }
        // Make new display list of bonuses
        var upgradeGirders = ship.GetUpgradeGirders();
        var bonusCounts = new Dictionary<string, int>();
        foreach (var girder in upgradeGirders) {
            if (bonusCounts.ContainsKey(girder.bonus.name)) {
                bonusCounts[girder.bonus.name]++;
            } else {
                bonusCounts.Add(girder.bonus.name, 1);
            }
        }
        foreach (var b in bonusCounts) {
            var newBonus = Instantiate(shipCaptionBonusPrefab) as UiShipCaptionBonus;
            newBonus.transform.SetParent(bonusList.transform, false);
            var bonus = BonusManager.Instance.GetBonus(b.Key);
            newBonus.bonusIcon.sprite = bonus.uiIcon;
            newBonus.bonusNickname.text = bonus.nickname;
            if (b.Value > 1) {
                newBonus.bonusNickname.text += " (x" + b.Value + ")";
            }
        }
    }
}
