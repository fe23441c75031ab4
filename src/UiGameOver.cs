/*
 * Drives the game over screen. When enabled it shows only the heading, waits six seconds, then
 * reveals every child. It then fills in the nemesis panel, earnings, unlocked kit count and added
 * ship designs. Sandbox mode blanks the earnings and kit lines and does not activate the stage
 * progress display, but the ship design note appears in either mode.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class UiGameOver : MonoBehaviour {

  public Text heading;
  public Text progress;
  public Text earnings;
  public Text kitSelectDescription;
  public Text sandboxNote;

  public GameObject nemesisAnnounce;
  public Image nemesisPortrait;
  public Text nemesisName;
  public Text nemesisDialogue;

  /// <summary>
  /// Left null when there is no nemesis, which hides the announcement panel.
  /// </summary>
  [HideInInspector] public AIShip nemesis;

  void OnEnable() {
    StartCoroutine(Display());
  }

  IEnumerator Display() {

    // Hide everything.
    foreach (Transform child in transform) {
      child.gameObject.SetActive(false);
    }
    heading.gameObject.SetActive(true);

    // Deactivating the object stops this coroutine; enabling it again restarts from the hidden
    // state.
    yield return new WaitForSeconds(6f);

    // Show everything.
    foreach (Transform child in transform) {
      child.gameObject.SetActive(true);
    }

    // Populate nemesis announcement panel.
    if (nemesis != null) {
      nemesisPortrait.sprite = nemesis.ChatterPersona.portrait;
      nemesisName.text = nemesis.GetChatterName();
      // The nemesis level indexes levelColors directly.
      nemesisName.color = Global.Instance.levelColors[nemesis.Level];
      nemesisDialogue.text = nemesis.ChatterPersona.PickGameOverChatter();
    } else {
      nemesisAnnounce.gameObject.SetActive(false);
    }

    if (!Global.Instance.SandboxMode) {
      SceneReferences.Instance.gameProgress.SetActive(true);
      earnings.text = "You earned $" + PersistentState.Instance.CurrencyThisGame;
    } else {
      earnings.text = string.Empty;
    }

    // Unlocks?
    int newKitCount = UnlockManager.Instance.GetNewKitCount();
    if (newKitCount > 0 && !Global.Instance.SandboxMode) {
      kitSelectDescription.text = newKitCount + " kit(s) unlocked!";
    } else {
      kitSelectDescription.text = string.Empty;
    }
    
    int newShipCount = PersistentState.Instance.ShipsAddedToHistory;
    if (newShipCount > 0) {
      sandboxNote.text = newShipCount + " ship designs added!";
    } else {
      sandboxNote.text = string.Empty;
    }
  }
}
