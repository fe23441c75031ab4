/*
 * Step that allows movement and completes once the player ship comes within minDistance of the
 * tutorial modules object.
 */
using UnityEngine;

public class TutorialStepMove : TutorialStep {
  public float minDistance = 5.0f;

  protected override void Advice() {
    base.Advice();
    Global.Instance.MovementAllowed = true;
  }

  protected override void Update() {
    base.Update();

    if (monitor) {
      // Converting to Vector2 drops z, so only the x-y distance counts.
      float distance = Vector2.Distance(Global.Instance.playerShip.transform.position, SceneReferences.Instance.tutorialModules.transform.position);
      if (distance < minDistance) {
        Complete();
      }
    }
  }
}
