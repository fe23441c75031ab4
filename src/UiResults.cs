using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine;

/// <summary>
/// Shown when the player dies.
/// </summary>
public class UiResults : MonoBehaviour {

    public Text earnings;
    public Text unlocks;

    void Start() {
        earnings.text = "You earned $" + PersistentState.Instance.CurrencyThisGame;

        // Check for any newly unlocked kits, and display a message.
        var newKits = UnlockManager.Instance.GetNewKitCount();
        // Only kits newly unlocked by this run are reported; when there are none the label is
        // blanked so no text from the scene shows.
        if (newKits > 0) {
            unlocks.text = newKits + " kit(s) unlocked!";
        } else {
            unlocks.text = string.Empty;
        }
    }
}
