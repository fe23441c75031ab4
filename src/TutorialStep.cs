/*
 * Base for one tutorial step. Start plays the setup dialogue, and when it ends Advice shows the
 * hint and controls and sets monitor. Subclasses test their goal in Update only while monitor is
 * set. Complete clears it, so the goal fires once, then plays any completion dialogue before the
 * next step.
 */
using UnityEngine;

public class TutorialStep : MonoBehaviour {
  public Dialogue setup;
  public Dialogue complete;
  public string advice;

  [HideInInspector] public Tutorial tutorial;
  protected bool monitor;

  protected virtual void Awake() {
    monitor = false;
  }

  protected virtual void Start() {
    // Put up setup dialogue, then show advice.
    ChatterSystem.Instance.Dialogue(setup, Advice, true);
  }
  
  protected virtual void Advice() {
    tutorial.advice.gameObject.SetActive(true);
    tutorial.advice.text = advice;
    tutorial.controls.SetActive(true);
    monitor = true;
  }

  protected virtual void Update() {}

  protected virtual void Complete() {
    tutorial.controls.SetActive(false);
    monitor = false;

    if (complete) {
      // Prompt completion dialogue.
      ChatterSystem.Instance.Dialogue(complete, tutorial.NextStep, true);
    } else {
      // Go right to next instruction.
      tutorial.NextStep();
    }
  }
}
