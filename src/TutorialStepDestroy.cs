/*
 * Step that unlocks shooting, zoom and movement and completes once the shared destroyed-target
 * counter reaches targetsRequired.
 */
using UnityEngine;

public class TutorialStepDestroy : TutorialStep {
  public int targetsRequired = 3;

  protected override void Awake() {
    base.Awake();
    // Reset here so kills made before this step don't count.
    Global.Instance.tutorialTargetsDestroyed = 0;
  }

  protected override void Advice() {
    base.Advice();
    
    Global.Instance.ShootingAllowed = true;
    Global.Instance.ZoomAllowed = true;
    Global.Instance.MovementAllowed = true;
  }

  protected override void Update() {
    base.Update();

    if (monitor) {
      int remaining = targetsRequired - Global.Instance.tutorialTargetsDestroyed;
      // With 3 required and 1 destroyed, the hint ends in "(2 remaining)".
      tutorial.advice.text = advice + " (" + remaining + " remaining)";

      if (Global.Instance.tutorialTargetsDestroyed >= targetsRequired) {
        Complete();
      }
    }
  }
}
