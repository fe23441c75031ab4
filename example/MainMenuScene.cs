// Scene "MainMenu" built in code, as its scene file would hold it: the title sequence, the menu, the intro
// dialogue, the options (volumes, screen, resolutions, control remapping), credits and updates panels.
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the main menu scene in code: camera, two music playlists, controls, a disabled chatter
/// system and a zoom animator, then a canvas whose panels are all handed to one MainMenu component
/// as fields. The canvas and the MainMenu object are created inactive and switched on only at the
/// end of Build, once every reference is assigned. The options, credits and updates panels each get
/// a Back button from Back that hides the panel and shows the menu again. OptionsPanel is internal
/// so the pause menu can reuse it, passing its own panel as the one to return to. The intro
/// dialogue is built as a child of the MainMenu object.
/// </summary>
static class MainMenuScene
{
	public static void Build()
	{
		SceneKit.MainCamera(-10f);
		MasterAudio audio = SceneKit.Audio("PlaylistController1");
		SceneKit.Playlist(audio, "Title", 4f);
		SceneKit.Playlist(audio, "MainMenu", 90f, 90f);
		SceneKit.Controls();
		SceneKit.Go("Wait").AddComponent<Wait>();
		ChatterSystem chatter = SceneKit.Chatter();
		// Disabled right after creation; the MainMenu below keeps only its Canvas, not the chatter
		// system itself.
		chatter.gameObject.SetActive(false);
		GameObject zoom = SceneKit.Go("StaticElementsCamera");
		zoom.AddComponent<Animator>();

		// Created inactive, like the MainMenu object below, so nothing on either starts before its
		// fields are filled in.
		GameObject canvasGo = SceneKit.Ui("Canvas", null, false);
		canvasGo.AddComponent<Canvas>();
		Transform canvas = canvasGo.transform;
		GameObject mainMenuGo = SceneKit.Go("MainMenu", null, false);
		MainMenu mm = mainMenuGo.AddComponent<MainMenu>();
		mm.chatterCanvas = chatter.GetComponent<Canvas>();
		mm.staticElementsCamera = zoom;

		mm.menu = SceneKit.Ui("Menu", canvas);
		mm.menuUi = SceneKit.Ui("MenuUi", mm.menu.transform);
		Transform ui = mm.menuUi.transform;
		// Continue and Tutorial are kept on MainMenu; the other menu buttons are wired here and
		// never referenced again.
		mm.continueButton = SceneKit.Button("Continue", ui, mm.ShowIntro);
		mm.tutorialButton = SceneKit.Button("Tutorial", ui, mm.StartWithTutorial);
		SceneKit.Button("Sandbox", ui, mm.Sandbox);
		SceneKit.Button("Options", ui, mm.ShowOptions);
		SceneKit.Button("Credits", ui, mm.ShowCredits);
		SceneKit.Button("Updates", ui, mm.ShowUpdates);
		SceneKit.Button("Quit", ui, mm.Quit);
		mm.versionText = SceneKit.Label("Version", mm.menu.transform);
		// The mask starts inactive and holds the Skip button that calls SkipIntro.
		mm.menuMask = SceneKit.Ui("MenuMask", mm.menu.transform, false);
		SceneKit.Button("Skip", mm.menuMask.transform, mm.SkipIntro);

		mm.company = SceneKit.Ui("Company", canvas);
		SceneKit.Label("CompanyText", mm.company.transform, "A placeholder studio presents");
		mm.title = SceneKit.Ui("Title", canvas);
		SceneKit.Label("TitleText", mm.title.transform, "SHIPS (title placeholder)");
		mm.earlyAccess = SceneKit.Ui("EarlyAccess", canvas);
		SceneKit.Label("EarlyAccessText", mm.earlyAccess.transform, "Early access");

		// The menu passed here is where the options panel's Back button returns; credits and
		// updates get the same target.
		mm.options = OptionsPanel(canvas, mm.menu);
		mm.credits = SceneKit.Ui("CreditsPanel", canvas, false);
		SceneKit.Label("CreditsText", mm.credits.transform, "Credits: placeholder names");
		Back(mm.credits, mm.menu);
		mm.updates = UpdatesPanel(canvas, mm.menu);
		// The intro is a child of the MainMenu object, so it becomes active together with it.
		mm.intro = Intro(mainMenuGo.transform);

		// Activation comes last: Unity runs Awake and OnEnable on an inactive object's components
		// only once it becomes active, and by then every mm field above is set.
		canvasGo.SetActive(true);
		mainMenuGo.SetActive(true);
	}

	// The way back a scene file would wire: hide the panel, show the menu (ShowMenu is private).
	static void Back(GameObject panel, GameObject menu)
	{
		// Each call adds its own Back button, and the lambda captures that panel and menu, so one
		// helper serves every panel.
		SceneKit.Button("Back", panel.transform, () => {
			panel.SetActive(false);
			menu.SetActive(true);
		});
	}

	// Also the pause menu's options, where Back returns to the pause panel.
	internal static GameObject OptionsPanel(Transform canvas, GameObject menu)
	{
		GameObject panel = SceneKit.Ui("OptionsPanel", canvas, false);
		Transform p = panel.transform;
		Options o = panel.AddComponent<Options>();
		// The slider callbacks drop the new value v, because SetMusicVolume and SetSfxVolume take
		// no argument.
		o.musicVolume = SceneKit.Slider("Music", p, v => o.SetMusicVolume());
		o.sfxVolume = SceneKit.Slider("Effects", p, v => o.SetSfxVolume());
		o.fullscreenToggle = SceneKit.Toggle("Full screen", p, o.ToggleFullscren);
		o.vsyncToggle = SceneKit.Toggle("VSync", p, o.ToggleVsync);
		// The toggle group receives no entries here; Options gets only the entry template, in
		// resolutionOptionPrefab.
		o.resolutionOptions = SceneKit.Ui("Resolutions", p).AddComponent<ToggleGroup>();

		// The resolution entry is built under the prefab container rather than inside the panel.
		GameObject res = SceneKit.Prefab("ResolutionOption");
		res.AddComponent<RectTransform>();
		Toggle resToggle = res.AddComponent<Toggle>();
		UiResolutionOption option = res.AddComponent<UiResolutionOption>();
		option.label = SceneKit.Label("Toggle", res.transform);
		// The toggle calls Select on the option, and that method is named by string, so renaming
		// it means changing this line as well.
		SceneKit.Call(resToggle, option, "Select");
		o.resolutionOptionPrefab = option;

		GameObject controls = SceneKit.Ui("Controls", p);
		// The back link lets the control map reach this Options component.
		UiControlMap map = controls.AddComponent<UiControlMap>();
		map.options = o;
		map.functions = SceneKit.Ui("Functions", controls.transform);
		map.mappings = SceneKit.Ui("Mappings", controls.transform);
		map.altMappings = SceneKit.Ui("AltMappings", controls.transform);
		map.directions = SceneKit.Label("Directions", controls.transform);
		// The function label and the mapping cell are templates; each cell's Button calls
		// RequestEdit on its UiControlMapping, again named by string.
		GameObject function = SceneKit.Prefab("Function");
		function.AddComponent<RectTransform>();
		map.functionPrefab = function.AddComponent<Text>();
		GameObject cell = SceneKit.Prefab("Mapping");
		cell.AddComponent<RectTransform>();
		Button cellButton = cell.AddComponent<Button>();
		UiControlMapping mapping = cell.AddComponent<UiControlMapping>();
		mapping.control = SceneKit.Label("Key", cell.transform);
		SceneKit.Call(cellButton, mapping, "RequestEdit");
		map.mappingPrefab = mapping;

		// One button resets both the Options values and the control map, in that order.
		SceneKit.Button("Reset to defaults", p, () => {
			o.ResetToDefaults();
			map.ResetToDefaults();
		});
		SceneKit.Button("Delete saved game", p, o.DeleteSavedGame);
		Back(panel, menu);
		return panel;
	}

	/// <summary>
	/// The Prev and Next buttons call UiUpdates; the text it shows in updateBody comes from the two
	/// text files built inline here.
	/// </summary>
	static GameObject UpdatesPanel(Transform canvas, GameObject menu)
	{
		GameObject panel = SceneKit.Ui("UpdatesPanel", canvas, false);
		UiUpdates u = panel.AddComponent<UiUpdates>();
		u.textFiles = new[] {
			SceneKit.TextFile("update1", "Update 1: the first placeholder release."),
			SceneKit.TextFile("update2", "Update 2: placeholder fixes and a new module."),
		};
		u.updateBody = SceneKit.Label("UpdateBody", panel.transform);
		SceneKit.Button("Prev", panel.transform, u.Prev);
		SceneKit.Button("Next", panel.transform, u.Next);
		Back(panel, menu);
		return panel;
	}

	static DialogueLine Line(DialogueParticipant who, string text, bool shake = false)
	{
		return new DialogueLine { participant = who, line = text, shake = shake };
	}

	static Dialogue Intro(Transform parent)
	{
		Dialogue intro = SceneKit.Go("Intro", parent).AddComponent<Dialogue>();
		DialogueParticipant captain = SceneKit.Participant("Captain", intro.transform, true);
		DialogueParticipant mechanic = SceneKit.Participant("Mechanic", intro.transform, false);
		// Only the middle line, the mechanic's, sets shake.
		intro.lines = new[] {
			Line(captain, "Our ship is in pieces. What is left?"),
			Line(mechanic, "A heart module and a lot of scrap!", true),
			Line(captain, "Then we build from the scrap. Let's go."),
		};
		return intro;
	}
}
