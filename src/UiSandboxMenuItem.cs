/*
 * Gates one sandbox menu entry behind a stage requirement and remembers it once met. Awake makes
 * sure PersistentState holds an entry for serializedName; each OnEnable recomputes the unlock from
 * stage progress, ORs in the stored flag and a PlayerPrefs flag, writes the result back, then
 * shows the requirement text or enables the child controls.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiSandboxMenuItem : MonoBehaviour {
    public string serializedName; // For saving unlocked state
    public StarterKit unlockRequirementKit;
    public int unlockRequirementStage;
    public Text unlockRequirementText;

    void Awake() {
        // Add this item to the PersistentState, if it isn't there already
        if (!PersistentState.Instance.allSandboxMenuItemData.ContainsKey(serializedName)) {
            PersistentState.Instance.allSandboxMenuItemData.Add(serializedName, new SandboxMenuItemData());
        }
    }

    void OnEnable() {
        bool unlocked = false;
        if (unlockRequirementKit == null) {
            // With no kit set, any kit counts, through the overall highest stage reached.
            unlocked = PersistentState.Instance.HighestStageReached >= unlockRequirementStage;
        } else {
        // Check if any AIs have this item unlocked. Scanning allKitProgress and PlayerPrefs, because allKitProgress stops saving after 5 AI kits unlocked.
            bool kitReachedStage = PersistentState.Instance.allKitProgress[unlockRequirementKit.savedGameName].highStage >= unlockRequirementStage;
            // The PlayerPrefs key is the kit's savedGameName plus "HighStage"; the -1 default
            // fails any requirement of 0 or more.
            bool prefsReachedStage = PlayerPrefs.GetInt(unlockRequirementKit.savedGameName + "HighStage", -1) >= unlockRequirementStage;
            unlocked = kitReachedStage || prefsReachedStage;
        }

        // Check if the player has this item unlocked.
        bool previouslyUnlocked = PersistentState.Instance.allSandboxMenuItemData[serializedName].unlocked;
        bool unlockedInPrefs = PlayerPrefs.GetInt(serializedName, -1) == 1;
        // Unlocking is sticky: a stored true is never turned back to false here.
        unlocked = previouslyUnlocked || unlockedInPrefs || unlocked;

        PersistentState.Instance.allSandboxMenuItemData[serializedName].unlocked = unlocked;

        unlockRequirementText.gameObject.SetActive(!unlocked);

        if (!unlocked) {
            var levelName = Global.Instance.levelNames[unlockRequirementStage];
            // Stages are zero-based in code and one-based in the text: a requirement of 2 uses
            // levelNames[2] and reads "Stage 3".
            var requirement = "Reach " + levelName + " (Stage " + (unlockRequirementStage + 1) + ") with ";
            if (unlockRequirementKit) {
                requirement += unlockRequirementKit.externalName;
            } else {
                requirement += "any kit";
            }
            requirement += " to unlock";
            unlockRequirementText.text = requirement;
        }

        // A locked item leaves every child Selectable non-interactable.
        Selectable[] selectables = GetComponentsInChildren<Selectable>();
        foreach (var selectable in selectables) {
            selectable.interactable = unlocked;
        }

    }

}
