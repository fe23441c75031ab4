/*
 * Runs the control rebinding screen. Start builds a row per ControlMapping with a name label and
 * two buttons, primary and alternate, and stores the buttons on the mapping. A button calls
 * RequestEdit to begin listening. OnGUI then takes the next key or mouse press, frees that key
 * from every slot, applies it, and a one-frame transition ends the edit.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class UiControlMap : MonoBehaviour {
  public Options options;
  public GameObject functions;
  public GameObject mappings;
  public GameObject altMappings;
  public Text directions;
  public Text functionPrefab;
  public UiControlMapping mappingPrefab;
  UiControlMapping currentlyEditing;
  bool editingAlt;
  bool inTransition;

  void Start() {
    foreach (ControlMapping mapping in ControlMap.Instance.mappings) {
      Text functionText = Instantiate(functionPrefab) as Text;
      functionText.text = mapping.externalName;
      functionText.transform.SetParent(functions.transform, false);
      
      UiControlMapping mappingText = Instantiate(mappingPrefab) as UiControlMapping;
      mappingText.transform.SetParent(mappings.transform, false);
      mappingText.map = this;
      mappingText.mapping = mapping;
      mappingText.alt = false;

      UiControlMapping altMappingText = Instantiate(mappingPrefab) as UiControlMapping;
      altMappingText.transform.SetParent(altMappings.transform, false);
      altMappingText.map = this;
      altMappingText.mapping = mapping;
      altMappingText.alt = true;

      // These links let OnGUI redraw any row whose key it clears.
      mapping.uiControlMapping = mappingText;
      mapping.uiAltControlMapping = altMappingText;
    }

    directions.text = "Click to edit controls";
  }

  void OnGUI() {
    // inTransition makes the later OnGUI passes in the same frame ignore events once a key has
    // been taken.
    if (currentlyEditing && !inTransition) {

      // Check keys.
      Event e = Event.current;
      if (e.type == EventType.KeyDown || e.type == EventType.MouseDown) {
        bool okToApply = true;
        KeyCode newKey = KeyCode.None;

        // Escape cancels and Backspace unbinds. A mouse press maps button 0 to Mouse0, 1 to
        // Mouse1, and so on.
        if (e.keyCode == KeyCode.Escape) {
          
          // Cancel edit.
          okToApply = false;

        } else if (e.keyCode == KeyCode.Backspace) {

          newKey = KeyCode.None;

        } else if (e.isKey) {

          // Directly got a key.
          newKey = e.keyCode;

        } else if (e.isMouse) {

          // Translate mouse button.
          newKey = (KeyCode) ((int) KeyCode.Mouse0 + Event.current.button);

        }

        if (okToApply) {

          // Look for mapping on other functions, and clear it (unless it's "none").
          foreach (ControlMapping mapping in ControlMap.Instance.mappings) {
            // Any slot already holding the new key, including the one being edited, is set to
            // None, so each key is bound once. When the new key is None this changes no value.
            if (mapping.CurrentMapping == newKey) {
              mapping.CurrentMapping = KeyCode.None;
              mapping.uiControlMapping.UpdateText();
            }
            if (mapping.CurrentAltMapping == newKey) {
              mapping.CurrentAltMapping = KeyCode.None;
              mapping.uiAltControlMapping.UpdateText();
            }
          }
          
          // OK, apply.
          if (!editingAlt) {
            currentlyEditing.mapping.CurrentMapping = newKey;
          } else {
            currentlyEditing.mapping.CurrentAltMapping = newKey;
          }

        }

        // Regardless, show the current/cancelled mapping and transition.
        currentlyEditing.UpdateText();
        // The edited row is redrawn even on cancel, replacing the question marks with the kept
        // key, before the transition ends the edit.
        StartCoroutine(TransitionFromEditing());
      }
    }
  }

  public void RequestEdit(UiControlMapping mapping, bool alt) {
    // Only one slot is edited at a time. Requests made while another edit is pending, or in the
    // frame the last edit ends, are ignored.
    if (currentlyEditing == null) {
      currentlyEditing = mapping;
      editingAlt = alt;

      currentlyEditing.control.text = "???";
      directions.text = "Press key or mouse button (ESC to cancel, BACKSPACE to clear)";
      options.currentlyEditingControl = true;
    }
  }

  public void ResetToDefaults() {
    foreach (ControlMapping mapping in ControlMap.Instance.mappings) {
      mapping.ResetToDefault();
    }
  }
  
  IEnumerator TransitionFromEditing() {
    inTransition = true;
    // Waiting one frame keeps currentlyEditing and options.currentlyEditingControl set for the
    // rest of the frame in which the key arrived.
    yield return null;

    currentlyEditing = null;
    options.currentlyEditingControl = false;
    inTransition = false;
    directions.text = "Click to edit controls";
  }
}
