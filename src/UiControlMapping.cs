/*
 * One clickable binding cell. RequestEdit forwards to the owning map, and UpdateText shows the
 * primary or alternate key name chosen by alt, using fields the map sets right after creating it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiControlMapping : MonoBehaviour {
  public Text control;
  [HideInInspector] public UiControlMap map;
  [HideInInspector] public ControlMapping mapping;
  [HideInInspector] public bool alt;

  public void Start() {
    UpdateText();
  }

  public void RequestEdit() {
    map.RequestEdit(this, alt);
  }

  public void UpdateText() {
    control.text = alt ? mapping.CurrentAltMapping.ToString() : mapping.CurrentMapping.ToString();
  }
}
