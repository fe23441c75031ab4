/*
 * Each frame copies the saved nemesis portrait, name and level color, using the saved persona and
 * level as array indices.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiNemesisAnnounce : MonoBehaviour {
  public Image nemesisPortrait;
  public Text nemesisName;

  void Update() {
    nemesisPortrait.sprite = Global.Instance.chatterPersonas[PersistentState.Instance.nemesisPersona].portrait;
    nemesisName.text = PersistentState.Instance.nemesisName;
    nemesisName.color = Global.Instance.levelColors[PersistentState.Instance.nemesisLevel];
  }
}
