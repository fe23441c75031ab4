// Scene "default" built in code, as its scene file would hold it: camera, controls, object pool, Master Audio,
// chatter, achievements, SceneReferences with the canvas groups (kit select, ship history, HUD, pause, options,
// stage begin/end, progress, game over, credits, epilogue, sandbox menu, tutorial UI, header, objective, fader),
// the world anchors, and Global with its data (the prefabs and their lists come from Prefabs.Build).
// Order: SceneReferences wakes before Global, Global before anything reading Global.Instance
// in Awake/OnEnable (the canvas groups, the parallax background, the Background scene Global.Awake loads).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// This builds the default scene's objects in code. Most objects start inactive and are woken in a
/// set order at the end of Build.
/// </summary>
static class GameScene
{
	public static void Build()
	{
		// Global starts inactive, so Data and Prefabs.Build can fill its fields before its Awake
		// runs.
		GameObject globalGo = SceneKit.Go("Global", null, false);
		Global g = globalGo.AddComponent<Global>();
		// The camera takes cameraZBuildDefault from a Global that was just added, so that value is
		// the field's initial one.
		SceneKit.MainCamera(g.cameraZBuildDefault);
		SceneKit.Controls();
		GameObject pool = SceneKit.Go("ObjectPoolManager", null, false);
		// The pool's list is assigned while the object is inactive, then the pool is activated.
		pool.AddComponent<ObjectPoolManager>().objectPools = new List<ObjectPool>();
		pool.SetActive(true);
		MasterAudio audio = SceneKit.Audio("PlaylistController1", "PlaylistController2", "PlaylistController3");
		// Four fixed playlists are made. Each name in g.playlists also gets three numbered copies,
		// e.g. "Drift1" to "Drift3" and "Pulse1" to "Pulse3", all given the same 120f.
		foreach (string p in new[] { "Build", "FinalStage", "FinaleDialogue", "FinaleEpilogue" })
			SceneKit.Playlist(audio, p, 120f);
		g.playlists = new[] { "Drift", "Pulse" };
		foreach (string p in g.playlists)
			for (int i = 1; i <= 3; i++)
				SceneKit.Playlist(audio, p + i, 120f);
		SceneKit.Chatter();

		SceneReferences refs = References(g);
		// Data must run before Achievements, which reads g.levelCount to set the stage target.
		Data(g);
		Prefabs.Build(g);
		GameObject achievements = Achievements(g);
		// Activation follows the order in the header: SceneReferences, then Global, then the
		// achievements, the canvas, the parallax background and the tutorial modules.
		refs.gameObject.SetActive(true);
		globalGo.SetActive(true);
		achievements.SetActive(true);
		refs.canvas.gameObject.SetActive(true);
		refs.parallaxBackground.SetActive(true);
		refs.tutorialModules.SetActive(true);
	}

	// Global's own values: release values for the tunables, small content for the lists.
	static void Data(Global g)
	{
		// Four levels size stageIntros and subsequentStageIntros here. They also make REACH_PLUTO
		// target stage index 3 and fix the Background scene's stage scenery count.
		g.levelCount = 4;
		g.levelColors = new[] {
			new Color(0.55f, 0.85f, 0.55f), new Color(0.45f, 0.7f, 1f), new Color(0.75f, 0.5f, 1f),
			new Color(1f, 0.6f, 0.25f), new Color(1f, 0.25f, 0.25f),
		};
		g.levelNames = new[] { "Outer Rim", "Ice Fields", "Wreck Belt", "Pluto" };
		g.population = new Global.Population();
		// The chained assignment gives attach and detach the same shake values; as a Vector3 is a
		// struct, each field holds its own copy.
		g.attachShakeAmount = g.detachShakeAmount = new Vector3(0.1f, 0.1f, 0f);
		g.attachShakeTime = g.detachShakeTime = 0.2f;
		g.warpOutShakeAmount = new Vector3(0.4f, 0.4f, 0f);
		g.warpOutShakeTime = 3f;
		g.unitColorMaterial = new Material { name = "UnitColor" };

		// Each string argument holds several entries separated by \n, and each becomes its own
		// TextAsset per persona.
		g.chatterPersonas = new[] {
			Persona("Scrapper", "Rusty\nMags\nKnuckles", "Nice day for salvage.\nAnyone seen my wrench?",
				"You look like spare parts!\nHold still.", "Open fire!\nTake that!", "I'm out of here!\nRetreat!",
				"Not my ship!\nMayday!", "Your parts are mine now."),
			Persona("Trader", "Vera\nSol\nDuke", "Buying scrap, selling scrap.\nQuiet out here.",
				"Bad for business, you are.\nYou'll pay for that.", "Sorry, nothing personal.\nFire!",
				"Not worth it!\nFalling back!", "My cargo!\nNo!", "Business is business."),
		};
		g.finalStageChatterPersonas = new[] {
			Persona("Peacekeeper", "Warden\nSentinel", "Sector secure.\nPatrol continues.", "Intruder sighted.",
				"Engaging.\nWeapons free.", "Withdrawing.", "Unit lost!", "Order restored."),
		};

		Transform intros = SceneKit.Go("Intros", g.transform).transform;
		DialogueParticipant captain = SceneKit.Participant("Captain", intros, true);
		DialogueParticipant pilot = SceneKit.Participant("Pilot", intros, false);
		g.stageIntros = new Dialogue[g.levelCount];
		g.subsequentStageIntros = new DialogueList[g.levelCount];
		// The intros index levelNames by stage, so levelNames needs at least levelCount entries.
		// For s = 0 this gives "Stage1Intro" with "This is Outer Rim."
		for (int s = 0; s < g.levelCount; s++)
		{
			g.stageIntros[s] = Talk("Stage" + (s + 1) + "Intro", intros, captain, "This is " + g.levelNames[s] + ".", pilot, "Keep the guns warm.");
			g.subsequentStageIntros[s] = new DialogueList { list = new[] { Talk("Stage" + (s + 1) + "Again", intros, pilot, "Back in " + g.levelNames[s] + ".") } };
		}
		g.commonStageIntros = new DialogueList { list = new[] {
			Talk("CommonIntro1", intros, captain, "Find someone bigger than us.", pilot, "Then take them apart."),
			Talk("CommonIntro2", intros, pilot, "New sector, same scrap."),
		} };
	}

	static TextAsset Lines(string name, string text)
	{
		return SceneKit.TextFile(name, text);
	}

	static ChatterPersona Persona(string name, string names, string idle, string aggro, string attack, string flee, string dying, string gameOver)
	{
		return new ChatterPersona {
			portrait = SceneKit.BlankSprite(name + "Portrait"),
			namesFile = Lines(name + "Names", names),
			idleChatterFile = Lines(name + "Idle", idle),
			aggroChatterFile = Lines(name + "Aggro", aggro),
			attackChatterFile = Lines(name + "Attack", attack),
			fleeChatterFile = Lines(name + "Flee", flee),
			dyingChatterFile = Lines(name + "Dying", dying),
			gameOverChatterFile = Lines(name + "GameOver", gameOver),
		};
	}

	// Pairs of (participant, line).
	static Dialogue Talk(string name, Transform parent, params object[] pairs)
	{
		Dialogue d = SceneKit.Go(name, parent).AddComponent<Dialogue>();
		// The line count is pairs.Length / 2, so an odd trailing element is dropped. A participant
		// and line given in the wrong order fail their casts.
		d.lines = new DialogueLine[pairs.Length / 2];
		for (int i = 0; i < d.lines.Length; i++)
			d.lines[i] = new DialogueLine { participant = (DialogueParticipant)pairs[2 * i], line = (string)pairs[2 * i + 1] };
		return d;
	}

	// One achievement of each kind (inactive; it wakes after Global, whose SandboxMode it reads); AchievementManager
	// clones them only behind the licence check.
	static GameObject Achievements(Global g)
	{
		// The manager starts inactive and is activated in Build after Global.
		GameObject go = SceneKit.Go("AchievementManager", null, false);
		AchievementManager m = go.AddComponent<AchievementManager>();
		AchievementDestroy destroy = NewAchievement<AchievementDestroy>("KILL_NEMESIS");
		destroy.nemesisOnly = true;
		destroy.requiredUnits = new Unit[0];
		AchievementStage stage = NewAchievement<AchievementStage>("REACH_PLUTO");
		// With levelCount 4, the target is stage index 3, the last entry in levelNames.
		stage.targetStage = g.levelCount - 1;
		AchievementUnlockKit kit = NewAchievement<AchievementUnlockKit>("UNLOCK_KIT");
		// The kit is the last element of unlockManagerPrefab's starterKits array.
		kit.kit = g.refs.unlockManagerPrefab.starterKits[g.refs.unlockManagerPrefab.starterKits.Length - 1];
		AchievementDestroyMissile missiles = NewAchievement<AchievementDestroyMissile>("SHOOT_MISSILES");
		missiles.steamStatName = "missiles_destroyed";
		missiles.targetCount = 10;
		Achievement share = NewAchievement<AchievementShare>("SHARE_SHIP");
		share.allowedInSandbox = true;
		// Six achievements are listed; SCARE_ENEMY keeps only the defaults NewAchievement sets.
		m.achievements = new Achievement[] { destroy, stage, kit, missiles, share, NewAchievement<AchievementEnemyFlee>("SCARE_ENEMY") };
		return go;
	}

	static T NewAchievement<T>(string steamName) where T : Achievement
	{
		// Each achievement lives on its own prefab object named after its achievement name, with
		// empty difficulty and kit arrays.
		T a = SceneKit.Prefab(steamName).AddComponent<T>();
		a.steamAchievementName = steamName;
		a.allowedDifficulties = new Difficulty[0];
		a.allowedKits = new StarterKit[0];
		return a;
	}

	// SceneReferences (inactive until the caller wakes it) with the canvas (inactive) and the world anchors.
	static SceneReferences References(Global g)
	{
		SceneReferences r = SceneKit.Go("SceneReferences", null, false).AddComponent<SceneReferences>();
		r.gameplayEntities = SceneKit.Go("GameplayEntities");
		r.cameraShakeTarget = SceneKit.Go("CameraShakeTarget");
		// The background is created inactive and is activated last in Build.
		r.parallaxBackground = ParallaxBackground();
		// Under gameplayEntities, so the floating origin carries it along with the modules it drops.
		r.tutorialModules = SceneKit.Go("TutorialModules", r.gameplayEntities.transform, false);
		// The anchor's world position is where TutorialModules scatters its modules.
		r.tutorialModules.transform.position = new Vector3(12f, 0f, 0f);
		r.tutorialModules.AddComponent<TutorialModules>();

		// The canvas starts inactive, so none of its groups wake until Build activates it after
		// Global.
		GameObject canvasGo = SceneKit.Ui("Canvas", null, false);
		r.canvas = canvasGo.AddComponent<Canvas>();
		Transform c = canvasGo.transform;
		r.kitSelect = KitSelect(c);
		r.shipHistory = ShipHistory(c, g);
		r.gameplay = Gameplay(c, g, r);
		r.pause = Group("Pause", c);
		r.options = MainMenuScene.OptionsPanel(c, r.pause);
		AddButton(r.pause, "Resume", () => g.Pause(false));
		// Options swaps panels: pause hides and options shows.
		AddButton(r.pause, "Options", () => {
			r.pause.SetActive(false);
			r.options.SetActive(true);
		});
		// Leaving the scene from the pause panel unpauses first, so game time runs in the scene it loads.
		AddButton(r.pause, "Restart", () => { g.Pause(false); g.Restart(); });
		AddButton(r.pause, "Main Menu", () => { g.Pause(false); g.MainMenu(); });
		AddButton(r.pause, "Sandbox", () => { g.Pause(false); g.Sandbox(); });
		// Quit is passed directly, with no unpause first.
		AddButton(r.pause, "Quit", g.Quit);
		r.stageBegin = StageBegin(c);
		r.stageEnd = StageEnd(c, g);
		r.gameProgress = GameProgress(c);
		r.gameOver = GameOver(c, g);
		r.cinematic = Group("Cinematic", c);
		r.credits = Group("Credits", c);
		SceneKit.Label("CreditsText", r.credits.transform, "Credits: placeholder names");
		AddButton(r.credits, "Continue", () => {
			// The credits panel hides itself before CreditsDismissed runs.
			r.credits.SetActive(false);
			g.CreditsDismissed();
		});
		r.epilogue = Group("Epilogue", c);
		SceneKit.Label("EpilogueText", r.epilogue.transform, "And the scrap lived on. (epilogue placeholder)");
		SceneKit.Ui("EpilogueAnimation", r.epilogue.transform).AddComponent<Animator>();
		AddButton(r.epilogue, "Main Menu", g.MainMenu);
		r.sandboxMenu = SandboxMenu(c, g);
		r.sandboxMenuPrompt = Group("SandboxMenuPrompt", c);
		SceneKit.Label("Prompt", r.sandboxMenuPrompt.transform, "Tab: sandbox menu");
		TutorialUi(c, r);
		GameObject header = Group("Header", c);
		r.header = header.AddComponent<UiHeader>();
		r.header.title = SceneKit.Label("HeaderTitle", header.transform);
		r.objective = SceneKit.Label("Objective", c);
		r.playerBonuses = Group("PlayerBonuses", c);
		GameObject fader = Group("ScreenFader", c);
		// The fader image starts fully transparent.
		fader.AddComponent<Image>().color = Color.clear;
		r.screenFader = fader.AddComponent<ScreenFader>();
		return r;
	}

	static GameObject Group(string name, Transform parent)
	{
		return SceneKit.Ui(name, parent);
	}

	static Button AddButton(GameObject parent, string name, UnityAction onClick)
	{
		return SceneKit.Button(name, parent.transform, onClick);
	}

	// The child Text SceneKit gives a control (found without GetComponentInChildren: the hierarchy is inactive).
	static Text LabelOf(Component control)
	{
		// This assumes the label is the control's first child.
		return control.transform.GetChild(0).GetComponent<Text>();
	}

	static GameObject ParallaxBackground()
	{
		GameObject go = SceneKit.Go("ParallaxBackground", null, false);
		go.transform.position = new Vector3(0f, 0f, 10f);
		go.AddComponent<Parallax>();
		for (int i = 0; i < 3; i++)
		{
			GameObject dust = SceneKit.Go("Dust" + i, go.transform);
			// The three tiles sit at (-20, -8), (0, 0) and (20, 8) relative to the background.
			dust.transform.localPosition = new Vector3(-20f + 20f * i, 8f * (i - 1), 0f);
			dust.AddComponent<SpriteRenderer>().sprite = SceneKit.BlankSprite("Dust");
		}
		return go;
	}

	static GameObject KitSelect(Transform canvas)
	{
		GameObject go = Group("KitSelect", canvas);
		Transform t = go.transform;
		UiKitSelect k = go.AddComponent<UiKitSelect>();
		k.instructions = SceneKit.Label("Instructions", t, "Pick a starter kit and a difficulty, build, then jump.");
		k.kitList = SceneKit.Ui("KitList", t).transform;
		// The Jump button calls the kit select's own Exit.
		k.selectKitButton = SceneKit.Button("Jump", t, k.Exit);
		k.selectKitButtonLabel = LabelOf(k.selectKitButton);
		k.kitProgressText = SceneKit.Label("KitProgress", t);
		k.difficultyTooltip = SceneKit.Label("DifficultyTooltip", t);
		GameObject money = SceneKit.Ui("KitSelectCurrency", t);
		money.AddComponent<Text>();
		money.AddComponent<UiMetagameCurrency>();
		k.metagameCurrency = money;

		GameObject list = SceneKit.Ui("Difficulties", t);
		list.AddComponent<ToggleGroup>();
		k.difficultyList = list.AddComponent<UiDifficultyList>();
		k.difficultyList.options = new List<UiDifficultyOption>();
		GameObject option = SceneKit.Prefab("DifficultyOption");
		option.AddComponent<RectTransform>();
		option.AddComponent<Toggle>();
		UiDifficultyOption o = option.AddComponent<UiDifficultyOption>();
		o.label = SceneKit.Label("Toggle", option.transform);
		k.difficultyList.optionPrefab = o;

		GameObject row = SceneKit.Prefab("StarterKit");
		row.AddComponent<RectTransform>();
		UiStarterKit kit = row.AddComponent<UiStarterKit>();
		kit.button = SceneKit.Button("Kit", row.transform, null);
		kit.buttonLabel = LabelOf(kit.button);
		kit.status = SceneKit.Label("Status", row.transform);
		k.starterKitPrefab = kit;
		return go;
	}

	static GameObject ShipHistory(Transform canvas, Global g)
	{
		GameObject go = Group("ShipHistory", canvas);
		Transform t = go.transform;
		UiShipHistory h = go.AddComponent<UiShipHistory>();
		h.instructions = SceneKit.Label("HistoryInstructions", t);
		h.notification = SceneKit.Label("Notification", t);
		// Select ends the kit choice through Global, not through the history panel.
		h.select = SceneKit.Button("Select", t, g.EndKitChoice);
		h.historyViewButton = SceneKit.Button("History", t, h.ViewHistory);
		h.savedShipViewButton = SceneKit.Button("Favorites", t, h.ViewSavedShips);
		h.subscribedShipsViewButton = SceneKit.Button("Workshop", t, h.ViewSubscribedShips);
		h.saveButton = SceneKit.Button("Favorite", t, h.Save);
		h.saveButtonLabel = LabelOf(h.saveButton);
		h.shareButton = SceneKit.Button("Share", t, h.Share);
		h.shareButtonLabel = LabelOf(h.shareButton);
		h.browseButton = SceneKit.Button("Browse Workshop", t, h.BrowseWorkshop);
		// Refresh reuses the Workshop view handler, which reloads that list.
		h.refreshButton = SceneKit.Button("Refresh", t, h.ViewSubscribedShips);
		h.noShipHistory = SceneKit.Label("NoShipHistory", t, "No ships yet: finish a game to add its ship here.");
		h.noSavedShips = SceneKit.Label("NoSavedShips", t, "No favorite ships yet.");
		h.noSubscribedShips = SceneKit.Label("NoSubscribedShips", t, "No Workshop ships yet.");

		h.historyView = SceneKit.Ui("HistoryView", t);
		Transform hv = h.historyView.transform;
		h.prevShip = SceneKit.Button("Previous ship", hv, h.PrevShip);
		h.nextShip = SceneKit.Button("Next ship", hv, h.NextShip);
		h.position = SceneKit.Label("Position", hv);
		h.timestamp = SceneKit.Label("Timestamp", hv);

		h.savedShipView = SceneKit.Ui("SavedShipView", t);
		Transform sv = h.savedShipView.transform;
		h.savedShipList = SceneKit.Ui("SavedShipList", sv).transform;
		h.nameEntry = SceneKit.Ui("NameEntry", sv).AddComponent<InputField>();
		// The field's end-of-edit event, as a button: `type NAME` then `click Rename`.
		SceneKit.Button("Rename", sv, h.NameEntry);
		SceneKit.Button("Delete", sv, h.DeleteSavedShip);
		h.prevSavedShipSetButton = SceneKit.Button("Previous page", sv, h.PrevSavedShipSet);
		h.nextSavedShipSetButton = SceneKit.Button("Next page", sv, h.NextSavedShipSet);
		GameObject path = SceneKit.Ui("SavedShipFilePath", t);
		h.savedShipFilePath = path.AddComponent<Text>();
		// The path Text also carries a Button, so clicking the path runs OnSavedShipPathClick.
		path.AddComponent<Button>().onClick.AddListener(h.OnSavedShipPathClick);

		GameObject row = SceneKit.Prefab("SavedShip");
		row.AddComponent<RectTransform>();
		UiSavedShip saved = row.AddComponent<UiSavedShip>();
		saved.button = SceneKit.Button("Ship", row.transform, null);
		saved.buttonLabel = LabelOf(saved.button);
		h.savedShipPrefab = saved;

		Camera preview = SceneKit.Go("PreviewCamera", t).AddComponent<Camera>();
		// The preview renders into a 256 by 256 texture with a 24-bit depth buffer, not to the
		// screen.
		preview.targetTexture = new RenderTexture(256, 256, 24);
		h.previewCamera = preview;
		return go;
	}

	static GameObject Gameplay(Transform canvas, Global g, SceneReferences r)
	{
		GameObject go = Group("Gameplay", canvas);
		GameObject money = SceneKit.Ui("Currency", go.transform);
		money.AddComponent<Text>();
		money.AddComponent<UiMetagameCurrency>();
		AddButton(go, "Upgrade", g.Upgrade);
		// Leaves upgrade mode: Pause(false) is what returns the game to Gameplay at normal time.
		AddButton(go, "Done upgrading", () => g.Pause(false));
		r.upgradeCost = SceneKit.Label("UpgradeCost", go.transform);
		return go;
	}

	static GameObject StageBegin(Transform canvas)
	{
		GameObject go = Group("StageBegin", canvas);
		UiStageBegin b = go.AddComponent<UiStageBegin>();
		b.stageName = SceneKit.Label("StageName", go.transform);
		b.stageNumber = SceneKit.Label("StageNumber", go.transform);
		b.progress = SceneKit.Label("StageProgress", go.transform);
		return go;
	}

	static GameObject StageEnd(Transform canvas, Global g)
	{
		GameObject go = Group("StageEnd", canvas);
		UiStageEnd e = go.AddComponent<UiStageEnd>();
		e.countdown = SceneKit.Label("Countdown", go.transform);
		e.tip = SceneKit.Label("Tip", go.transform, "Tip: attach modules before the jump.");
		e.jumpButtonText = LabelOf(SceneKit.Button("Jump now", go.transform, g.JumpNow));
		// The early and late pairs set the scale, time and color used by the countdown's two
		// phases.
		e.countdownEarlyAnimScale = new Vector3(1.2f, 1.2f, 1f);
		e.countdownEarlyAnimTime = 0.3f;
		e.countdownLateAnimScale = new Vector3(1.6f, 1.6f, 1f);
		e.countdownLateAnimTime = 0.5f;
		e.countdownEarlyColor = Color.white;
		e.countdownLateColor = new Color(1f, 0.3f, 0.3f);
		return go;
	}

	static GameObject GameProgress(Transform canvas)
	{
		GameObject go = Group("GameProgress", canvas);
		UiGameProgress p = go.AddComponent<UiGameProgress>();
		GameObject node = SceneKit.Prefab("ProgressNode");
		node.AddComponent<RectTransform>();
		UiGameProgressNode n = node.AddComponent<UiGameProgressNode>();
		n.image = SceneKit.Ui("Marker", node.transform).AddComponent<Image>();
		n.text = SceneKit.Label("StageLabel", node.transform);
		p.nodePrefab = n;
		return go;
	}

	static GameObject GameOver(Transform canvas, Global g)
	{
		GameObject go = Group("GameOver", canvas);
		Transform t = go.transform;
		UiGameOver o = go.AddComponent<UiGameOver>();
		o.heading = SceneKit.Label("Heading", t, "Game Over");
		o.progress = SceneKit.Label("GameOverProgress", t);
		o.earnings = SceneKit.Label("Earnings", t);
		o.kitSelectDescription = SceneKit.Label("KitsUnlocked", t);
		o.sandboxNote = SceneKit.Label("SandboxNote", t);
		o.nemesisAnnounce = SceneKit.Ui("NemesisAnnounce", t);
		o.nemesisPortrait = SceneKit.Ui("NemesisPortrait", o.nemesisAnnounce.transform).AddComponent<Image>();
		o.nemesisName = SceneKit.Label("NemesisName", o.nemesisAnnounce.transform);
		o.nemesisDialogue = SceneKit.Label("NemesisDialogue", o.nemesisAnnounce.transform);
		AddButton(go, "Play again", g.Restart);
		AddButton(go, "Main Menu", g.MainMenu);
		return go;
	}

	static GameObject SandboxMenu(Transform canvas, Global g)
	{
		GameObject go = Group("SandboxMenu", canvas);
		UiSandboxMenu m = go.AddComponent<UiSandboxMenu>();

		// Both toggle sections get unlock stage 0, while the skip section below gets stage 1.
		Transform inv = MenuItem(SceneKit.Ui("SandboxInvincibility", go.transform), 0).transform;
		ToggleGroup group = inv.gameObject.AddComponent<ToggleGroup>();
		MenuToggle(inv, group, "Invincible: all", false, m.PlayerInvincibleAll);
		MenuToggle(inv, group, "Invincible: heart", false, m.PlayerInvincibleHeart);
		// The three options share one ToggleGroup, with "none" the one that starts on.
		MenuToggle(inv, group, "Invincible: none", true, m.PlayerInvincibleNone);

		Transform levels = MenuItem(SceneKit.Ui("SandboxEnemyLevels", go.transform), 0).transform;
		group = levels.gameObject.AddComponent<ToggleGroup>();
		// Rising enemy levels start on, and fixed starts off.
		MenuToggle(levels, group, "Enemy levels: rising", true, m.EnemyLevelProgressionOn);
		MenuToggle(levels, group, "Enemy levels: fixed", false, m.EnemyLevelProgressionOff);

		// The buttons come ahead of the item on its object, so they exist when the item locks them on the first open.
		GameObject skip = SceneKit.Ui("SandboxStageSkip", go.transform);
		UiStageSkipButtons s = skip.AddComponent<UiStageSkipButtons>();
		GameObject b = SceneKit.Prefab("StageSkipButton");
		b.AddComponent<RectTransform>();
		b.AddComponent<Image>();
		// The Button is added before UiStageSkipButton, and the link made with SceneKit.Call
		// routes its clicks to the script's Clicked.
		Button button = b.AddComponent<Button>();
		UiStageSkipButton sb = b.AddComponent<UiStageSkipButton>();
		sb.button = button;
		sb.text = SceneKit.Label("Button", b.transform);
		SceneKit.Call(button, sb, "Clicked");
		s.buttonPrefab = sb;
		MenuItem(skip, 1);

		AddButton(go, "Rebuild", m.Rebuild);
		return go;
	}

	static GameObject MenuItem(GameObject go, int stage)
	{
		UiSandboxMenuItem item = go.AddComponent<UiSandboxMenuItem>();
		// The item's serialized name is its object name, e.g. "SandboxInvincibility".
		item.serializedName = go.name;
		item.unlockRequirementStage = stage;
		item.unlockRequirementText = SceneKit.Label("Requirement", go.transform);
		return go;
	}

	// The toggle's starting value is set before its handler is added (no Cheats exist yet).
	static void MenuToggle(Transform parent, ToggleGroup group, string name, bool on, UnityAction<bool> handler)
	{
		// The control is created with no handler, and the handler is added only after isOn and the
		// group are set.
		Toggle t = SceneKit.Toggle(name, parent, null);
		t.isOn = on;
		t.group = group;
		t.onValueChanged.AddListener(handler);
	}

	static void TutorialUi(Transform canvas, SceneReferences r)
	{
		r.tutorialUi = Group("TutorialUi", canvas);
		Transform t = r.tutorialUi.transform;
		r.tutorialAdvice = SceneKit.Label("TutorialAdvice", t);
		// Both tutorial buttons are made with no click handler here.
		r.tutorialSkipButton = SceneKit.Button("Skip tutorial", t, null);
		// Shown by nothing in the code (Tutorial hides it); kept as the scene holds it.
		r.tutorialEndButton = SceneKit.Button("End tutorial", t, null);
		r.tutorialControls = SceneKit.Ui("TutorialControls", t);
		UiControlDisplay d = r.tutorialControls.AddComponent<UiControlDisplay>();
		d.weaponMapping = SceneKit.Label("WeaponKeys", r.tutorialControls.transform);
		d.thrusterMapping = SceneKit.Label("ThrusterKeys", r.tutorialControls.transform);
		d.zoomMapping = SceneKit.Label("ZoomKeys", r.tutorialControls.transform);
	}
}

// The loose modules the tutorial's move and build steps lead the player to: dropped as debris around this
// object once the game is in its tutorial state (the unit prefabs and Global's lookups exist by then).
public class TutorialModules : MonoBehaviour
{
	/// <summary>
	/// This flag makes the drop run once: on the first frame with a Global and a player ship. If
	/// the state is not Tutorial then, nothing is ever dropped.
	/// </summary>
	bool done;

	void Update()
	{
		Global g = Global.Instance;
		if (done || g == null || g.playerShip == null)
			return;
		done = true;
		if (g.GetState() != Global.State.Tutorial)
			return;
		// Four modules are dropped: a long girder, a launcher, a thruster and a short girder.
		Unit[] units = { g.refs.girderPrefab1x2, g.refs.launcherPrefab, g.refs.thrusterPrefab, g.refs.girderPrefab1x1 };
		for (int i = 0; i < units.Length; i++)
		{
			Unit u = units[i].NewUnit(0);
			// The angle steps a quarter turn per module, so they land 2.5 units right, above, left
			// and below this object, e.g. the first at (14.5, 0) when it sits at (12, 0).
			float a = i * Mathf.PI * 0.5f;
			u.transform.position = transform.position + new Vector3(Mathf.Cos(a), Mathf.Sin(a), 0f) * 2.5f;
			u.NewDebris();
		}
	}
}
