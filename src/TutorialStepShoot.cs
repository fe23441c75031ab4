using UnityEngine;

/// <summary>
/// Completes on the Space key regardless of the remapped fire control.
/// </summary>
public class TutorialStepShoot : TutorialStep {

  protected override void Advice() {
    base.Advice();
    Global.Instance.ShootingAllowed = true;
  }

  protected override void Update() {
    base.Update();

    if (monitor) {
      if (Input.GetKeyDown(KeyCode.Space)) {
        Complete();
      }
    }
  }
}
