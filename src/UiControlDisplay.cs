/*
 * Fills three labels with the key names currently bound to firing, ship movement and zoom. It
 * reads from ControlMap only when the object is enabled, so rebinding while it is visible does not
 * change the text.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiControlDisplay : MonoBehaviour {
  public Text weaponMapping;
  public Text thrusterMapping;
  public Text zoomMapping;

  void OnEnable() {
    ControlMapping fireMapping = ControlMap.Instance.GetMappingByName("FireWeapons");
    weaponMapping.text = fireMapping.CurrentMapping.ToString();

    ControlMapping forwardMapping = ControlMap.Instance.GetMappingByName("MoveForward");
    ControlMapping backMapping = ControlMap.Instance.GetMappingByName("MoveBackward");
    ControlMapping leftMapping = ControlMap.Instance.GetMappingByName("TurnLeft");
    ControlMapping rightMapping = ControlMap.Instance.GetMappingByName("TurnRight");
    ControlMapping leftStrafeMapping = ControlMap.Instance.GetMappingByName("MoveLeft");
    ControlMapping rightStrafeMapping = ControlMap.Instance.GetMappingByName("MoveRight");
    // Names are joined with no separator in the order forward, turn left, back, turn right, strafe
    // left, strafe right. Bindings W, A, S, D, Q, E read "WASDQE", and an unbound slot adds
    // "None".
    string thrustText =
      forwardMapping.CurrentMapping.ToString() +
      leftMapping.CurrentMapping.ToString() +
      backMapping.CurrentMapping.ToString() +
      rightMapping.CurrentMapping.ToString() +
      leftStrafeMapping.CurrentMapping.ToString() +
      rightStrafeMapping.CurrentMapping.ToString();
    string altThrustText =
      forwardMapping.CurrentAltMapping.ToString() +
      leftMapping.CurrentAltMapping.ToString() +
      backMapping.CurrentAltMapping.ToString() +
      rightMapping.CurrentAltMapping.ToString() +
      leftStrafeMapping.CurrentAltMapping.ToString() +
      rightStrafeMapping.CurrentAltMapping.ToString();
    thrusterMapping.text = thrustText;

    ControlMapping zoomInMapping = ControlMap.Instance.GetMappingByName("ZoomIn");
    ControlMapping zoomOutMapping = ControlMap.Instance.GetMappingByName("ZoomOut");
    // Zoom in comes before zoom out, in the same unseparated form.
    zoomMapping.text = zoomInMapping.CurrentMapping.ToString() + zoomOutMapping.CurrentMapping.ToString();
  }
}
