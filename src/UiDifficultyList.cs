/*
 * Builds one toggle per difficulty in a shared toggle group and restores the saved choice from
 * PlayerPrefs, defaulting to index 0.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UiDifficultyList : MonoBehaviour {
  public UiDifficultyOption optionPrefab;
  /// <summary>
  /// Read by the kit select screen to find a hovered option.
  /// </summary>
  [HideInInspector] public List<UiDifficultyOption> options;

  void Start() {

    int savedIndex = PlayerPrefs.GetInt("Difficulty", 0);
    for (int i = 0; i < Global.Instance.difficulties.Length; i++) {
      UiDifficultyOption newOption = Instantiate(optionPrefab) as UiDifficultyOption;
      newOption.transform.SetParent(transform, false);
      newOption.difficultyIndex = i;
      options.Add(newOption);

      Toggle toggle = newOption.GetComponent<Toggle>();
      toggle.group = GetComponent<ToggleGroup>();

      // Record the saved difficulty.
      if (i == savedIndex) {
        // A saved index outside the list turns no toggle on and leaves currentDifficulty
        // unchanged.
        Global.Instance.currentDifficulty = Global.Instance.difficulties[i];
        toggle.isOn = true;
      }
    }

  }
}
