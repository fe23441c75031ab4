/*
 * Runs a list of step prefabs one at a time, then shows optional closing text and hands control
 * back. Start begins at index -1 so the first NextStep lands on step 0. Each step calls NextStep
 * when it completes, which destroys the old step before spawning the next. The skip button and the
 * end of the list both go through Done and End, which mark the tutorial finished, call
 * doneCallback and destroy this object.
 */
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour {
  public delegate void Callback();
  public TutorialStep[] steps;
  public string endAdvice;
  [HideInInspector] public Text advice;
  [HideInInspector] public GameObject controls;

  TutorialStep currentStep;
  int currentStepIndex;

  GameObject ui;
  Button endButton;
  Button skipButton;

  public Callback doneCallback;

  void Awake() {
    ui = SceneReferences.Instance.tutorialUi;
    endButton = SceneReferences.Instance.tutorialEndButton;
    skipButton = SceneReferences.Instance.tutorialSkipButton;
    advice = SceneReferences.Instance.tutorialAdvice;
    controls = SceneReferences.Instance.tutorialControls;

    // Sanity.
    endButton.gameObject.SetActive(false);
    // Advice and controls stay hidden until a step's Advice turns them on.
    advice.gameObject.SetActive(false);
    controls.SetActive(false);
  }

  void Start() {
    ui.SetActive(true);

    // Start.
    skipButton.onClick.AddListener(() => {
      Done();
    });
    currentStepIndex = -1;
    NextStep();
  }

  public void NextStep() {

    // Cleanup current if any.
    CleanupCurrentStep();

    // Pick up next one.
    currentStepIndex++;

    if (currentStepIndex < steps.Length) {
      // There's a next step, run it.
      currentStep = Instantiate(steps[currentStepIndex]) as TutorialStep;
      // The back-reference is set after Instantiate returns, so a step's Awake cannot use it but
      // its Start can.
      currentStep.tutorial = this;
    } else {

      if (endAdvice != string.Empty) {
        // There's an end advice, show it and close up.
        advice.gameObject.SetActive(true);
        advice.text = endAdvice;
        // The closing text stays up for three seconds before Done runs.
        Invoke("Done", 3);
      } else {
        // Just close up.
        Done();
      }

    }
  }

  void CleanupCurrentStep() {
    advice.gameObject.SetActive(false);
    if (currentStep != null) {
      Destroy(currentStep.gameObject);
    }
  }

  void End(Callback callback) {
    CleanupCurrentStep();
    ui.SetActive(false);
    PersistentState.Instance.progress.tutorial = true;
    callback();
    Destroy(gameObject);
  }
  void Done() {
    End(doneCallback);
  }
}
