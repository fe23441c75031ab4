using UnityEngine;

/// <summary>
/// Completes on the fire control, as remapped.
/// </summary>
public class TutorialStepShoot : TutorialStep {

  protected override void Advice() {
    base.Advice();
    Global.Instance.ShootingAllowed = true;
  }

  protected override void Update() {
    base.Update();

    if (monitor) {
      if (ControlMap.Instance.Check("FireWeapons")) {
        Complete();
      }
    }
  }
}
