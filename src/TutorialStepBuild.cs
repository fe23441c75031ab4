/*
 * Step that allows ship building once its hint shows and completes when the player ship has at
 * least minUnits units.
 */
using UnityEngine;

public class TutorialStepBuild : TutorialStep {
  public int minUnits = 2;

  protected override void Advice() {
    base.Advice();
    Global.Instance.ShipConstructionAllowed = true;
  }

  protected override void Update() {
    base.Update();

    if (monitor) {

      if (Global.Instance.playerShip.GetUnitCount() >= minUnits) {
        Complete();
      }

    }
  }
}
