/*
 * Runs one play session as a scene-wide singleton and drives it through a state machine: tutorial
 * or kit choice, then gameplay stages, with pause and upgrade screens layered on top. Each frame,
 * Update branches on the current state. In gameplay it keeps the player at the world origin by
 * shifting every tracked object, spawns and tracks enemy ships, fires radar pings and chatter, and
 * fades music layers with enemy proximity. Killing an enemy above the current stage calls
 * SetPendingStage. That starts BuildTime, which runs a grace countdown and then GoToPendingStage.
 * WarpOutSequence and WarpInSequence then carry the ship into StartStage for the new stage. Enemy
 * count, attack chance and high-level chance come from a per-stage difficulty ramp. The ramp
 * advances as kills add progress.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


/// <summary>
/// Other scripts reach this component through the static Instance, which Awake assigns, so only one
/// Global should be active per scene.
/// </summary>
public class Global : MonoBehaviour
{

	// enumerations
	/////////////////////////////////////////////

	public enum State
	{
		Gameplay,
		/// <summary>
		/// Only Pause enters and leaves this state, and leaving it always returns to Gameplay.
		/// </summary>
		Paused,
		/// <summary>
		/// Set by Upgrade, which also freezes time. In this state Update only refreshes the upgrade
		/// cost label for the current unit.
		/// </summary>
		Upgrade,
		KitChoice,
		ShipHistory,
		/// <summary>
		/// Set by StartTutorial. The tutorial's done callback moves the game on to KitChoice.
		/// </summary>
		Tutorial
	}


	//
	// authoring
	/////////////////////////////////////////////

	[Tooltip("Distance from the player ship that enemies flee when a grace period begins")]
	public float aiFleeDistance = 50.0f;
	[Tooltip("Earliest stage in which an enemy may flee upon losing all weapons")]
	public int fleeEarliestStage = 1;

	[Tooltip("Amount of currency rewarded for destroying a lowest-level enemy")]
	public int aiRewardBase = 2;

	[Tooltip("Amount added to base reward for each successive level above the lowest")]
	public int aiRewardIncremental = 2;

	[Tooltip("Factor applied to currency rewards from nemeses")]
	public float aiRewardNemesisFactor = 1.5f;

	/// <summary>
	/// Seconds between a nemesis kill and the Invoke of SpawnNemesisReward, and the distance from
	/// the nemesis's last position at which the reward appears.
	/// </summary>
	public float nemesisRewardDelay = 1.0f;
	public float nemesisRewardDistance = 5.0f;

	public bool poolUnits;

	/// <summary>
	/// Settings that UpdatePopulation reads when spawning enemies. The two quotas decide whether
	/// the next spawn is forced low or high before the ramp's random high-level chance applies.
	/// </summary>
	public Population population;
	[System.Serializable]
	public class Population
	{
		[Tooltip("Minimum number of enemies whose level <= the player's level")]
		public int aiLowLevelQuota = 1;

		[Tooltip("Minimum number of enemies whose level > the player's level")]
		public int aiHighLevelQuota = 1;

		[Tooltip("Minimum level of an enemy ship, expressed as an offset from the current stage")]
		public int aiLowLevelRange = 3;

		/// <summary>
		/// UpdatePopulation uses this value minus one as the spread above Stage + 1. With 3,
		/// high-level spawns fall between Stage + 1 and Stage + 3, and the low range of 3 gives
		/// Stage - 3 up to Stage.
		/// </summary>
		[Tooltip("Maximum level of an enemy ship, expressed as an offset from the current stage")]
		public int aiHighLevelRange = 3;

		[Tooltip("Distance at which enemies are spawned")]
		public float aiSpawnRadius = 100.0f;

		[Tooltip("Distance at which enemies are de-spawned")]
		public float aiDespawnRadius = 120.0f;

		[Tooltip("Amount of time between each enemy spawn")]
		public float spawnCooldownTime = 5.0f;

		[Tooltip("An enemy will only spawn if this radius around its potential spawn point is clear")]
		public float spawnClearRadius = 30.0f;
	}

	/// <summary>
	/// Stage index levelCount - 1 is the final stage, which spawns only the peacekeeper at level
	/// levelCount. Asking for stage levelCount outside sandbox starts the finale.
	/// </summary>
	[Tooltip("Number of levels in the game")]
	public int levelCount = 10;

	/// <summary>
	/// Indexed by Stage in StartStage and clamped to the last entry, so later stages reuse the
	/// final ramp.
	/// </summary>
	public DifficultyRamp[] difficultyRamps;
	private DifficultyRamp difficultyRamp;

	public GameObject spawnOnNemesisDestroyed;

	/// <summary>
	/// Camera z is negative, and values nearer zero bring the camera closer. UpdateCamera clamps
	/// user zoom to [cameraZMin, cameraZMax], and each key step moves it by cameraZChange.
	/// </summary>
	public float cameraZMin = -70.0f;
	public float cameraZMax = -5.0f;
	public float cameraZChange = 0.5f;
	public float cameraZChangeMousewheelFactor = 4.0f;
	public float cameraZBuildDefault = -15.0f;
	public float cameraZCombatDefault = -35.0f;

	[Tooltip("Minimum amount of time between enemy radar pings")]
	public float pingFrequencyMin = 3.0f;

	[Tooltip("Maximum amount of time between enemy radar pings")]
	public float pingFrequencyMax = 10.0f;

	[Tooltip("Minimum amount of time between non-interruptive chatter messages")]
	public float chatFrequencyMin = 3.0f;

	[Tooltip("Maximum amount of time between non-interruptive chatter messages")]
	public float chatFrequencyMax = 10.0f;

	/// <summary>
	/// Indexed by ship level for captions and by Stage + 1 for the objective. Final-stage spawns at
	/// level levelCount therefore read the entry at index levelCount.
	/// </summary>
	public Color[] levelColors;
	public string[] levelNames;

	public float unitAttachDistance = 1.5f;

	public float selectedUnitForce = 30.0f;
	public float detachSpeed = 2.0f;
	public bool keepDebris;

	[Tooltip("The color of debris modules is dimmed by this percentage")]
	public float debrisDim = 0.3f;

	[Tooltip("Build time duration in each stage")]
	public float gracePeriodBaseTime = 45.0f;
	/// <summary>
	/// GetGracePeriodTime adds this once per stage index on top of the base time, unless the
	/// current difficulty overrides both.
	/// </summary>
	public float gracePeriodIncrementalTime = 5.0f;

	[Tooltip("When leaving a stage, debris within this radius of the player is carried to the next stage")]
	public float keepDebrisRadius = 50.0f;

	[Tooltip("Once the warp is initiated, unit warp out effects start after this amount of time")]
	public float warpOutTime = 3.0f;

	[Tooltip("Once a unit's warp out effect starts, the unit fully disappears after this amount of time")]
	public float warpOutDuration = 1.6f;

	[Tooltip("After the warp-out sequence ends, the stage transition occurs after this amount of time")]
	public float stageExitTime = 5.0f;

	[Tooltip("Stage exit time when entering the first stage")]
	public float stageExitTimeShort = 2.0f;

	[Tooltip("On entering a new stage, unit warp in effects start after this amount of time")]
	public float warpInTime = 5.0f;

	[Tooltip("Once a unit's warp in effect starts, the unit fully appears after this amount of time")]
	public float warpInDuration = 1.6f;

	[Tooltip("After the warp-in sequence ends, game progress UI hides after this amount of time")]
	public float gameProgressHideDelay = 2.5f;

	[Tooltip("After the game progress UI is hidden, stage intro dialogue begins after this amount of time")]
	public float stageIntroDelay = 1.0f;

	public Vector3 attachShakeAmount;
	public float attachShakeTime;
	public Vector3 detachShakeAmount;
	public float detachShakeTime;
	public Vector3 warpOutShakeAmount;
	public float warpOutShakeTime;

	public Material unitColorMaterial;

	/// <summary>
	/// SpawnAi picks one persona at random per ship. On the final stage it uses the final-stage
	/// array instead.
	/// </summary>
	public ChatterPersona[] chatterPersonas;
	public ChatterPersona[] finalStageChatterPersonas;

	/// <summary>
	/// Intro for a stage's first visit, indexed by Stage. The second array gives extra intros per
	/// stage for later visits, pooled with the common list.
	/// </summary>
	public Dialogue[] stageIntros;
	public DialogueList[] subsequentStageIntros;
	public DialogueList commonStageIntros;

	[HideInInspector]
	public int tutorialTargetsDestroyed = 0;
	public int tutorialTargetInitialQuota = 10;
	public float tutorialTargetInitialSpawnRadius = 20f;
	public int tutorialTargetQuota = 50;
	public float tutorialTargetSpawnRadius = 100f;
	public float tutorialTargetDespawnRadius = 110f;
	public float tutorialTargetClearRadius = 5f;
	public float tutorialTargetPlayerClearRadius = 10f;

	/// <summary>
	/// Per-stage scenario slots indexed by Stage. SetScenarios fills empty slots at kit choice, and
	/// StartStage reads the slot for the new stage outside sandbox.
	/// </summary>
	public Scenario[] scenarios;
	public Scenario tutorialScenario;

	/// <summary>
	/// StartStage calls SwitchMusic whenever Stage is a multiple of this value. With 3, the music
	/// switches on stages 0, 3 and 6.
	/// </summary>
	public int musicSwitchRate = 3;
	public float musicFadeInTime = 0.5f;
	public float musicFadeOutTime = 3.0f;
	public float musicEvalDistance = 80.0f;

	/// <summary>
	/// A spawn loop gives up on a set after more than this many failed placements, so at most
	/// spawnFailLimit + 1 failures.
	/// </summary>
	public int spawnFailLimit = 100;


	//
	// properties
	/////////////////////////////////////////////

	// externally exposed objects

	[HideInInspector]
	public PlayerShip playerShip;

	public References refs;
	[System.Serializable]
	public class References
	{
		public GameObject warpBackgroundPrefab;
		public UnlockManager unlockManagerPrefab;
		public BonusManager bonusManagerPrefab;
		public PlayerShip playerShipPrefab;
		public AIShip peacekeeperShipPrefab;
		public Cluster debrisPrefab;
		public Unit girderPrefab1x1;
		public Unit girderPrefab1x2;
		public Unit girderPrefab1x3;
		public Unit girderPrefab1x4;
		public Unit launcherPrefab;
		public Unit thrusterPrefab;
		public Unit girderLightPrefab1x1;
		public Unit girderLightPrefab1x2;
		public Unit girderLightPrefab1x3;
		public Unit girderLightPrefab1x4;
		public Blip blipPrefab;
		public UiShipCaption shipCaptionPrefab;
		public UiUnitCaption unitDescriptionPrefab;
		public GameObject weaponSightPrefab;
		public ParticleSystem healEffectPrefab;
		public GameObject heartLevelUpEffectPrefab;
		public GameObject unitWarpInEffectPrefab;
		public GameObject unitWarpOutEffectPrefab;
		public GameObject heartPreWarpInEffectPrefab;
		public GameObject heartPreWarpOutEffectPrefab;
		public GameObject unitAttractionEffectPrefab;
		public GameObject unitAttachedEffectPrefab;
		public GameObject unitDetachedEffectPrefab;
		public SpriteRenderer unitAttachPointSprite;
		public ModuleCursor moduleCursorPrefab;
		public Finale finalePrefab;
		public Tutorial tutorialPrefab;
		public GameObject[] tutorialTargetPrefabs;
		public Cheats cheatsPrefab;
		public Sprite shipEmoteIdle;
		public Sprite shipEmoteAggro;
		public Sprite shipEmoteAttacking;
		public Sprite shipEmoteDying;
		public Sprite shipEmoteFleeing;
		public PickupCash cashPickupPrefab;
		public GirderUpgrade[] upgradeGirderPrefabs;
		public Heart3x3 heart3x3Prefab;
	}


	// references
	////////////////////////////////////////////////////////////

	public string[] playlists;
	public Difficulty[] difficulties;
	/// <summary>
	/// SetScenarios reads this difficulty's randomScenarios, and GetGracePeriodTime may take its
	/// grace times. It must be assigned before EndKitChoice outside sandbox.
	/// </summary>
	[HideInInspector]
	public Difficulty currentDifficulty;



	// internal members
	////////////////////////////////////////////////////////////

	// gameplay

	private float spawnCooldownTimer;
	/// <summary>
	/// When true, the next spawn ignores the cooldown. RemoveAiShip sets it and SpawnAi clears it.
	/// </summary>
	private bool bypassSpawnCooldown;

	/// <summary>
	/// Counts down to the next radar ping, and is re-rolled between pingFrequencyMin and
	/// pingFrequencyMax after each attempt.
	/// </summary>
	private float pingTimer;
	/// <summary>
	/// Ship that pinged last. CanPing skips it so pings rotate, unless it is the only candidate.
	/// </summary>
	private AIShip lastPingOrigin;

	private float chatTimer;

	/// <summary>
	/// Sum of kill contributions this stage, reset by StartStage. UpdateDifficulty maps it onto the
	/// ramp's start–end span.
	/// </summary>
	private float difficultyRampProgress;
	private float difficultyRampProgressPercent;
	private int aiQuota;
	private float aiAttackChance;
	private float aiHighLevelChance;
	/// <summary>
	/// Enemies counted for quota, music, pings, chatter and targeting. Update drops destroyed
	/// entries each frame.
	/// </summary>
	private List<AIShip> aiShips = new List<AIShip>();
	/// <summary>
	/// Debris clusters carried through a warp. They are filled in WarpOutSequence, warp alongside
	/// the player, and are cleared once WarpInSequence re-enables them.
	/// </summary>
	private List<Cluster> warpDebris = new List<Cluster>();

	/// <summary>
	/// Build-time countdown in seconds, decremented only in UpdateStateGameplay. While above zero
	/// it blocks enemy spawns and pings, and BuildTime waits for it to reach zero.
	/// </summary>
	[HideInInspector]
	public float initialGracePeriodTimer;



	// misc

	private GameObject gameplayEntities;

	private ModuleCursor moduleCursor;

	private bool showCheatMenu;
	private bool warping = false;
	private bool finaleStarted = false;


	/// <summary>
	/// Created in WarpInSequence on the final stage. OnAiShipDestroyed, SetPendingStage and
	/// CreditsDismissed use it afterwards.
	/// </summary>
	private Finale finale;
	/// <summary>
	/// Nemesis spawned this stage. Null means another may still spawn when the stage, level and
	/// chance match.
	/// </summary>
	private AIShip nemesis;
	private UiUnitCaption unitDescription;

	/// <summary>
	/// Starts at -1 so the first SwitchMusic picks playlist 0.
	/// </summary>
	private int musicIndex = -1;
	private float musicFadeVelocity;

	/// <summary>
	/// Computed in WarpOutSequence before the stage starts. WarpInSequence uses it to prefer the
	/// dedicated stage intro.
	/// </summary>
	private bool firstVisitToStage;

	/// <summary>
	/// Held so GameOver can stop a running build countdown.
	/// </summary>
	private IEnumerator buildTimeCoroutine;


	// exposed properties

	[HideInInspector]
	public bool enableHud = true;

	/// <summary>
	/// SetPendingStage clears this flag and WarpInSequence restores it after the stage intro delay,
	/// so no enemies spawn during a transition.
	/// </summary>
	[HideInInspector]
	public bool enablePopulation = true;

	[HideInInspector]
	public bool enableSpawnObjects = true;



	//
	// accessors and events
	/////////////////////////////////////////////

	// state stuff

	private State state;

	public State GetState()
	{
		return state;
	}

	private static Global instance;
	
	[HideInInspector]
	public Vector3 mousePosition;

	/// <summary>
	/// Update recomputes this every frame from the state, so any value written from outside lasts
	/// at most one frame.
	/// </summary>
	public bool ShipConstructionAllowed { get; set; }
	public bool ZoomAllowed { get; set; }
	public bool MovementAllowed { get; set; }
	public bool ShootingAllowed { get; set; }
	public int Stage { get; private set; }

	/// <summary>
	/// Target of a running transition. While pendingStage &gt; Stage, SetPendingStage ignores
	/// further requests.
	/// </summary>
	[HideInInspector]
	public int pendingStage;

	public float AiAttackChance { get { return aiAttackChance; } }

	/// <summary>
	/// Callers subscribe to these. Each raiser checks for no subscribers before invoking.
	/// </summary>
	public event StageChange OnStageChange;
	public event StageComplete OnStageComplete;
	public event PlayerMove OnPlayerMove;
	public event EnemyDestroyed OnEnemyDestroyed;

	public event KitUnlocked OnKitUnlocked;
	public event ShipShared OnShipShared;
	public event MissileDestroyed OnMissileDestroyed;
	public event EnemyFled OnEnemyFled;

	[HideInInspector]
	public bool inputFieldHasFocus = false;

	public delegate void StageChange(int stage);
	public delegate void StageComplete(int stage);
	public delegate void PlayerMove(Vector3 delta);
	public delegate void EnemyDestroyed(AIShip aiShip, bool nemesis);

	public delegate void KitUnlocked(StarterKit kit);
	public delegate void ShipShared();
	public delegate void MissileDestroyed();
	public delegate void EnemyFled();

	public static Global Instance
	{
		get { return instance; }
	}

	private Unit currentUnit;

	/// <summary>
	/// Write-only. Assigning a unit parents the shared module cursor to it and sizes its four
	/// corners; assigning null detaches and hides the cursor, which is created lazily on first use.
	/// </summary>
	public Unit CurrentUnit
	{
		set
		{
			if (currentUnit != value)
			{
				currentUnit = value;

				if (value != null)
				{
					if (moduleCursor == null)
					{
						moduleCursor = Instantiate(refs.moduleCursorPrefab) as ModuleCursor;
					}

					moduleCursor.transform.parent = currentUnit.transform;
					moduleCursor.transform.localPosition = Vector3.zero;
					moduleCursor.transform.localRotation = Quaternion.identity;

					// Each corner sits half the unit's size plus a 0.125 margin from its centre. A
					// 1-by-2 unit gives h = 0.625 and v = 1.125, and z = -0.1 puts the corners
					// toward the camera.
					float h = 0.5f * currentUnit.width + 0.125f;
					float v = 0.5f * currentUnit.length + 0.125f;
					float z = -0.1f;
					moduleCursor.topLeft.transform.localPosition = new Vector3(-h, v, z);
					moduleCursor.topRight.transform.localPosition = new Vector3(h, v, z);
					moduleCursor.bottomLeft.transform.localPosition = new Vector3(-h, -v, z);
					moduleCursor.bottomRight.transform.localPosition = new Vector3(h, -v, z);

					moduleCursor.gameObject.SetActive(true);
				}
				else
				{
					moduleCursor.transform.parent = null;
					moduleCursor.gameObject.SetActive(false);
				}
			}
		}
	}

	public int Xp { get; private set; }

	public int UpgradePoints { get; set; }

	private int pendingMoney;

	public int PendingMoney
	{
		get { return pendingMoney; }
		set { pendingMoney = value; }
	}

	private float healOnKillAmount;
	
	public float HealOnKillAmount
	{
		get { return healOnKillAmount; }
		set { healOnKillAmount = value; }
	}
	
	private float healOnKillChance;

	public float HealOnKillChance
	{
		get { return healOnKillChance; }
		set { healOnKillChance = value; }
	}

	public float ExtraBuildTime { get; set; }

	public Scenario CurrentScenario { get; private set; }

	public GameObject GameplayEntities
	{
		get { return gameplayEntities; }
	}

	public bool SandboxMode { get; private set; }

	public bool DisregardPlayerMovement { get; set; }

	/// <summary>
	/// Captured at the nemesis kill, because SpawnNemesisReward runs later through Invoke and the
	/// ship may be gone by then.
	/// </summary>
	private Vector3 nemesisRewardPosition;

	/// <summary>
	/// Per-game facts. Awake resets them, EndKitChoice and OnManualUnitAttach set them, and
	/// OnAiShipDestroyed counts kills.
	/// </summary>
	public bool StartedWithHeartOnly { get; private set; }
	public bool AttachedDuringGame { get; private set; }
	public bool AttachedUpgradeDuringGame { get; private set; }

	public int EnemiesDestroyedThisGame { get; private set; }
	public float GameDuration { get; private set; }


	//
	// main methods
	/////////////////////////////////////////////

	private void Awake()
	{
		// Assigned first, so the Instance accessor works for the rest of Awake and for every later
		// Start.
		instance = this;

		Instantiate(refs.cheatsPrefab);

		// A sandbox request from the previous scene is consumed here, so it applies to one load
		// only. Restart and Sandbox set it before reloading.
		if (PersistentState.Instance.requestSandboxMode || Cheats.Instance.startInSandbox)
		{
			PersistentState.Instance.requestSandboxMode = false;
			SandboxMode = true;
		}

		// Loads the Background scene on top of this one. SceneReferences and BackgroundReferences
		// then supply the UI and stage objects used below.
		Application.LoadLevelAdditive("Background");

		gameplayEntities = SceneReferences.Instance.gameplayEntities;

		// once the background is loaded, we can turn off all of the canvas child groups
		foreach (Transform group in SceneReferences.Instance.canvas.transform)
		{
			group.gameObject.SetActive(false);
		}

		// the label text is important for lookups, so load them once at startup
		foreach (ChatterPersona persona in chatterPersonas)
		{
			persona.PopulateStringArrays();
		}

		foreach (ChatterPersona persona in finalStageChatterPersonas)
		{
			persona.PopulateStringArrays();
		}

		// transparency is used by the unit caption displays and elsewhere
		Camera.main.transparencySortMode = TransparencySortMode.Orthographic;

		ZoomAllowed = true;
		MovementAllowed = true;
		ShootingAllowed = true;

		// Applies the cheat mute setting by zeroing the global listener volume.
		Mute(Cheats.Instance.muteAudio);

		StartedWithHeartOnly = false;
		AttachedDuringGame = false;
		AttachedUpgradeDuringGame = false;
		EnemiesDestroyedThisGame = 0;
	}

	private void Start()
	{

		// Keeps existing managers, which may carry over from an earlier scene, and creates each
		// only when none is found.
		if (!FindObjectOfType<BonusManager>())
		{
			Instantiate(refs.bonusManagerPrefab);
		}

		if (!FindObjectOfType<UnlockManager>())
		{
			Instantiate(refs.unlockManagerPrefab);
		}

		// Reuses a ship already tagged Player in the scene, and otherwise creates one at the
		// origin.
		GameObject heartObject = GameObject.FindGameObjectWithTag("Player");
		if (heartObject)
		{
			playerShip = heartObject.GetComponent<PlayerShip>();
		}
		else
		{
			playerShip = Instantiate(refs.playerShipPrefab, Vector3.zero, Quaternion.identity) as PlayerShip;
		}

		MasterAudio.ChangePlaylistByName("PlaylistController1", "Build");

		if (!SandboxMode)
		{
			BackgroundReferences.Instance.tutorialStage.SetActive(true);
		}
		else
		{
			BackgroundReferences.Instance.sandboxStage.SetActive(true);
		}
		BackgroundReferences.Instance.staticElements.GetComponent<StageVariation>().RandomSelection();

		// The ship stays invincible through tutorial, kit choice and build. WarpInSequence
		// restores the cheat setting.
		playerShip.SetInvincible(true);

		if (SandboxMode)
		{
			state = State.ShipHistory;
			SceneReferences.Instance.shipHistory.SetActive(true);
		}
		else
		{
			// Players who have done the tutorial, by saved progress or the Tutorial key, go
			// straight to kit choice with full tutorial targets around them.
			if (PersistentState.Instance.progress.tutorial || PlayerPrefs.HasKey("Tutorial"))
			{
				StartKitChoice();

				CurrentScenario = tutorialScenario;
				InitScenario();
				SpawnObjectsInDonut(CurrentScenario);
				
				UnlockManager.Instance.PreselectKit();
			}
			else
			{
				CurrentScenario = tutorialScenario;
				InitScenario();
				// First-time players get the targets in two rings: a near ring filled to 20% of
				// each quota, then a far ring. The second call compares against the running total,
				// so it only tops the set up to 80%; with quota 10 that is 2 near and 6 more far.
				SpawnObjectsInDonut(CurrentScenario, 0.2f, 5f, tutorialTargetInitialSpawnRadius);
				SpawnObjectsInDonut(CurrentScenario, 0.8f, tutorialTargetInitialSpawnRadius, tutorialTargetSpawnRadius);

				StartTutorial();
			}
		}

		ChatterSystem.Instance.HideChatter();
		HideObjective();

		// Random first delays, so the first ping and chatter don't fire on the opening frame.
		pingTimer = Random.Range(pingFrequencyMin, pingFrequencyMax);
		chatTimer = Random.Range(chatFrequencyMin, chatFrequencyMax);

		// unit descriptions
		unitDescription = Instantiate(refs.unitDescriptionPrefab) as UiUnitCaption;
		// A single caption reused by ShowUnitDescription. autoCleanup is off so it survives being
		// hidden.
		unitDescription.parent = SceneReferences.Instance.canvas.transform;
		unitDescription.orbit = true;
		unitDescription.autoCleanup = false;
		unitDescription.gameObject.SetActive(false);
	}

	private void Update()
	{

		// remove destroyed objects from aiShips array
		{
			// Unity's overloaded null test catches destroyed ships. The scan restarts after each
			// removal, so one pass removes one stale entry and the loop runs until none are left.
			bool changed = true;
			
			while (changed)
			{
				int dead = -1;
				for (int i = 0; i < aiShips.Count; i++)
				{
					AIShip ship = aiShips[i];
					if (ship == null || ship.gameObject == null)
					{
						dead = i;
						break;
					}
				}
				
				if (dead >= 0)
				{
					print("Global.Update: Removing null aiShip!");
					aiShips.RemoveAt(dead);
				}
				else
				{
					changed = false;
				}
			}
		}

		if (Cheats.Instance.allowCheats)
		{
			CheckForCommonCheatInput();
		}

		// Projects the cursor onto the z = 0 plane where gameplay happens, giving a world-space
		// mousePosition for other scripts.
		Ray mouseRay = Camera.main.ScreenPointToRay(Input.mousePosition);
		Plane plane = new Plane(Vector3.forward, Vector3.zero);

		float distanceToPlane;
		plane.Raycast(mouseRay, out distanceToPlane);
		mousePosition = mouseRay.GetPoint(distanceToPlane);

		// Input is switched off each frame and only the branches below turn it back on. Paused and
		// Upgrade therefore leave it off.
		if (playerShip != null)
			playerShip.InputEnabled = false;
		
		if (playerShip == null)
		{
			ShipConstructionAllowed = false;
		}
		else if (state == State.KitChoice)
		{
			playerShip.InputEnabled = !warping;
			UpdateCamera();

			StarterKit currentKit = UnlockManager.Instance.GetCurrentKit();
			// Building is allowed only once an unlocked kit is selected, and never during the warp
			// that EndKitChoice starts.
			ShipConstructionAllowed = currentKit && currentKit.unlocked && !warping;
		}
		else if (state == State.ShipHistory)
		{
			// Typing into a text field would otherwise also steer the ship.
			playerShip.InputEnabled = !inputFieldHasFocus;
			ShipConstructionAllowed = false;
			UpdateCamera();
		}
		else if (state == State.Paused)
		{
			ShipConstructionAllowed = false;
			
			// In the pause menu, Escape first backs out of Options, unless a key binding is being
			// edited there, and otherwise resumes.
			if (Input.GetKeyDown(KeyCode.Escape))
			{
				if (SceneReferences.Instance.options.activeSelf)
				{
					Options options = SceneReferences.Instance.options.GetComponent<Options>();
					if (!options.currentlyEditingControl)
					{
						SceneReferences.Instance.options.SetActive(false);
						SceneReferences.Instance.pause.SetActive(true);
					}
				}
				else
				{
					Pause(false);
				}
			}
		}
		else if (state == State.Gameplay)
		{
			playerShip.InputEnabled = !warping && !finaleStarted;

			UpdateStateGameplay();
			// Follows InputEnabled, so building stops during warps and the finale too.
			ShipConstructionAllowed = playerShip.InputEnabled;

			if (SandboxMode)
			{
				bool sandboxActive = SceneReferences.Instance.sandboxMenu.activeSelf;

				if (Input.GetKeyDown(KeyCode.Tab))
				{
					SceneReferences.Instance.sandboxMenu.SetActive(!sandboxActive);
				}

				SceneReferences.Instance.sandboxMenuPrompt.SetActive(!sandboxActive);
			}
		}
		else if (state == State.Upgrade)
		{
			ShipConstructionAllowed = false;

			// The label shows the cost of the unit's next upgrade from its current Level, "Cannot
			// upgrade" for units that can't be upgraded, and nothing when no unit is selected.
			string text = string.Empty;
			if (currentUnit)
			{
				if (currentUnit.IsPlayerShipUnit() && currentUnit.IsPlayerUpgradable())
				{
					int cost = currentUnit.GetUpgradeCost(currentUnit.Level);
					text = "-$" + cost;
				}
				else
				{
					text = "Cannot upgrade";
				}
			}

			SceneReferences.Instance.upgradeCost.text = text;
		}
		else if (state == State.Tutorial)
		{
			playerShip.InputEnabled = true;
			UpdateCamera();
		}

		// Runs in every state, so scenario objects despawn and refill during kit choice and the
		// tutorial as well.
		UpdateSpawnedObjects();

		// The final stage plays a single FinalStage playlist, which layered proximity music must
		// not touch.
		if (Stage < (levelCount - 1))
		{
			UpdateMusic();
		}
	}


	private void UpdateMusic()
	{
		// Three stacked playlist layers. Layer 1 always plays, layer 2 joins when any enemy is
		// within musicEvalDistance, and layer 3 joins when that enemy's level exceeds Stage.
		int proximityLevel = 1;

		Vector3 pos = playerShip ? playerShip.transform.position : Vector3.zero;
		
		foreach (AIShip ship in aiShips)
		{
			float distance = Vector2.Distance(pos, ship.transform.position);
			// Distance is measured in x and y only. Without a player ship it is measured from the
			// origin.
			if (distance < musicEvalDistance)
			{
				if (ship.Level > Stage)
				{
					proximityLevel = Mathf.Max(proximityLevel, 3);
				}
				else
				{
					proximityLevel = Mathf.Max(proximityLevel, 2);
				}
			}
		}
		
		for (int i = 1; i <= 3; i++)
		{
			PlaylistController controller = PlaylistController.InstanceByName("PlaylistController" + i);
			// A fade starts only from fully silent or fully audible, and never over a fade in
			// progress, so repeated frames don't restart it.
			if (i <= proximityLevel)
			{
				// revealing
				if (controller.PlaylistVolume == 0.0f && !controller.IsFading)
				{
					controller.FadeToVolume(1.0f, musicFadeInTime);
				}
			}
			else
			{
				// hiding
				if (controller.PlaylistVolume > 0.0f && !controller.IsFading)
				{
					controller.FadeToVolume(0.0f, musicFadeOutTime);
				}
			}
		}
	}


	private void UpdateStateGameplay()
	{

		// Clamped at zero so later positive checks hold. BuildTime waits for this countdown, and
		// JumpNow can cut it short.
		initialGracePeriodTimer = Mathf.Max(initialGracePeriodTimer - Time.deltaTime, 0.0f);

		GameDuration += Time.deltaTime;

		// Pausing / Unpausing

		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Pause(true);
		}

		// During the finale the camera and world recentering stop, leaving the finale in control
		// of the view.
		if (!finaleStarted)
		{
			UpdateCamera();
		}

		CheckForGameplayCheatInput();

		UpdatePopulation();

		// Chatter, radar pings

		if (enableHud && initialGracePeriodTimer <= 0.0f)
		{
			// ping timer
			pingTimer -= Time.deltaTime;
			// Pings run only with the HUD on and after the grace period. The timer re-rolls
			// whether or not TryPing found a ship.
			if (pingTimer < 0.0f)
			{
				TryPing();
				pingTimer = Random.Range(pingFrequencyMin, pingFrequencyMax);
			}
		}

		// The chat timer pauses while any chatter is shown. A failed attempt leaves it at zero, so
		// chatter is retried every frame until a ship speaks.
		if (!ChatterSystem.Instance.IsChatterDisplayed())
		{
			// chat frequency timer
			if (chatTimer > 0.0f)
			{
				chatTimer -= Time.deltaTime;
			}

			if (chatTimer <= 0.0f)
			{
				if (TryLowPriChatter())
				{
					chatTimer = Random.Range(chatFrequencyMin, chatFrequencyMax);
				}
			}
		}

	}

	private void UpdateCamera()
	{

		// Positive zoomDelta moves the camera toward zero, which zooms in. A key press beats the
		// scroll wheel, and ZoomOut is checked last so it wins when both fire.
		float zoomDelta = 0.0f;

		if (playerShip.InputEnabled && ZoomAllowed)
		{
			float mouseWheel = Input.GetAxis("Mouse ScrollWheel");

			if (ControlMap.Instance.Check("ZoomIn"))
			{
				zoomDelta = cameraZChange;
			}
			else if (mouseWheel > 0.0f)
			{
				zoomDelta = cameraZChange * cameraZChangeMousewheelFactor;
			}

			if (ControlMap.Instance.Check("ZoomOut"))
			{
				zoomDelta = -cameraZChange;
			}
			else if (mouseWheel < 0.0f)
			{
				zoomDelta = -cameraZChange * cameraZChangeMousewheelFactor;
			}
		}

		// constrain camera z position
		float z = Camera.main.transform.position.z;

		// Clamping happens only on zoom input. A z set elsewhere, such as by SetUpgradeCamera,
		// stays until the player zooms.
		if (zoomDelta != 0.0f)
		{
			z = Mathf.Clamp(z + zoomDelta, cameraZMin, cameraZMax);
		}

		// The camera follows the shake target's x and y, which ShakeCamera jitters around the
		// origin, plus the cheat offsets.
		float x = SceneReferences.Instance.cameraShakeTarget.transform.position.x;
		float y = SceneReferences.Instance.cameraShakeTarget.transform.position.y;
		Camera.main.transform.position = new Vector3(x + Cheats.Instance.cameraXOffset,
		                                             y + Cheats.Instance.cameraYOffset, z);
		
		if (!DisregardPlayerMovement)
		{
			// The player's position is its offset from the origin. Moving the player, every enemy
			// and every gameplay entity back by that amount keeps the player at the origin each
			// frame.
			Vector3 delta = playerShip.transform.position;
			if (delta != Vector3.zero)
			{
				if (OnPlayerMove != null)
				{
					OnPlayerMove.Invoke(delta);
				}
				
				UpdateObjectPosition(playerShip.gameObject, delta);
				foreach (AIShip ship in aiShips)
				{
					UpdateObjectPosition(ship.gameObject, delta);
				}
				// Only direct children of the gameplay entities root are shifted, so objects
				// outside it stay fixed in world space.
				foreach (Transform entity in gameplayEntities.transform)
				{
					UpdateObjectPosition(entity.gameObject, delta);
				}
			}
		}
	}

	private void UpdateObjectPosition(GameObject obj, Vector3 delta)
	{
		// Besides the transform, world-space particles must move by the same delta, or live trails
		// would jump by the recentering offset.
		obj.transform.position -= delta;

		// account for global simulation space particles
		ParticleSystem[] pss = obj.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem ps in pss)
		{
			if (ps.simulationSpace == ParticleSystemSimulationSpace.World)
			{
				// Particles are copied out, shifted and written back. Only the count actually
				// returned is written.
				ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ps.particleCount];

				int count = ps.GetParticles(particles);
				for (int i = 0; i < count; i++)
				{
					particles[i].position -= delta;
				}

				ps.SetParticles(particles, count);
			}
		}
	}

	private void CheckForCommonCheatInput()
	{
		// Checked in every state while cheats are allowed. Backspace toggles the OnGUI cheat
		// panel.
		if (Input.GetKeyDown(KeyCode.Backspace))
		{
			showCheatMenu = !showCheatMenu;
		}

		if (Input.GetKeyDown(KeyCode.Alpha6))
		{
			PersistentState.Instance.MetagameCurrency += 50;
		}

		if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			Cheats.Instance.ToggleMute();
		}
	}

	private void CheckForGameplayCheatInput()
	{

		if (Cheats.Instance.allowCheats)
		{
			if (Input.GetKeyDown(KeyCode.Alpha3))
			{
				Cheats.Instance.TogglePlayerInvincible();
			}
			if (Input.GetKeyDown(KeyCode.Alpha4))
			{
				Cheats.Instance.ToggleDisablePopulation();
			}
			if (Input.GetKeyDown(KeyCode.Alpha5))
			{
				// Returns at once after asking for the next stage, so no other cheat key is
				// handled in the same frame.
				SetPendingStage(Stage + 1);
				return;
			}
			if (Input.GetKeyDown(KeyCode.Alpha2))
			{
				enableHud = !enableHud;

				SceneReferences.Instance.canvas.enabled = !SceneReferences.Instance.canvas.enabled;
			}
		}
	}


	private void UpdatePopulation()
	{

		// Disabled by SetPendingStage and restored by WarpInSequence, StartStage in sandbox, or
		// the population cheat.
		if (!enablePopulation)
		{
			return;
		}


		// Ships above the current stage count as high level and all others as low. These counts
		// feed the quota checks below.
		int lowLevel = 0;
		int highLevel = 0;
		
		foreach (AIShip ship in aiShips)
		{
			if (ship.Level > Stage)
			{
				++highLevel;
			}
			else
			{
				++lowLevel;
			}
		}


		// Spawns wait for the grace countdown, and then for the cooldown unless a replacement was
		// requested. At most one ship spawns per frame, and only while under the ramp's quota.
		spawnCooldownTimer = Mathf.Max(spawnCooldownTimer - Time.deltaTime, 0.0f);
		
		if (initialGracePeriodTimer <= 0.0f)
		{
			
			if (spawnCooldownTimer <= 0.0f || bypassSpawnCooldown)
			{
				
				if (aiShips.Count < aiQuota)
				{


					// One point on the spawn circle around this component's position, with a
					// random facing. A blocked point skips the spawn and tries again next frame.
					float angle = Random.value * Mathf.PI * 2.0f;
					float offsetX = Mathf.Sin(angle) * population.aiSpawnRadius;
					float offsetY = Mathf.Cos(angle) * population.aiSpawnRadius;
					Vector2 position = new Vector2(transform.position.x + offsetX, transform.position.y + offsetY);
					Quaternion rotation = Quaternion.Euler(0.0f, 0.0f, Random.Range(0, 360));

					if (CanSpawnAtPosition(position, population.spawnClearRadius))
					{

						// decide whether to mark this a high-level ship
						float highLevelProb;
						// An unmet low quota forces a low ship and an unmet high quota forces a
						// high one. Random.value is never above 1 and never below -1, so the
						// values 1 and -1 fix the outcome.
						if (lowLevel < population.aiLowLevelQuota)
						{
							highLevelProb = -1f;
						}
						else if (highLevel < population.aiHighLevelQuota)
						{
							highLevelProb = 1f;
						}
						else
						{
							highLevelProb = aiHighLevelChance;
						}

						int level;
						// Past the last stage, which means sandbox, any level up to levelCount is
						// possible, including the peacekeeper level.
						if (Stage >= levelCount)
						{ // random level for sandbox mode or after the last stage
							level = Random.Range(0, levelCount + 1);
						}
						else if (Stage == (levelCount - 1))
						{
							level = levelCount; // Peacekeeper
						}
						else
						{
							// Cubing a uniform value pushes it toward zero, so levels cluster near
							// the stage. At Stage 4 with range 3, a roll of 0.9 gives 0.729 and 4
							// - 2.19 rounds to 2, while a roll of 0.5 gives 0.125 and rounds to 4.
							if (Random.value > highLevelProb)
							{ // low level ship; favor ships just below stage
								int baseLevel = Stage;
								int levelRange = Mathf.Max(population.aiLowLevelRange, 0);
								float bias = Mathf.Pow(Random.value, 3f);
								level = Mathf.RoundToInt(baseLevel - levelRange * bias);
							}
							else
							{ // high level ship; favor ships just above stage
								// At Stage 4 with a high range of 3, the spread is 2. A roll of
								// 0.9 gives 5 + 1.458, which rounds to 6.
								int baseLevel = Stage + 1;
								int levelRange = Mathf.Max(population.aiHighLevelRange - 1, 0);
								float bias = Mathf.Pow(Random.value, 3f);
								level = Mathf.RoundToInt(baseLevel + levelRange * bias);
							}

							// Clamped so normal stages never spawn the peacekeeper level or a
							// negative level.
							level = Mathf.Clamp(level, 0, levelCount - 1);
						}

						bool isNemesis = false;

						// A nemesis appears only on the saved nemesis stage and level, when none
						// is alive, and with the ramp's nemesis chance.
						if (!SandboxMode)
						{

							// check for spawn-able nemesis

							if (Stage == PersistentState.Instance.nemesisStage &&
							    nemesis == null &&
							    level == PersistentState.Instance.nemesisLevel &&
							    Random.value <= difficultyRamp.aiNemesisChance
							)
							{
								isNemesis = true;
							}
						}

						// Reseeding Unity's global generator with the saved nemesis seed repeats
						// that ship's seeded setup. Every later Random call, including the persona
						// pick in SpawnAi, follows from this seed.
						int seed = isNemesis ? PersistentState.Instance.nemesisSeed : System.Environment.TickCount;
						Random.seed = seed;

						// The returned ship is already in aiShips and the spawn cooldown has been
						// reset.
						AIShip spawnedShip = SpawnAi(position, rotation, level, seed, isNemesis);

						if (isNemesis)
						{
							nemesis = spawnedShip;
						}

					} // canSpawnAiAtPosition

				} // quota

			} // cooldown

		} // initialGracePeriodTimer

	}

	private AIShip SpawnAi(Vector2 position, Quaternion rotation, int level, int seed, bool isNemesis = false)
	{
		// The prefab is chosen by where the stage sits: any ship past the last stage, the
		// peacekeeper on the final one, otherwise a ship picked by its offset from the stage.
		// Level 5 at Stage 4 asks for offset 1.
		AIShip prefab;
		if (Stage >= levelCount)
		{
			// don't consider level for sandbox mode or after completing the last stage
			prefab = UnlockManager.Instance.PickRandomShip();
		}
		else if (Stage == (levelCount - 1))
		{
			prefab = refs.peacekeeperShipPrefab;
		}
		else
		{
			prefab = UnlockManager.Instance.PickShip(level - Stage);
		}

		AIShip spawnedShip = Instantiate(prefab, position, rotation) as AIShip;
		spawnedShip.Seed = seed;
		spawnedShip.Level = level;
		aiShips.Add(spawnedShip);


		string spawnedShipCaptionText = string.Empty;

		// Only ships above the stage get a coloured level caption, showing level + 1, so level 5
		// reads Level 6. A nemesis adds a Bonus line, and ships with neither get no caption.
		if (level > Stage)
		{
			// generate a human-readable string representing the hex code for this spawned ship's level color
			Color32 color = levelColors[level];
			// Each Color32 byte becomes two hex digits in RGBA order, as the rich-text color tag
			// expects.
			string hexR = color.r.ToString("X2"); // format the color component using hexadecimal
			string hexG = color.g.ToString("X2");
			string hexB = color.b.ToString("X2");
			string hexA = color.a.ToString("X2");
			string hex = hexR + hexG + hexB + hexA;
			
			spawnedShipCaptionText = "<color=#" + hex + ">" + "Level " + (level + 1) + "</color>";
		}

		string nemesisText = isNemesis ? "\nBonus!" : string.Empty;

		spawnedShipCaptionText += nemesisText;

		if (spawnedShipCaptionText != string.Empty)
		{
			UiShipCaption captionInstance = Instantiate(refs.shipCaptionPrefab, spawnedShip.transform.position, spawnedShip.transform.rotation) as UiShipCaption;
			captionInstance.follow = spawnedShip.transform;
			captionInstance.label = spawnedShipCaptionText;
			captionInstance.above = false;
			captionInstance.ship = spawnedShip;
		}

		// personaIndex is stored along with the persona, so the ship keeps which entry it got.
		ChatterPersona[] personas = chatterPersonas;
		if (Stage == (levelCount - 1))
		{
			personas = finalStageChatterPersonas;
		}

		spawnedShip.personaIndex = Random.Range(0, personas.Length);
		spawnedShip.ChatterPersona = personas[spawnedShip.personaIndex];

		// set spawning cooldown
		spawnCooldownTimer = population.spawnCooldownTime;
		// Each spawn restarts the cooldown and consumes any pending bypass.
		bypassSpawnCooldown = false;

		return spawnedShip;
	}


	private void UpdateSpawnedObjects()
	{

		// For each object set, discards objects beyond their despawn radius from the camera,
		// compacts the list, then refills to quota on a ring around the player.
		if (CurrentScenario == null || !enableSpawnObjects)
		{
			return;
		}

		foreach (StageObjectSet set in CurrentScenario.stageObjectSets)
		{
			List<StageObject> inSet = new List<StageObject>();
			foreach (StageObject spawnedObject in set.spawnedObjects)
			{
				if (spawnedObject)
				{
					// Distance to the camera is taken in x and y only, so the camera's z offset
					// doesn't affect it. Objects that implement ISpawnObject handle their own
					// removal through Discard.
					float distance = Vector2.Distance(spawnedObject.transform.position, Camera.main.transform.position);
					if (distance >= spawnedObject.despawnRadius)
					{
						ISpawnObject spawnObjectComponent = spawnedObject.GetComponent(typeof(ISpawnObject)) as ISpawnObject;
						if (spawnObjectComponent != null)
						{
							spawnObjectComponent.Discard();
						}
						else
						{
							Destroy(spawnedObject.gameObject);
						}
					}
					else
					{
						inSet.Add(spawnedObject);
					}
				}
			}
			// Destroyed and despawned entries are dropped by rebuilding the list from the
			// survivors.
			set.spawnedObjects.Clear();
			set.spawnedObjects.AddRange(inSet);

			int numberOfFails = 0;

			while (set.spawnedObjects.Count < set.quota)
			{

				StageObject prefab = set.stageObject;

				// A set whose ring is crowded stops after spawnFailLimit + 1 failed placements
				// this frame and tries again next frame.
				if (numberOfFails > spawnFailLimit)
				{
					print("Failed to spawn " + set.quota + " " + prefab.name + " (current count: " + set.spawnedObjects.Count + ")");
					break;
				}

				// Normalizing puts each refill exactly on the spawn radius, out at the ring's edge
				// rather than inside it.
				Vector2 position = Random.insideUnitCircle.normalized * prefab.spawnRadius;
				position += (Vector2)playerShip.transform.position;
				StageObject spawned = SpawnObject(prefab, position, prefab.clearRadius, prefab.sameTypeRadius, set.spawnedObjects.ToArray());
				if (spawned != null)
				{
					set.spawnedObjects.Add(spawned);
				}
				else
				{
					++numberOfFails;
				}

			}
		}
	}

	private void InitScenario()
	{
		// Gives every set of the current scenario a fresh, empty list. It must run before either
		// spawn routine, since both add to these lists.
		if (CurrentScenario == null)
		{
			return;
		}

		foreach (StageObjectSet set in CurrentScenario.stageObjectSets)
		{
			set.spawnedObjects = new List<StageObject>();
		}
	}

	private void ClearSpawnedObjects()
	{
		// Destroys what is still alive and empties the lists. It also unsets CurrentScenario, so
		// UpdateSpawnedObjects does nothing until a new scenario is set.
		if (CurrentScenario == null)
		{
			return;
		}

		foreach (StageObjectSet set in CurrentScenario.stageObjectSets)
		{
			foreach (StageObject obj in set.spawnedObjects)
			{
				if (obj)
				{
					Destroy(obj.gameObject);
				}
			}
			set.spawnedObjects.Clear();
		}
		CurrentScenario = null;
	}

	private void SpawnObjectsInDonut(Scenario scenario, float quotaPercentage = 1f, float innerRadius = -1f, float outerRadius = -1f, float clearRadius = -1f)
	{
		// Fills each set up to a share of its quota with rejection sampling. Points land uniformly
		// in the outer disc, and those inside the inner radius count as failures. A negative
		// radius argument means use the prefab's own value.
		if (scenario == null)
		{
			return;
		}
		
		foreach (StageObjectSet set in scenario.stageObjectSets)
		{
			StageObject prefab = set.stageObject;
			// The share is truncated. Quota 10 at 0.2 gives 2, and quota 3 at 0.2 gives 0.
			int quota = (int)(set.quota * quotaPercentage);
			float minEffectiveScanRadius = innerRadius >= 0 ? innerRadius : prefab.playerClearRadius;
			float maxEffectiveScanRadius = outerRadius >= 0 ? outerRadius : prefab.spawnRadius;
			float effClearRadius = clearRadius >= 0 ? clearRadius : prefab.clearRadius;

			int numberOfFails = 0;

			while (set.spawnedObjects.Count < quota)
			{
				if (numberOfFails > spawnFailLimit)
				{
					print("Failed to spawn " + set.quota + " " + prefab.name + " (current count: " + set.spawnedObjects.Count + ")");
					break;
				}
				
				Vector2 position = UnityEngine.Random.insideUnitCircle * maxEffectiveScanRadius;
				position += (Vector2)playerShip.transform.position;
				float distance = Vector2.Distance(position, playerShip.transform.position);
				if (distance < minEffectiveScanRadius)
				{
					++numberOfFails;
				}
				else
				{
					StageObject spawned = SpawnObject(prefab, position, effClearRadius, prefab.sameTypeRadius, set.spawnedObjects.ToArray());
					if (spawned != null)
					{
						set.spawnedObjects.Add(spawned);
					}
					else
					{
						++numberOfFails;
					}
				}
			}
		}
	}
	
	private StageObject SpawnObject(StageObject prefab, Vector2 position, float objectRadius, float sameTypeRadius = -1f, StageObject[] sameTypeObjects = null)
	{
		
		// Two checks in order: no same-type object within sameTypeRadius, then no collider within
		// objectRadius. Failing either returns null and spawns nothing.
		bool clear = true;
		if (sameTypeRadius >= 0f && sameTypeObjects != null)
		{
			foreach (StageObject other in sameTypeObjects)
			{
				float dist = Vector2.Distance(position, other.transform.position);
				if (dist < sameTypeRadius)
				{
					clear = false;
					break;
				}
			}
		}
		
		if (clear && !CanSpawnAtPosition(position, objectRadius))
		{
			clear = false;
		}

		if (clear)
		{
			Quaternion rotation = Quaternion.Euler(0, 0, UnityEngine.Random.Range(0, 360));
			StageObject instance = Instantiate(prefab, position, rotation) as StageObject;
			return instance;
		}
		
		return null;
	}



	private bool CanSpawnAtPosition(Vector2 position, float radius)
	{

		// A one-element buffer is enough, since any overlap at all rules the spot out.
		Collider2D[] overlaps = new Collider2D[1];

		int count = Physics2D.OverlapCircleNonAlloc(position, radius, overlaps);

		return count <= 0 ? true : false;
	}


	private bool TryPing()
	{
		// get list of valid ship options
		List<AIShip> aiOptions = new List<AIShip>();
		// Candidates are off-screen ships in ping range other than the last pinger. If none
		// qualify, the last pinger may ping again. The highest level wins.
		foreach (AIShip ship in aiShips)
		{
			if (CanPing(ship))
			{
				aiOptions.Add(ship);
			}
		}
		
		// fallback on last target
		if (aiOptions.Count <= 0 && lastPingOrigin != null && CanPing(lastPingOrigin, false))
		{
			// The fallback skips only the no-repeat rule. Visibility and distance still apply.
			aiOptions.Add(lastPingOrigin);
		}
		
		if (aiOptions.Count > 0)
		{
			// order by threat level
			aiOptions.Sort(
				delegate(AIShip left, AIShip right ) {
					return right.Level.CompareTo(left.Level);
				}
			);
			
			// Sorting by level, highest first, makes the most threatening candidate ping. Ties
			// keep no guaranteed order.
			AIShip pingFrom = aiOptions[0];
			pingFrom.EmitRadarPing();
			lastPingOrigin = pingFrom;

			MasterAudio.PlaySound3DAtTransformAndForget("Ping", pingFrom.transform, 1f);

			return true;
		}

		return false;
	}

	private bool CanPing(AIShip aiShip, bool requireNewTarget = true)
	{
		
		// Pings come only from ships whose sprite no camera currently renders. A ship without a
		// sprite renderer never pings.
		SpriteRenderer sr = aiShip.GetComponentInChildren<SpriteRenderer>();
		bool visibilityRequirement = (sr && !sr.isVisible);
		
		float width = 200.0f;
		float camDist = Mathf.Abs(Camera.main.transform.position.z);
		// halfSpan is half the visible height at z = 0. At z = -35 with a 60° field of view it is
		// 35 × tan 30° ≈ 20.2, so ships closer than about 120.2 qualify.
		float halfSpan = camDist * Mathf.Tan(Camera.main.fieldOfView * 0.5f * Mathf.Deg2Rad);
		bool distanceRequirement = Vector2.Distance(playerShip.transform.position, aiShip.transform.position) < (width / 2.0f + halfSpan);
		
		bool noRepeatRequirement = (lastPingOrigin != aiShip || !requireNewTarget);
		
		return visibilityRequirement && distanceRequirement && noRepeatRequirement;
	}

	private bool TryLowPriChatter()
	{

		// Only on-screen ships may speak, and the random speaker's RandomChatter result becomes
		// the return value.
		List<AIShip> aiOptions = new List<AIShip>();

		foreach (AIShip ship in aiShips)
		{
			SpriteRenderer sr = ship.GetComponentInChildren<SpriteRenderer>();
			bool visibilityRequirement = (sr && sr.isVisible);
			if (visibilityRequirement)
			{
				aiOptions.Add(ship);
			}
		}

		if (aiOptions.Count > 0)
		{
			AIShip speaker = aiOptions[Random.Range(0, aiOptions.Count)];
			return speaker.RandomChatter();
		}

		return false;
	}

	public void RemoveAllEnemies()
	{
		// Discard is called on each ship before the list is cleared, so the ships are removed
		// through their own logic.
		foreach (AIShip ship in aiShips)
		{
			ship.Discard();
		}
		aiShips.Clear();
	}

	public bool RemoveAiShip(AIShip aiShip, bool replaceImmediately = false)
	{
		// Sets the cooldown bypass every time, so a later call without the flag also cancels an
		// earlier request.
		bypassSpawnCooldown = replaceImmediately;
		return aiShips.Remove(aiShip);
	}

	public void OnAiShipDestroyed(AIShip aiShip, Cluster culprit)
	{

		// The ship leaves tracking first, whoever destroyed it. Rewards, stage progress and
		// healing apply only when the player ship is the culprit.
		RemoveAiShip(aiShip);

		// With no player ship left, nothing else here can be computed, because rewards, progress
		// and healing all read it.
		if (playerShip == null)
		{
			return; // kamikaze side effect
		}

		// check whether the player ship destroyed this ship
		if (culprit != playerShip)
		{
			return;
		}

		if (!SandboxMode)
		{
			// check for nemesis
			if (aiShip == nemesis)
			{
				// Killing the nemesis clears the saved nemesis and schedules a reward at its last
				// position.
				PersistentState.Instance.ResetNemesis();
			}
			
			if (aiShip == nemesis)
			{
				nemesisRewardPosition = aiShip.transform.position;
				Invoke("SpawnNemesisReward", nemesisRewardDelay);
			}

			// compute currency reward
			int currencyReward = aiRewardBase + aiRewardIncremental * aiShip.Level;
			// A level-3 kill gives 2 + 2 × 3 = 8. As a nemesis it gives round(8 × 1.5) = 12. The
			// cash drops as a pickup at the wreck.
			if (aiShip == nemesis)
			{
				currencyReward = Mathf.RoundToInt(currencyReward * aiRewardNemesisFactor);
			}
			PickupCash cash = Instantiate(refs.cashPickupPrefab, aiShip.transform.position, Quaternion.identity) as PickupCash;
			cash.value = currencyReward;

			// Peacekeeper-level kills pass their position to the finale for its explosion.
			if (aiShip.Level >= levelCount)
			{
				finale.explosionPosition = aiShip.transform.position;
			}

			if (OnEnemyDestroyed != null)
			{
				OnEnemyDestroyed.Invoke(aiShip, aiShip == nemesis);
			}
		}

		// Any kill above the current stage asks for the next stage, in sandbox too. Later kills
		// are ignored while a transition is pending.
		if (aiShip.Level > Stage)
		{
			SetPendingStage(Stage + 1);
		}

		// The ramp multiplier is at least 1, so kills above the player's level add more. With
		// multiplier 2, a level-6 kill by a level-4 player adds four times the ship's value.
		difficultyRampProgress += aiShip.difficultyRampValue * Mathf.Pow(difficultyRamp.levelMultiplier, aiShip.Level - playerShip.Level);
		
		UpdateDifficulty();

		// One roll per kill. On success, every damaged player unit heals by the amount, capped at
		// full health.
		if (healOnKillAmount > 0.0f && Random.value <= healOnKillChance)
		{
			List<Unit> units = playerShip.GetUnits();
			foreach (Unit unit in units)
			{
				if (unit.Health < 1.0f)
				{
					unit.Health = Mathf.Min(unit.Health + healOnKillAmount, 1.0f);
					unit.PlayHealEffect();
				}
			}
		}

		++EnemiesDestroyedThisGame;
	}

	private void SpawnNemesisReward()
	{
		// spawn a reward near the destroyed nemesis' last known position
		if (spawnOnNemesisDestroyed != null) {
			// A random point on a circle of nemesisRewardDistance around the saved position.
			// Nothing spawns if no reward prefab is set.
			float angle = Random.value * Mathf.PI * 2.0f;
			float offsetX = Mathf.Sin(angle) * nemesisRewardDistance;
			float offsetY = Mathf.Cos(angle) * nemesisRewardDistance;
			Vector3 position = new Vector3(nemesisRewardPosition.x + offsetX, nemesisRewardPosition.y + offsetY);
			Quaternion rotation = Quaternion.Euler(0.0f, 0.0f, Random.Range(0, 360));
			
			Instantiate(spawnOnNemesisDestroyed, position, rotation);
		}
	}

	private void OnGUI()
	{

		// Buttons stack in a 250-wide column at the right edge, 40 units per row. The extra rows
		// depend on the state.
		if (showCheatMenu)
		{
			string label;

			float w = 250f;
			float h = 40f;
			float x = Screen.width - w;
			float y = 0f;

			// common


			
			label = "+$50";
			if (GUI.Button(new Rect(x, y, w, h), label))
			{
				PersistentState.Instance.MetagameCurrency += 50;
			}
			y += h;

			label = "Unlock all modules";
			if (GUI.Button(new Rect(x, y, w, h), label))
			{
				Cheats.Instance.unlockAllUnits = true;
				UnlockManager.Instance.UnlockAllUnits();
			}
			y += h;

			label = "Reset achievements";
			if (GUI.Button(new Rect(x, y, w, h), label))
			{
				AchievementManager.Instance.ResetAllAchievements();
			}
			y += h;

			// Labels show the negated offset, while the buttons change the stored value itself.
			label = "Decrease camera X offset (" + -Cheats.Instance.cameraXOffset + ")";
			if (GUI.Button(new Rect(x, y, w, h), label))
			{
				Cheats.Instance.cameraXOffset--;
			}
			y += h;

			label = "Increase camera X offset (" + -Cheats.Instance.cameraXOffset + ")";
			if (GUI.Button(new Rect(x, y, w, h), label))
			{
				Cheats.Instance.cameraXOffset++;
			}
			y += h;

			label = "Decrease camera Y offset (" + -Cheats.Instance.cameraYOffset + ")";
			if (GUI.Button(new Rect(x, y, w, h), label))
			{
				Cheats.Instance.cameraYOffset--;
			}
			y += h;

			label = "Increase camera Y offset (" + -Cheats.Instance.cameraYOffset + ")";
			if (GUI.Button(new Rect(x, y, w, h), label))
			{
				Cheats.Instance.cameraYOffset++;
			}


			if (state == State.KitChoice)
			{
				// choose kit phase

				y += h;

				label = "Unlock all kits";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					Cheats.Instance.unlockAllKits = true;
					UnlockManager.Instance.RefreshKitUnlockStates();
				}
				y += h;

				label = "Change start stage (Current: " + Cheats.Instance.startOnStage + ")";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					// Cycles the start stage through 0 to levelCount - 1 and wraps back to 0.
					Cheats.Instance.startOnStage = (Cheats.Instance.startOnStage + 1) % levelCount;
				}
			}
			else if (state == State.Gameplay)
			{
				// gameplay phase

				y += h;

				label = "Change invincibility (Current: " + Cheats.Instance.playerInvincible + ")";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					Cheats.Instance.TogglePlayerInvincible();
				}
				y += h;

				label = Cheats.Instance.enemiesInvincible ? "Disable enemy invincibility" : "Enable enemy invincibility";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					Cheats.Instance.ToggleEnemiesInvincible();
				}
				y += h;

				label = Cheats.Instance.disablePopulation ? "Enable population" : "Disable population";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					Cheats.Instance.ToggleDisablePopulation();
				}
				y += h;

				label = "Increase attack ranges (delta: " + -Cheats.Instance.attackRangeReduction + ")";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					Cheats.Instance.attackRangeReduction -= 1;
				}
				y += h;

				label = "Decrease attack ranges (delta: " + -Cheats.Instance.attackRangeReduction + ")";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					Cheats.Instance.attackRangeReduction += 1;
				}
				y += h;

				label = "Remove enemies";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					RemoveAllEnemies();
				}
				y += h;

				label = "Destroy random enemy";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					if (aiShips.Count > 0)
					{
						AIShip ship = aiShips[Random.Range(0, aiShips.Count)];
						Unit unit = ship.GetRootUnit();
						unit.TakeDamage(unit.DamageScale, playerShip.GetRootUnit());
					}
				}
				y += h;

				label = Cheats.Instance.disableStageProgression ? "Enable stage progression" : "Disable stage progression";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					Cheats.Instance.disableStageProgression = !Cheats.Instance.disableStageProgression;
				}
				y += h;

				label = "Next stage";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					SetPendingStage(Stage + 1);
					// Stops drawing the rest of the panel this frame once a stage change has been
					// requested.
					return;
				}
				y += h;

				label = "Change background clouds";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					StageVariation bgVariation = BackgroundReferences.Instance.staticElements.GetComponent<StageVariation>();
					bgVariation.NextRandomSelection();
				}
				y += h;

				label = "Toggle player visibility";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					playerShip.ToggleVisible();
				}
				y += h;

				label = "Destroy player";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					playerShip.GetRootUnit().TakeDamage(Mathf.Infinity);
				}
				y += h;

				label = "Rebuild randomly";
				if (GUI.Button(new Rect(x, y, w, h), label))
				{
					playerShip.Build();
				}

			} // state

		} // show cheat menu
	}



	private void StartStage()
	{
		// Past the last stage only sandbox continues, because in normal play the finale takes over
		// there.
		if (!SandboxMode && Stage >= levelCount)
		{
			return;
		}
		
		UnlockManager.Instance.UnlockRandomUnit(Stage);
		
		state = State.Gameplay;
		AudioListener.pause = false;
		
		// The ramp's multiplier is raised to at least 1 before use. With a value below 1, kills
		// above the player's level would add less progress.
		difficultyRamp = difficultyRamps[Mathf.Clamp(Stage, 0, difficultyRamps.Length - 1)];
		difficultyRamp.levelMultiplier = Mathf.Max(difficultyRamp.levelMultiplier, 1.0f);
		
		difficultyRampProgress = 0.0f;
		
		UpdateDifficulty();
		
		spawnCooldownTimer = 0.0f;
		bypassSpawnCooldown = false;
		
		if (OnStageChange != null)
		{
			OnStageChange.Invoke(Stage);
		}
		
		UnlockManager.Instance.UnlockScheduledUnits(Stage);
		
		// The final stage gets its own music. Other stages switch playlists every musicSwitchRate
		// stages and otherwise keep the current one.
		if (Stage == (levelCount - 1))
		{
			PlayFinalStageMusic();
		}
		else if ((Stage % musicSwitchRate) == 0)
		{
			SwitchMusic();
		}

		// Normal play warps in through a coroutine that later re-enables population. Sandbox
		// applies the cheat settings at once.
		if (!SandboxMode)
		{
			StartCoroutine(WarpInSequence());
		}
		else
		{
			enablePopulation = !Cheats.Instance.disablePopulation;
			playerShip.invincible = Cheats.Instance.playerInvincible;
		}

		if (!SandboxMode)
		{
			// Scenario slots may be empty, and an empty stage spawns no objects. The array needs
			// an entry for every playable stage.
			CurrentScenario = scenarios[Stage];
			if (CurrentScenario)
			{
				InitScenario();
				SpawnObjectsInDonut(CurrentScenario);
			}
		}
	}

	private void SwitchMusic()
	{
		// Stops everything, advances cyclically through playlists, and loads its three layers.
		// Layers 2 and 3 start silent, for UpdateMusic to fade in.
		MasterAudio.StopAllPlaylists();

		musicIndex = (musicIndex + 1) % playlists.Length;
		string playlist = playlists[musicIndex];

		MasterAudio.ChangePlaylistByName("PlaylistController1", playlist + "1");
		MasterAudio.ChangePlaylistByName("PlaylistController2", playlist + "2");
		MasterAudio.ChangePlaylistByName("PlaylistController3", playlist + "3");

		// Silencing layers 2 and 3 here gives UpdateMusic the zero volume it needs to start their
		// fade-ins.
		PlaylistController.InstanceByName("PlaylistController2").PlaylistVolume = 0.0f;
		PlaylistController.InstanceByName("PlaylistController3").PlaylistVolume = 0.0f;
	}

	private void PlayFinalStageMusic()
	{
		MasterAudio.StopAllPlaylists();
		MasterAudio.ChangePlaylistByName("PlaylistController1", "FinalStage");
	}


	public void GameOver(AIShip culprit)
	{
		// Stopping the build countdown keeps a pending stage from warping in behind the game-over
		// screen.
		if (buildTimeCoroutine != null)
		{
			StopCoroutine(buildTimeCoroutine);
		}

		EnableGameplayUi(false);
		HideObjective();
		SceneReferences.Instance.playerBonuses.SetActive(false);

		MasterAudio.StopAllPlaylists();

		SceneReferences.Instance.gameOver.SetActive(true);

		if (!SandboxMode)
		{
			// Losing on the final stage is treated as a finale victory, so no nemesis is recorded.
			if (Stage >= (levelCount - 1))
			{
				// finale victory
				culprit = null;
			}

			// Passes the culprit and stage to persistent state as the nemesis, and gives the same
			// culprit to the game-over screen.
			PersistentState.Instance.SetNemesis(culprit, Stage);
			
			UiGameOver gameOverComponent = SceneReferences.Instance.gameOver.GetComponent<UiGameOver>();
			gameOverComponent.nemesis = culprit;
		}

		PersistentState.Instance.SaveShipHistory();
	}
	
	public int GetMetagameCurrencyReward(int stageStreak)
	{
		// A streak of 1 earns 10 and a streak of 5 earns 14.
		return 10 + (stageStreak - 1);
	}

	public void SetPendingStage(int stage)
	{
		// Called on qualifying kills, by cheats and by NextStage. It freezes the current stage,
		// then either starts the finale or begins the build countdown toward stage.
		if (Cheats.Instance.disableStageProgression)
		{
			return;
		}
		
		// Guards against a second request while one is pending. After GoToPendingStage sets Stage
		// equal to pendingStage, requests work again.
		if (pendingStage > Stage)
		{
			return; // already transitioning!
		}
		
		// Freezes the stage: no spawns or refills, spawned objects are deactivated, and every
		// enemy flees with its behaviour locked.
		enablePopulation = false;
		enableSpawnObjects = false;

		if (CurrentScenario)
		{
			foreach (StageObjectSet set in CurrentScenario.stageObjectSets)
			{
				foreach (StageObject spawnedObject in set.spawnedObjects)
				{
					ISpawnObject spawnObjectComponent = spawnedObject.GetComponent(typeof(ISpawnObject)) as ISpawnObject;
					if (spawnObjectComponent != null) {
						spawnObjectComponent.Deactivate();
					}
				}
			}
		}
		
		foreach (AIShip aiShip in aiShips)
		{
			aiShip.BeginFlee(false);
			aiShip.behaviorLocked = true;
		}

		HideObjective();
		
		MasterAudio.StopAllPlaylists();
		
		// Finale requests don't advance pendingStage. finaleStarted stops later requests from
		// restarting the sequence or counting another completion.
		if (stage >= levelCount && !SandboxMode)
		{
			SceneReferences.Instance.playerBonuses.SetActive(false);

			if (!finaleStarted)
			{
				StarterKit kit = UnlockManager.Instance.GetCurrentKit();
				if (kit)
				{
					PersistentState.Instance.allKitProgress[kit.savedGameName].gameCompletions++;
				}

				finale.StartFinaleSequence();

				finaleStarted = true;
			}
		}
		else
		{
			// Max keeps a target that was already set, so a request for a lower stage never lowers
			// it.
			pendingStage = Mathf.Max(pendingStage, stage);

			buildTimeCoroutine = BuildTime();
			StartCoroutine(buildTimeCoroutine);
		}
		
		// Receives the stage being left, not the one requested.
		if (OnStageComplete != null)
		{
			OnStageComplete.Invoke(Stage);
		}
	}

	public void NextStage()
	{
		SetPendingStage(Stage + 1);
	}

	public float GetGracePeriodTime()
	{
		// A difficulty with a positive base time replaces both values, and an incremental time of
		// zero or less then means no growth.
		StarterKit kit = UnlockManager.Instance.GetCurrentKit();
		float gracePeriodBaseTime = this.gracePeriodBaseTime;
		float gracePeriodIncrementalTime = this.gracePeriodIncrementalTime;
		if (currentDifficulty && currentDifficulty.gracePeriodBaseTime > 0.0f)
		{
			gracePeriodBaseTime = currentDifficulty.gracePeriodBaseTime;
			if (currentDifficulty.gracePeriodIncrementalTime > 0.0f)
			{
				gracePeriodIncrementalTime = currentDifficulty.gracePeriodIncrementalTime;
			}
			else
			{
				gracePeriodIncrementalTime = 0.0f;
			}
		}
		// Default values at stage 3 give 45 + 3 × 5 = 60 seconds. A difficulty with base 30 and no
		// incremental time gives 30 at any stage.
		return gracePeriodBaseTime + Stage * gracePeriodIncrementalTime;
	}
	 
	private IEnumerator BuildTime()
	{
		// The sequence is: level up, a 3-second Stage Complete header, then build mode with the
		// countdown, then warp. All waits use scaled time, so pausing holds them.
		yield return new WaitForSeconds(1.5f);

		// apply the new level to the player ship
		LevelUp(pendingStage);
		
		if (!SandboxMode)
		{
			SceneReferences.Instance.header.gameObject.SetActive(true);
			SceneReferences.Instance.header.title.text = "Stage Complete!";
		}
		
		yield return new WaitForSeconds(3f);
		
		if (!SandboxMode)
		{
			SceneReferences.Instance.header.title.text = string.Empty;
			SceneReferences.Instance.header.gameObject.SetActive(false);
		}
		
		SceneReferences.Instance.stageEnd.SetActive(true);

		if (!SandboxMode)
		{
			SceneReferences.Instance.gameProgress.SetActive(true);
		}

		MasterAudio.ChangePlaylistByName("PlaylistController1", "Build");

		// ExtraBuildTime adds to the stage's grace time. UpdateStateGameplay counts the total
		// down, so it only runs in the Gameplay state.
		initialGracePeriodTimer = GetGracePeriodTime() + ExtraBuildTime;
		
		while (initialGracePeriodTimer > 0.0f)
		{
			yield return null;
		}

		// The ship turns invincible for the warp. WarpInSequence restores the cheat setting
		// afterwards.
		playerShip.SetInvincible(true);

		SceneReferences.Instance.stageEnd.SetActive(false);
		SceneReferences.Instance.gameProgress.SetActive(false);
		SceneReferences.Instance.playerBonuses.SetActive(false);

		GoToPendingStage();
	}

	private void GoToPendingStage()
	{
		// Commits the stage change. Sandbox starts the stage at once, while normal play plays the
		// warp-out sequence first.
		Stage = pendingStage;
		
		if (!SandboxMode)
		{
			StartCoroutine(WarpOutSequence());
		}
		else
		{
			StartStage();
		}
	}

	private IEnumerator WarpOutSequence()
	{
		Stage = pendingStage;

		// Compared before the stage starts, so a stage never reached before counts as a first
		// visit.
		firstVisitToStage = Stage > PersistentState.Instance.HighestStageReached;
		
		StarterKit currentKit = UnlockManager.Instance.GetCurrentKit();
		if (currentKit)
		{
			// The kit's best stage is raised when the new stage beats either the saved kit
			// progress or the value under the kit's PlayerPrefs key.
			bool newCheck = Stage > PersistentState.Instance.allKitProgress[currentKit.savedGameName].highStage;
			bool oldCheck = Stage > PlayerPrefs.GetInt(currentKit.savedGameName + "HighStage", 0);
			
			if (newCheck || oldCheck)
			{
				PersistentState.Instance.allKitProgress[currentKit.savedGameName].highStage = Stage;
			}
		}
		
		UnlockManager.Instance.RefreshKitUnlockStates();

		// The warp runs at the cheat time scale until the end of WarpInSequence resets it to 1.
		Time.timeScale = Cheats.Instance.warpTimeScale;

		// While warping, Update keeps player input and building off.
		warping = true;
		
		ShowUnitDescription(false);


		Instantiate(refs.heartPreWarpOutEffectPrefab, playerShip.transform.position, Quaternion.identity);

		MasterAudio.PlaySound("WarpOut");
		ShakeCamera(warpOutShakeAmount, warpOutShakeTime);

		yield return new WaitForSeconds(warpOutTime);
		
		
		foreach (Transform entity in gameplayEntities.transform)
		{
			Cluster cluster = entity.GetComponent<Cluster>();
			
			// Active debris near the player is made invincible and kept for the next stage. Other
			// debris is discarded, projectiles go back to the pool, and everything else is
			// destroyed. Non-debris inside the radius is left as it is, because the later branches
			// are skipped for it.
			if (keepDebris && Vector2.Distance(playerShip.transform.position, entity.transform.position) <= keepDebrisRadius)
			{
				if (cluster && cluster.IsDebrisCluster() && entity.gameObject.activeSelf)
				{
					cluster.SetInvincible(true);
					warpDebris.Add(cluster);
				}
			}
			else if (cluster && cluster.IsDebrisCluster())
			{
				cluster.Discard();
			}
			else if (entity.GetComponent<Projectile>())
			{
				ObjectPoolManager.Instance.Release(entity.gameObject);
			}
			else
			{
				Destroy(entity.gameObject);
			}
		}
		
		CreateEffectOnWarpingShips(refs.unitWarpOutEffectPrefab);
		
		yield return new WaitForSeconds(warpOutDuration);
		
		ShowWarpingUnits(false);


		// The short delay applies only when the new stage is 0, which is the first entry after kit
		// choice.
		float timeDelay = Stage > 0 ? stageExitTime : stageExitTimeShort;
		yield return new WaitForSeconds(timeDelay);
		
		// Old enemies and scenario objects are cleared only after the ship has vanished, just
		// before StartStage sets up the new stage.
		RemoveAllEnemies();
		ClearSpawnedObjects();
		StartStage();


	}

	private IEnumerator WarpInSequence()
	{
		// Resets to combat zoom, then plays the warp-in effects. It shows the ship and carried
		// debris again, handles the UI, and finally starts the stage intro and restores time.
		Camera.main.transform.position = new Vector3(Camera.main.transform.position.x,
		                                             Camera.main.transform.position.y, cameraZCombatDefault);


		Instantiate(refs.heartPreWarpInEffectPrefab, playerShip.transform.position, Quaternion.identity);

		// The finale object must exist before the peacekeeper can be killed, since
		// OnAiShipDestroyed writes to it.
		if (Stage == (levelCount - 1))
		{
			finale = Instantiate(refs.finalePrefab) as Finale;
		}

		SceneReferences.Instance.stageBegin.SetActive(true);
		SceneReferences.Instance.gameProgress.SetActive(true);

		yield return new WaitForSeconds(warpInTime);

		CreateEffectOnWarpingShips(refs.unitWarpInEffectPrefab);

		MasterAudio.PlaySound("WarpIn");
		
		yield return new WaitForSeconds(warpInDuration);
		
		// The ship and carried debris reappear only after the warp-in effect has played. The
		// debris is then made vulnerable again and the carry list is cleared.
		ShowWarpingUnits(true);
		foreach (Cluster debris in warpDebris)
		{
			debris.SetInvincible(false);
		}
		warpDebris.Clear();
		
		playerShip.invincible = Cheats.Instance.playerInvincible;
		warping = false;
		
		yield return new WaitForSeconds(gameProgressHideDelay);
		
		SceneReferences.Instance.stageBegin.SetActive(false);
		SceneReferences.Instance.gameProgress.SetActive(false);
		SceneReferences.Instance.playerBonuses.SetActive(true);
		
		yield return new WaitForSeconds(stageIntroDelay);

		// Spawning resumes only after the progress UI has hidden and the intro delay has passed.
		enablePopulation = !Cheats.Instance.disablePopulation;
		enableSpawnObjects = true;
		
		Dialogue dialogue = null;

		Scenario scenario = CurrentScenario;

		// Intro priority: a random scenario intro, then the stage's own intro on a first visit,
		// then a random pick from this stage's extra intros and the common list together.
		if (scenario && scenario.intros.list.Length > 0)
		{
			// scenario intro
			dialogue = scenario.intros.list[Random.Range(0, scenario.intros.list.Length)];
		}
		else if (firstVisitToStage && stageIntros.Length > Stage)
		{
			// stage intro
			dialogue = stageIntros[Stage];
		}
		else
		{
			// random intro
			DialogueList? stageList = null;
			// The nullable wrapper records whether this stage has its own extra intro list, since
			// the array may be shorter than the stage count.
			if (subsequentStageIntros.Length > Stage)
			{
				stageList = subsequentStageIntros[Stage];
			}
			
			int total = commonStageIntros.list.Length;
			if (stageList != null)
			{
				total += ((DialogueList)stageList).list.Length;
			}
			
			// The pick indexes both lists as one pool. With 3 stage intros and 5 common ones, 6
			// selects common entry 3. With both lists empty, no dialogue is chosen.
			int selected = Random.Range(0, total);
			if (stageList != null)
			{
				if (selected < ((DialogueList)stageList).list.Length)
				{
					dialogue = ((DialogueList)stageList).list[selected];
				}
				else if (selected < total)
				{
					dialogue = commonStageIntros.list[selected - ((DialogueList)stageList).list.Length];
				}
			}
			else if (selected < commonStageIntros.list.Length)
			{
				dialogue = commonStageIntros.list[selected];
			}
		}
		
		if (dialogue != null)
		{
			ChatterSystem.Instance.Dialogue(dialogue, StageIntroComplete);
		}
		else
		{
			StageIntroComplete();
		}

		// Time resumes right after the dialogue is started, not when it ends.
		Time.timeScale = 1.0f;
	}

	private void StageIntroComplete()
	{
		// Shows the objective for 5 seconds after the intro, or at once when there was no intro.
		StartCoroutine(ShowObjectiveBriefly());
	}

	private IEnumerator ShowObjectiveBriefly()
	{
		ShowObjective();
		yield return new WaitForSeconds(5f);
		HideObjective();
	}

	private void LevelUp(int targetLevel)
	{
		// The ship's level stops at levelCount - 1, even when the finale stage is requested.
		playerShip.Level = Mathf.Min(targetLevel, levelCount - 1);
		Instantiate(refs.heartLevelUpEffectPrefab, playerShip.transform.position, Quaternion.identity);

		MasterAudio.PlaySound("LevelUp");
	}


	private void CreateEffectOnWarpingShips(GameObject effectPrefab)
	{
		// Adds the effect to every unit of the player ship and of each carried debris cluster, the
		// same set ShowWarpingUnits toggles.
		CreateEffectOnClusterUnits(playerShip, effectPrefab);
		foreach (Cluster cluster in warpDebris)
		{
			CreateEffectOnClusterUnits(cluster, effectPrefab);
		}
	}

	private void CreateEffectOnClusterUnits(Cluster cluster, GameObject effectPrefab)
	{
		// Each effect instance is parented to its unit, centred on it, and given no world
		// rotation.
		List<Unit> units = cluster.GetUnits();
		if (units != null)
		{
			foreach (Unit unit in units)
			{
				GameObject instance = Instantiate(effectPrefab) as GameObject;
				instance.transform.parent = unit.transform;
				instance.transform.localPosition = Vector3.zero;
				instance.transform.rotation = Quaternion.identity;
			}
		}
	}

	private void ShowUnit(Unit unit, bool show)
	{
		// Hides or shows a unit by switching its renderers, except those on the UI sorting layer,
		// its colliders, scripts and animators, and marking it as warping.
		Renderer[] rens = unit.GetComponentsInChildren<Renderer>();
		foreach (Renderer ren in rens)
		{
			if (ren.sortingLayerName != "UI") ren.enabled = show;
		}

		Collider2D[] cols = unit.GetComponentsInChildren<Collider2D>();
		foreach (Collider2D col in cols) col.enabled = show;

		MonoBehaviour[] mbs = unit.GetComponentsInChildren<MonoBehaviour>();
		foreach (MonoBehaviour mb in mbs) mb.enabled = show;
		unit.warping = !show;
		
		Animator[] animators = unit.GetComponentsInChildren<Animator>();
		foreach (Animator a in animators) a.enabled = show;
	}


	private void ShowWarpingUnits(bool show)
	{
		// Acts on the player ship and on every carried debris cluster.
		List<Unit> units = playerShip.GetUnits();
		if (units != null)
		{
			foreach (Unit unit in units)
			{
				ShowUnit(unit, show);
			}
		}

		foreach (Cluster cluster in warpDebris)
		{
			units = cluster.GetUnits();
			if (units != null)
			{
				foreach (Unit unit in units)
				{
					ShowUnit(unit, show);
				}
			}
		}
	}


	private void UpdateDifficulty()
	{
		// Maps stage progress linearly from ramp start to end onto 0–1, and interpolates quota,
		// attack chance and high-level chance between their minimum and maximum.
		DifficultyRamp ramp = difficultyRamp;
		
		difficultyRampProgressPercent = 0.0f;
		int diff = ramp.end - ramp.start;
		if (diff > 0)
		{
			difficultyRampProgressPercent = (difficultyRampProgress - (float)ramp.start) / (float)diff;
			difficultyRampProgressPercent = Mathf.Clamp(difficultyRampProgressPercent, 0.0f, 1.0f);
		}
		
		// Progress 25 on a 0–100 ramp gives 0.25. Quota 2–6 then gives 2 + (int)(4 × 0.25) = 3.
		// When end is not after start, every value stays at its minimum.
		aiQuota = ramp.aiQuotaMin + (int)((float)(ramp.aiQuotaMax - ramp.aiQuotaMin) * difficultyRampProgressPercent);
		
		aiAttackChance = ramp.aiAttackChanceMin + (ramp.aiAttackChanceMax - ramp.aiAttackChanceMin) * difficultyRampProgressPercent;
		
		aiHighLevelChance = ramp.aiHighLevelChanceMin + (ramp.aiHighLevelChanceMax - ramp.aiHighLevelChanceMin) * difficultyRampProgressPercent;
	}


	public AIShip GetNearestEnemy(float maxDistance)
	{
		// Picks the enemy closest to the player within maxDistance, boundary included, or returns
		// null.
		AIShip nearestShip = null;
		float nearestShipDistance = 0.0f;
		foreach (AIShip ship in aiShips)
		{
			float distance = Vector2.Distance(playerShip.transform.position, ship.transform.position);
			if (distance <= maxDistance && (nearestShip == null || distance < nearestShipDistance))
			{
				nearestShipDistance = distance;
				nearestShip = ship;
			}
		}
		return nearestShip;
	}

	public AIShip GetTargetEnemy(float maxDistance, Transform origin)
	{
		// Picks the nearest enemy that IsValidTarget accepts, measured from origin rather than
		// from the player.
		AIShip targetShip = null;
		float targetShipDistance = 0.0f;

		foreach (AIShip ship in aiShips)
		{
			float distance = Vector2.Distance(origin.position, ship.transform.position);

			if (IsValidTarget(maxDistance, origin, ship.transform))
			{
				if (targetShip == null || distance < targetShipDistance)
				{
					targetShipDistance = distance;
					targetShip = ship;
				}
			}
		}

		return targetShip;
	}

	public bool IsValidTarget(float maxDistance, Transform origin, Transform target)
	{
		float distance = Vector2.Distance(origin.position, target.position);

		// A valid target is within range and not behind origin along origin's local y axis.
		return distance <= maxDistance && origin.InverseTransformPoint(target.position).y >= 0.0f;
	}

	public void Mute(bool mute)
	{
		// Sets the global listener volume, so every sound is affected.
		AudioListener.volume = mute ? 0 : 1;
	}

	public void Pause(bool pause)
	{
		// Pausing freezes time and audio. Unpausing always returns to Gameplay at normal speed,
		// whatever the earlier state was.
		if (pause)
		{
			state = State.Paused;
			Time.timeScale = 0.0f;
			AudioListener.pause = true;
		}
		else
		{
			state = State.Gameplay;
			Time.timeScale = 1.0f;
			AudioListener.pause = false;
		}
		
		SceneReferences.Instance.pause.SetActive(pause);
	}

	public void MainMenu()
	{
		// Saves progress before loading, so the next scene reads the updated flags.
		PersistentState.Instance.skipToMenu = true;
		
		PersistentState.Instance.SaveProgress();
		Application.LoadLevel("MainMenu");
	}

	public void Sandbox()
	{
		PersistentState.Instance.requestSandboxMode = true;
		
		PersistentState.Instance.SaveProgress();
		Application.LoadLevel("default");
	}

	public void Restart()
	{
		// Reloading the current scene keeps sandbox mode, because Awake reads and clears this
		// flag.
		PersistentState.Instance.requestSandboxMode = SandboxMode;
		
		PersistentState.Instance.SaveProgress();
		Application.LoadLevel(Application.loadedLevel);
	}
	
	public void Quit()
	{
		Application.Quit();
	}

	public void Upgrade()
	{
		// Time and audio freeze. The upgrade camera still moves, because its coroutine steps once
		// per frame rather than in scaled time.
		state = State.Upgrade;
		Time.timeScale = 0.0f;
		AudioListener.pause = true;
		StartCoroutine(SetUpgradeCamera());
	}
	
	private IEnumerator SetUpgradeCamera()
	{
		// Starts at the closest zoom and pulls back one cameraZChange per frame until the ship is
		// visible. It stops after passing cameraZMin.
		Camera.main.transform.position = new Vector3(Camera.main.transform.position.x,
		                                             Camera.main.transform.position.y, cameraZMax);
		yield return null;
		while (!playerShip.IsVisible())
		{
			Camera.main.transform.Translate(0f, 0f, -cameraZChange);
			yield return null;
			if (Camera.main.transform.position.z < cameraZMin)
			{
				break;
			}
		}
	}

	private void StartKitChoice()
	{
		// Reached from Start or as the tutorial's done callback. Gameplay UI is hidden and the
		// camera moves to build zoom.
		state = State.KitChoice;
		EnableGameplayUi(false);
		SceneReferences.Instance.kitSelect.SetActive(true);
		SetBuildCamera();
	}

	public void SetBuildCamera()
	{
		Camera.main.transform.position = new Vector3(Camera.main.transform.position.x,
		                                             Camera.main.transform.position.y, cameraZBuildDefault);
	}

	public void EndKitChoice()
	{
		// Nothing happens until a kit is selected, except in sandbox.
		if (SandboxMode || UnlockManager.Instance.SelectStarterKit())
		{

			// A negative cheat value means stage 0. Setting pendingStage equal to Stage makes
			// GoToPendingStage enter this same stage.
			Stage = Cheats.Instance.startOnStage >= 0 ? Cheats.Instance.startOnStage : 0;
			pendingStage = Stage;

			if (Cheats.Instance.startOnStage >= 0)
			{
				// Unlocks what each skipped stage would have given, so a cheat start on stage 3
				// runs stages 0–2.
				for (int i = 0; i < Cheats.Instance.startOnStage; i++)
				{
					UnlockManager.Instance.UnlockScheduledUnits(i);
					UnlockManager.Instance.UnlockRandomUnit(i);
				}
			}

			SceneReferences.Instance.kitSelect.SetActive(false);
			SceneReferences.Instance.shipHistory.SetActive(false);
			
			BackgroundReferences.Instance.tutorialStage.SetActive(false);

			if (!SandboxMode)
			{
				SetScenarios();
			}

			EnableGameplayUi(true);
			playerShip.SetInvincible(true);
			enablePopulation = false;

			PersistentState.Instance.CurrencyThisGame = 0;
			
			// Starts the warp into the first stage. The heart-only check runs after this call
			// starts.
			GoToPendingStage();

			StartedWithHeartOnly = (playerShip.GetUnitCount() <= 1);

			GameDuration = 0.0f;
		}
	}

	public void ShowUnitDescription(bool show, Unit unit = null)
	{
		// Showing without a unit keeps the previous follow target and unit.
		unitDescription.gameObject.SetActive(show);
		
		if (show && unit != null)
		{
			unitDescription.follow = unit.transform;
			unitDescription.unit = unit;
		}
	}

	public void JumpNow()
	{
		// Ends the build countdown, so BuildTime goes on to the warp next frame.
		initialGracePeriodTimer = 0.0f;
	}
	
	private void StartTutorial()
	{
		state = State.Tutorial;
		// The tutorial moves to kit choice through its done callback.
		Tutorial tutorial = Instantiate(refs.tutorialPrefab) as Tutorial;
		tutorial.doneCallback = StartKitChoice;
	}

	public void EnableGameplayUi(bool enable)
	{
		// Shows or hides the gameplay UI root and the chatter together.
		SceneReferences.Instance.gameplay.SetActive(enable);
		ChatterSystem.Instance.EnableChatter(enable);
	}

	private void ShowObjective()
	{
		SceneReferences.Instance.objective.gameObject.SetActive(true);
		
		// The objective names the next level. Before the final stage it adds "+" to mean that
		// level or higher.
		int nextup = Stage + 1;
		
		// generate a human-readable string representing the hex code for the next level's color
		Color32 color = levelColors[nextup];
		string hexR = color.r.ToString("X2"); // format the color component using hexadecimal
		string hexG = color.g.ToString("X2");
		string hexB = color.b.ToString("X2");
		string hexA = color.a.ToString("X2");
		string hex = hexR + hexG + hexB + hexA;

		string objectiveText = "Destroy a <color=#" + hex + ">Level " + (nextup + 1) + (nextup < instance.levelCount ? "+" : string.Empty) + "</color> enemy";
		
		SceneReferences.Instance.objective.text = objectiveText;
	}

	private void HideObjective()
	{
		SceneReferences.Instance.objective.gameObject.SetActive(false);
	}

	public void ToggleEnemiesInvincible()
	{
		foreach (AIShip aiShip in aiShips)
		{
			// Flips each enemy individually, so ships already in different states stay opposite.
			aiShip.SetInvincible(!aiShip.IsInvincible());
		}
	}

	public void ShakeCamera(Vector3 amount, float time)
	{
		GameObject shakeTarget = SceneReferences.Instance.cameraShakeTarget;

		// Puts the target back at the origin and replaces any running shake. UpdateCamera reads
		// the target's position, so the camera settles back in place.
		shakeTarget.transform.position = Vector3.zero;

		iTween.Stop(shakeTarget, "ShakePosition");

		Hashtable parameters = new Hashtable();
		parameters.Add("name", "CameraShake");
		parameters.Add("amount", amount);
		parameters.Add("time", time);

		iTween.ShakePosition(shakeTarget, parameters);
	}
	
	public void CreditsDismissed()
	{
		finale.CreditsDismissed();
	}

	private void SetScenarios()
	{
		// For each scenario set, makes one weighted random pick and places it at a random stage in
		// the set's range. It only fills empty slots, so earlier sets take priority.
		foreach (ScenarioSet scenarioSet in currentDifficulty.randomScenarios)
		{
			// total the scenario weights
			int totalWeight = 0;
			// With weights 1 and 3 the total is 4. A roll of 0 picks the first scenario and rolls
			// 1–3 pick the second. A total of 0 picks nothing.
			for (int i = 0; i < scenarioSet.scenarios.Length; i++)
			{
				totalWeight += scenarioSet.scenarios[i].weight;
			}
			
			// generate a random value between 0 and the total weight
			int value = UnityEngine.Random.Range(0, totalWeight);
			Scenario selected = null;
			
			// find a scenario closest but not over the random value
			totalWeight = 0;
			for (int i = 0; i < scenarioSet.scenarios.Length; i++)
			{
				totalWeight += scenarioSet.scenarios[i].weight;
				if (value < totalWeight)
				{
					selected = scenarioSet.scenarios[i].scenario;
					break;
				}
			}
			
			// select a target stage index
			int stage = UnityEngine.Random.Range(scenarioSet.stageMin, scenarioSet.stageMax + 1);
			
			// assign the scenario to the scenario list at this index, if that stage is unassigned
			if (scenarios[stage] == null && selected != null)
			{
				// The stage is drawn from stageMin to stageMax inclusive. The slot is written in
				// this component's scenarios array, and StartStage then reads it.
				scenarios[stage] = selected;
			}
		}
	}

	public void OnManualUnitAttach(Unit unit)
	{
		// Records manual attaches for this game, with girder upgrades tracked separately.
		AttachedDuringGame = true;
		if (unit is GirderUpgrade)
		{
			AttachedUpgradeDuringGame = true;
		}
	}

	public void KitWasUnlocked(StarterKit kit)
	{
		// The methods from here on let other scripts raise this class's events. Each does nothing
		// when no listener is attached.
		if (OnKitUnlocked != null)
		{
			OnKitUnlocked.Invoke(kit);
		}
	}

	public void ShipWasShared()
	{
		if (OnShipShared != null)
		{
			OnShipShared.Invoke();
		}
	}

	public void MissileWasDestroyed()
	{
		if (OnMissileDestroyed != null)
		{
			OnMissileDestroyed.Invoke();
		}
	}

	public void EnemyHasFled()
	{
		if (OnEnemyFled != null)
		{
			OnEnemyFled.Invoke();
		}
	}
}
