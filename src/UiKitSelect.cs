/*
 * Runs the starter kit screen. Start creates an entry per kit and reports kits that are already
 * unlocked to Global. Each frame the select button, instructions and difficulty list show only
 * while a kit is chosen. The button reads as a jump or an unlock requirement, and hovering a
 * difficulty shows its description. Exit ends kit choice only for an unlocked kit.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiKitSelect : MonoBehaviour {
  public Button selectKitButton;
  public Text selectKitButtonLabel;
  public Transform kitList;
  public UiDifficultyList difficultyList;
  public UiStarterKit starterKitPrefab;
  public Text instructions;
  public GameObject metagameCurrency;
  public Text kitProgressText;
  public Text difficultyTooltip;

  void Start() {
    // Add all kits.
    for (int i = 0; i < UnlockManager.Instance.starterKits.Length; i++) {
      StarterKit kit = UnlockManager.Instance.starterKits[i];
      UiStarterKit starterKit = Instantiate(starterKitPrefab) as UiStarterKit;
      starterKit.transform.SetParent(kitList, false);

      starterKit.kit = kit;
      starterKit.kitIndex = i;
      starterKit.uiKitSelect = this;

      // Record unlocked kits for various other reasons.
      if (kit.unlocked) {
        Global.Instance.KitWasUnlocked(kit);
      }
    }

    RefreshLayout();
  }

  void Update() {
    RefreshLayout();

    StarterKit kit = UnlockManager.Instance.GetCurrentKit();
    bool kitChosen = kit != null;
    if (kitChosen) {
      
      // Unlocked?
      if (kit.unlocked) {
        selectKitButtonLabel.text = "Jump now";
      } else {
        string label;
        if (kit.unlockRequirementStage >= Global.Instance.levelCount) {
          label = "Complete game";
        } else {
          // Stages are shown counting from 1, so a requirement of 2 reads "Reach Stage 3". A
          // requirement at or past levelCount reads "Complete game".
          label = "Reach Stage " + (kit.unlockRequirementStage + 1);
        }

        if (kit.unlockRequirementKit) {
          label += " with " + kit.unlockRequirementKit.externalName;
        } else {
          label += " with any kit";
        }

        label += " to unlock";
        selectKitButtonLabel.text = label;
      }
      // A locked kit leaves the button visible but not clickable.
      selectKitButton.interactable = kit.unlocked;

      kitProgressText.text = string.Empty;

      difficultyTooltip.gameObject.SetActive(false);
      // If more than one option reports hover, the last one in the list sets the text.
      foreach (UiDifficultyOption difficultyOption in difficultyList.options) {
        if (difficultyOption.hover) {
          difficultyTooltip.gameObject.SetActive(true);
          difficultyTooltip.text = Global.Instance.difficulties[difficultyOption.difficultyIndex].description;
        }
      }
    }
  }

  void RefreshLayout() {
    StarterKit kit = UnlockManager.Instance.GetCurrentKit();
    bool kitChosen = kit != null;
    instructions.enabled = kitChosen;
    selectKitButton.gameObject.SetActive(kitChosen);
    difficultyList.gameObject.SetActive(kitChosen);
    if (!kitChosen) {
      difficultyTooltip.gameObject.SetActive(false);
    }
  }

  public void Exit() {
    StarterKit kit = UnlockManager.Instance.GetCurrentKit();
    // With no kit chosen, or a locked one, Exit does nothing.
    if (kit && kit.unlocked) {
      Global.Instance.EndKitChoice();
      UnlockManager.Instance.SaveCurrentKitState();
    }
  }
}
