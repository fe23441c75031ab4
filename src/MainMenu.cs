/*
 * Drives the title screen. It either jumps straight to the menu when PersistentState asks for
 * that, or plays a company splash and then a title card with music before showing the menu. Each
 * screen is a GameObject switched by HideAll and the Show methods, which UI buttons also call.
 * Every path into the game saves progress and then loads the "default" scene.
 */
using UnityEngine;
using UnityEngine.CrashLog;
using System;
using System.Collections;
using System.Reflection;
using UnityEngine.UI;

public class MainMenu : MonoBehaviour {

	public Canvas chatterCanvas;
	public GameObject menu;
	public GameObject menuUi;
	public GameObject menuMask;
	public GameObject staticElementsCamera;
	public GameObject title;
	public GameObject earlyAccess;
	public GameObject company;
	public GameObject options;
	public GameObject credits;
	public GameObject updates;
	public Button continueButton;
	public Button tutorialButton;
	public Text versionText;

	public Dialogue intro;

	void Awake() {
		chatterCanvas.gameObject.SetActive(true);
		// Reads the vSync preference that Options writes, defaulting to on.
		QualitySettings.vSyncCount = PlayerPrefs.GetInt("vSync", 1);
	}

	// Use this for initialization
	void Start () {
		HideAll();
		
		// The flag is cleared here so only one menu load skips the splash.
		if (PersistentState.Instance.skipToMenu) {
			PersistentState.Instance.skipToMenu = false;
			ShowMenu();
		}
		else {
			StartCoroutine("MenuSequence");
		}

		// The label shows a time derived from the assembly version: Build days plus Revision*2
		// seconds after a fixed base. For example, Build 5000 and Revision 21600 mean 5000 days
		// and 12 hours.
		var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
		
		var y2000 = new DateTime(2000, 1, 1, 0, 0, 0);
		var span = new TimeSpan(version.Build, 0, 0, version.Revision * 2);
		var buildTime = y2000 + span;
		var buildTimeString = buildTime.ToString();
		
		versionText.text = buildTimeString;
		
		// PersistentState survives scene loads, so this flag stops the crash reporter from being
		// initialized again on later menu visits.
		if (!PersistentState.Instance.crashReportingInitialized) {
			CrashReporting.Init("YOUR_CRASH_REPORTING_APP_ID", buildTimeString.Replace(" ", "_"), SystemInfo.deviceUniqueIdentifier);
			PersistentState.Instance.crashReportingInitialized = true;
		}
	}
	
	// Update is called once per frame
	void Update () {
		// The tutorial button appears only once the tutorial is marked done, either in saved
		// progress or in PlayerPrefs.
		tutorialButton.gameObject.SetActive(PersistentState.Instance.progress.tutorial || PlayerPrefs.HasKey("Tutorial"));
	}

	public IEnumerator MenuSequence() {
		yield return new WaitForSeconds(0.5f);

		HideAll();
		staticElementsCamera.GetComponent<Animator>().SetTrigger("Start Zoom");
		company.SetActive(true);
		yield return StartCoroutine(Wait.Instance.WaitForInputOrTime(3.0f));

		HideAll();
		staticElementsCamera.GetComponent<Animator>().SetTrigger("End Zoom");
		title.SetActive(true);
		
		// The title playlist is set not to loop, so the wait lasts one clip plus 0.8 seconds
		// unless input cuts it short.
		MasterAudio.ChangePlaylistByName("PlaylistController1", "Title", true);
		PlaylistController playlistController = PlaylistController.InstanceByName("PlaylistController1", true);
		playlistController.loopPlaylist = false;
		yield return StartCoroutine(Wait.Instance.WaitForInputOrTime(playlistController.CurrentPlaylistClip.length + 0.8f));
		ShowMenu();
	}

	/// <summary>
	/// Leaves options, menuUi and menuMask as they are; ShowMenu and ShowIntro manage the last two.
	/// </summary>
	void HideAll() {
		menu.SetActive(false);
		title.SetActive(false);
		earlyAccess.SetActive(false);
		company.SetActive(false);
		credits.SetActive(false);
		updates.SetActive(false);
	}

	void ShowMenu() {
		menu.SetActive(true);
		menuUi.SetActive(true);
		menuMask.SetActive(false);
		MasterAudio.ChangePlaylistByName("PlaylistController1", "MainMenu", true);
		PlaylistController playlistController = PlaylistController.InstanceByName("PlaylistController1", true);
		playlistController.loopPlaylist = true;
	}

	public void ShowIntro() {
		// If the tutorial is already done, the intro is skipped. Otherwise the menu is masked and
		// the dialogue calls ContinueGame when it ends.
		if (PersistentState.Instance.progress.tutorial || PlayerPrefs.HasKey("Tutorial")) {
			ContinueGame();
		}
		else {
			menuUi.SetActive(false);
			menuMask.SetActive(true);
			ChatterSystem.Instance.Dialogue(intro, ContinueGame, false);
		}
	}

	public void ContinueGame() {
		PersistentState.Instance.SaveProgress();
		Application.LoadLevel("default");
	}
	
	public void StartWithTutorial() {
		// Clears both tutorial markers so that ShowIntro plays the intro dialogue.
		PersistentState.Instance.progress.tutorial = false;
		PlayerPrefs.DeleteKey("Tutorial");
		ShowIntro();
	}

	public void Sandbox() {
		PersistentState.Instance.requestSandboxMode = true;
		PersistentState.Instance.SaveProgress();
		Application.LoadLevel("default");
	}

	public void Quit() {
		Application.Quit();
	}

	public void SkipIntro() {
		ContinueGame();
	}

	public void ShowOptions() {
		HideAll();
		options.SetActive(true);
	}
	
	public void ShowCredits() {
		HideAll();
		credits.SetActive(true);
	}
	
	public void ShowUpdates() {
		HideAll();
		updates.SetActive(true);
	}
}
