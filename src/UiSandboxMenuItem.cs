using UnityEngine;
using UnityEngine.UI;

public class UiSandboxMenuItem : MonoBehaviour {
    public string serializedName; // For saving unlocked state
    public StarterKit unlockRequirementKit;
    public int unlockRequirementStage;
    public Text unlockRequirementText;

    /// <summary>
    /// Runs before OnEnable, so the dictionary lookup there always finds an entry for this
    /// serializedName.
    /// </summary>
    void Awake() {
        // Add this item to the PersistentState, if it isn't there already
        if (!PersistentState.Instance.allSandboxMenuItemData.ContainsKey(serializedName)) {
            PersistentState.Instance.allSandboxMenuItemData.Add(serializedName, new SandboxMenuItemData());
        }
    }

    void OnEnable() {
        bool unlocked = false;
        // With no kit requirement, any kit that reached the stage unlocks the item.
        if (unlockRequirementKit == null) {
            unlocked = PersistentState.Instance.HighestStageReached >= unlockRequirementStage;
        } else {
        // Check if any AIs have this item unlocked. Scanning allKitProgress and PlayerPrefs, because allKitProgress stops saving after 5 AI kits unlocked.
            bool c1 = PersistentState.Instance.allKitProgress[unlockRequirementKit.savedGameName].highStage >= unlockRequirementStage;
            // A missing PlayerPrefs key gives -1, which fails any requirement of stage 0 or more.
            bool c2 = PlayerPrefs.GetInt(unlockRequirementKit.savedGameName + "HighStage", -1) >= unlockRequirementStage;
            unlocked = c1 || c2;
        }

        // Check if the player has this item unlocked.
        bool c3 = PersistentState.Instance.allSandboxMenuItemData[serializedName].unlocked;
        bool c4 = PlayerPrefs.GetInt(serializedName, -1) == 1;
        bool c5 = c3 || c4;
        // Unlocking only latches on: once any source says unlocked, the saved state stays
        // unlocked.
        unlocked = c5 || unlocked;

        PersistentState.Instance.allSandboxMenuItemData[serializedName].unlocked = unlocked;

        unlockRequirementText.gameObject.SetActive(!unlocked);

        if (!unlocked) {
            // unlockRequirementStage is zero-based; stage 0 is shown as "Stage 1" and must index
            // into levelNames.
            var levelName = Global.Instance.levelNames[unlockRequirementStage];
            var s = "Reach " + levelName + " (Stage " + (unlockRequirementStage + 1) + ") with ";
            if (unlockRequirementKit) {
                s += unlockRequirementKit.externalName;
            } else {
                s += "any kit";
            }
            s += " to unlock";
            unlockRequirementText.text = s;
        }

        // Locked items stay visible but every child control is disabled.
        Selectable[] selectables = GetComponentsInChildren<Selectable>();
        foreach (var s in selectables) {
            s.interactable = unlocked;
        }

    }

}
