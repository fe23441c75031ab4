/*
 * Step that allows zooming and completes when the camera's z is close enough to cameraZMin.
 */
using UnityEngine;

public class TutorialStepZoomOut : TutorialStep {
  public float maxZoom = 0.2f;

  protected override void Advice() {
    base.Advice();
    Global.Instance.ZoomAllowed = true;
  }

  protected override void Update() {
    base.Update();

    if (monitor) {
      
      float zoomDistance = Mathf.Abs(Camera.main.transform.position.z - Global.Instance.cameraZMin);
      // The ratio is 0 at cameraZMin and 1 at cameraZMax. For example, min -50, max -10 and camera
      // -45 give 5/40 = 0.125, which passes the 0.2 default.
      float ratio = zoomDistance / Mathf.Abs(Global.Instance.cameraZMax - Global.Instance.cameraZMin);

      if (ratio <= maxZoom) {
        Complete();
      }
    }
  }
}
