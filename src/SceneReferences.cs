/*
 * Scene-wide registry of UI panels, texts, buttons, gameplay containers, the camera shake target
 * and music sources, all assigned in the Inspector and reached through a static Instance. Instance
 * is null until this component's Awake runs, so code that reads it earlier gets null.
 */
using UnityEngine;
using UnityEngine.UI;

public class SceneReferences : MonoBehaviour {
	private static SceneReferences instance;
	public static SceneReferences Instance {
		get {
			return instance;
		}
	}

	public GameObject gameplayEntities;
	public GameObject parallaxBackground;
	public Canvas canvas;
	public GameObject kitSelect;
	public GameObject shipHistory;
	public GameObject gameplay;
	public GameObject pause;
	public GameObject options;
	public GameObject stageBegin;
	public GameObject stageEnd;
	public GameObject nemesisAnnounce;
	public GameObject gameOver;
	public GameObject results;
	public GameObject epilogue;
	public GameObject credits;
	public GameObject upgrades;
	public GameObject cinematic;
	public GameObject gracePeriod;
	public GameObject gameProgress;
	public GameObject sandboxMenu;
	public GameObject sandboxMenuPrompt;
	public UiHeader header;
	public Text objective;
	public Text gracePeriodTime;
	public Text upgradeCost;
	public GameObject playerBonuses;
	public ScreenFader screenFader;
	public Button resultsContinueButton;
	public GameObject tutorialUi;
	public Button tutorialEndButton;
	public Button tutorialSkipButton;
	public Text tutorialAdvice;
	public GameObject tutorialControls;
	public GameObject tutorialModules;
	public Text achievementNotification;
    public GameObject cameraShakeTarget;
    public AudioSource[] musicLevels;

    private void Awake() {
		// The component that awakes last becomes the instance; a second SceneReferences replaces
		// the first without warning.
		instance = this;
	}
}
