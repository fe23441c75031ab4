// The jobs of the game scene, played through the "default" and "Background" scenes example/ builds
// and its typed commands.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameTests
{
	// The game scene on a fresh save with the tutorial done: kit select, Scout preselected.
	static Play KitSelect()
	{
		Play play = new Play(null);
		PlayerPrefs.SetInt("Tutorial", 1);
		EngineHost.LoadScene("default");
		play.Do("wait 0.5");
		return play;
	}

	// Jumps with the chosen kit and waits out the warp and the stage intro.
	static Global Stage1(Play play)
	{
		play.Do("click Jump now", "wait 18");
		Assert.Equal(Global.State.Gameplay, Global.Instance.GetState());
		return Global.Instance;
	}

	// Plays on until done() holds (at most the given seconds of game time).
	static void Until(Play play, Func<bool> done, float seconds = 40)
	{
		for (float t = 0; t < seconds && !done(); t += 0.25f)
			play.Do("wait 0.25");
		Assert.True(done());
	}

	// Waits for an enemy that has built itself.
	static AIShip Enemy(Play play)
	{
		Func<AIShip> built = () => UnityEngine.Object.FindObjectsOfType<AIShip>().FirstOrDefault(s => s.heart);
		Until(play, () => built());
		return built();
	}

	static Unit Gun { get { return Global.Instance.playerShip.heart; } }

	static void Kill(Cluster ship, Unit culprit)
	{
		ship.GetComponentInChildren<Heart>().TakeDamage(1000, culprit);
	}

	[Fact]
	public void ContinueAfterTheTutorialOpensKitSelect()
	{
		using var play = new Play();
		PlayerPrefs.SetInt("Tutorial", 1);
		play.Do("wait 10", "click Continue", "wait 1");
		Assert.Equal(1, Application.loadedLevel);
		Assert.Equal(Global.State.KitChoice, Global.Instance.GetState());
		string shown = play.Do("show");
		Assert.Contains("Button: Scout", shown);
		Assert.Contains("Button: Jump now", shown);
		Assert.Contains("[x] Normal", shown);
	}

	[Fact]
	public void KitAndDifficultyChosenThenTheJumpStartsStage1()
	{
		using var play = KitSelect();
		Global g = Global.Instance;
		// With no intro to pick, the stage starts without one.
		g.stageIntros = new Dialogue[0];
		g.subsequentStageIntros[0].list = new Dialogue[0];
		g.commonStageIntros.list = new Dialogue[0];
		// A locked kit shows what unlocks it and cannot jump.
		play.Do("click Brawler", "wait 0.1");
		Assert.Contains("Button: Reach Stage 2 with Scout to unlock", play.Do("show"));
		Assert.StartsWith("? Jump is not interactable", play.Do("click Jump"));
		play.Do("click Scout", "click Hard", "wait 0.5");
		Assert.Same(g.difficulties[1], g.currentDifficulty);
		Assert.Equal(1, PlayerPrefs.GetInt("Difficulty"));
		play.Do("click Jump now", "wait 8");
		Assert.Equal(Global.State.Gameplay, g.GetState());
		Assert.Equal(0, g.Stage);
		Assert.Contains("StageName: Stage 1", play.Do("show"));
		Assert.False(g.refs.unlockManagerPrefab.starterKits[0].newFlag);
		Until(play, () => SceneReferences.Instance.objective.gameObject.activeSelf, 10);
	}

	[Fact]
	public void TheShipFliesAndTheCameraZooms()
	{
		using var play = KitSelect();
		PlayerShip ship = Global.Instance.playerShip;
		Rigidbody2D body = ship.rigidbody2D;
		Transform world = UnityEngine.Object.FindObjectOfType<TutorialTarget>().transform;
		foreach (string key in new[] { "W", "S", "A", "D", "Q", "E" })
		{
			body.velocity = Vector2.zero;
			body.angularVelocity = 0;
			ship.transform.rotation = Quaternion.identity;
			Vector3 before = world.position;
			play.Do("key " + key + " 0.5");
			Vector2 v = body.velocity;
			float turn = body.angularVelocity;
			Assert.True(key == "W" ? v.y > 0.5f : key == "S" ? v.y < -0.5f : key == "A" ? turn > 10 : key == "D" ? turn < -10
				: key == "Q" ? v.x < -0.5f : v.x > 0.5f, key + ": " + v + " " + turn);
			// The floating origin keeps the ship at the origin and moves the world instead.
			if (key == "W")
			{
				Assert.Equal(Vector3.zero, ship.transform.position);
				Assert.True(world.position.y < before.y - 0.1f);
			}
		}

		float z = Camera.main.transform.position.z;
		play.Do("key X 0.5");
		Assert.True(Camera.main.transform.position.z < z - 1);
		z = Camera.main.transform.position.z;
		play.Do("key Z 0.2");
		Assert.True(Camera.main.transform.position.z > z);
		z = Camera.main.transform.position.z;
		play.Do("scroll -1");
		Assert.Equal(z - 2, Camera.main.transform.position.z, 3);
	}

	[Fact]
	public void SpaceFires()
	{
		using var play = KitSelect();
		// One kit module straight ahead as the target, the others out of the line of fire.
		Cluster[] debris = UnityEngine.Object.FindObjectsOfType<Cluster>().Where(c => c.IsDebrisCluster()).ToArray();
		foreach (Cluster c in debris)
			c.transform.position = new Vector3(20, c.transform.position.y, 0);
		debris[0].transform.position = new Vector3(0, 6, 0);
		Unit target = debris[0].GetRootUnit();
		play.Do("down Space", "wait 0.1");
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<Projectile>(), p => p.transform.position.y > 0.5f);
		play.Do("wait 0.5", "up Space");
		Assert.True(target == null || target.Health < 1);
	}

	[Fact]
	public void EnemiesSpawnAttackTakeDamageAndDieLeavingCash()
	{
		using var play = KitSelect();
		Global g = Stage1(play);
		AIShip enemy;
		// A random build may carry no weapon: such a ship is shot down and the next one taken.
		while ((enemy = Enemy(play)).GetWeaponCount() == 0)
		{
			Kill(enemy, Gun);
			play.Do("wait 0.1");
		}
		enemy.heart.TakeDamage(0.1f, Gun);
		Assert.True(enemy.heart.Health < 1);
		Assert.Equal("Attack", enemy.GetCurrentBehaviorLabel());
		Until(play, () => Fired(enemy), 10);

		// Stunned twice over, or touched by the ship while stunned, it holds still, then attacks again, and the
		// second stun's timer changes nothing after that; stunned while staying, it stays once the stun is over.
		enemy.Stun(0.3f);
		play.Do("wait 0.2");
		enemy.Stun(0.3f);
		enemy.OnCollide(g.playerShip);
		Assert.Equal("Stay", enemy.GetCurrentBehaviorLabel());
		play.Do("wait 0.2");
		Assert.Equal("Attack", enemy.GetCurrentBehaviorLabel());
		enemy.BeginStay();
		play.Do("wait 0.3");
		Assert.Equal("Stay", enemy.GetCurrentBehaviorLabel());
		enemy.Stun(0.1f);
		play.Do("wait 0.3");
		Assert.False(enemy.IsStunned());
		Assert.Equal("Stay", enemy.GetCurrentBehaviorLabel());

		int cash = UnityEngine.Object.FindObjectsOfType<PickupCash>().Length;
		Kill(enemy, Gun);
		play.Do("wait 0.1");
		Assert.True(enemy == null);
		Assert.Equal(cash + 1, UnityEngine.Object.FindObjectsOfType<PickupCash>().Length);
		// A kill at the stage's level does not end the stage.
		Assert.Equal(0, g.pendingStage);
	}

	// A shot of the enemy's in flight, or its beam on.
	static bool Fired(Ship enemy)
	{
		return enemy.GetComponentInChildren<Beam>() || UnityEngine.Object.FindObjectsOfType<Projectile>().Any(p => p.Origin && p.Origin.Cluster == enemy);
	}

	[Fact]
	public void KitDebrisIsDraggedOntoTheShip()
	{
		using var play = KitSelect();
		Unit girder = Drag(play, "Girder1x1");
		Assert.Same(Global.Instance.playerShip, girder.Cluster);
		Assert.Equal(2, Global.Instance.playerShip.GetUnitCount());
	}

	// Drags a loose module of that kind (set down near the still ship, the other loose modules out of the way) to the
	// heart's top side.
	static Unit Drag(Play play, string kind)
	{
		Unit unit = UnityEngine.Object.FindObjectsOfType<Unit>().First(u => u.Cluster.IsDebrisCluster() && u.serializedName == kind);
		foreach (Cluster c in UnityEngine.Object.FindObjectsOfType<Cluster>().Where(c => c.IsDebrisCluster()))
			c.transform.position += new Vector3(20, 0, 0);
		Rigidbody2D body = Global.Instance.playerShip.rigidbody2D;
		body.velocity = Vector2.zero;
		body.angularVelocity = 0;
		unit.Cluster.transform.position += new Vector3(3, 3, 0) - unit.transform.position;
		play.Do("mouse 3 3", "drag 0 1.1");
		return unit;
	}

	[Fact]
	public void StageObjectsSpawnAndChestsDropModules()
	{
		using var play = KitSelect();
		Stage1(play);
		string shown = play.Do("show");
		foreach (string name in new[] { "Chest", "HealthPickup", "CloudGenerator", "CashPickup" })
			Assert.Contains("StageObject " + name + "(Clone)", shown);
		Chest chest = UnityEngine.Object.FindObjectOfType<Chest>();
		Vector3 at = chest.transform.position;
		chest.TakeDamage(1, Gun);
		play.Do("wait 0.1");
		Assert.True(chest == null);
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<Unit>(), u => u.Cluster.IsDebrisCluster() && Vector2.Distance(u.transform.position, at) < 3);
	}

	[Fact]
	public void KillingAHigherLevelEnemyWarpsToTheNextStage()
	{
		using var play = KitSelect();
		Global g = Stage1(play);
		AIShip enemy = Enemy(play);
		enemy.Level = 1;
		Kill(enemy, Gun);
		Assert.Equal(1, g.pendingStage);
		Until(play, () => SceneReferences.Instance.header.gameObject.activeSelf, 5);
		Assert.Equal("Stage Complete!", SceneReferences.Instance.header.title.text);
		Until(play, () => SceneReferences.Instance.stageEnd.activeSelf, 5);
		play.Do("click Jump now");
		Until(play, () => SceneReferences.Instance.stageBegin.activeSelf, 15);
		Assert.Equal(1, g.Stage);
		Assert.Equal(1, g.playerShip.Level);
		// Reaching stage 2 with Scout unlocks Brawler.
		Assert.True(UnlockManager.Instance.starterKits[1].unlocked);
		Assert.Contains("StageName: Stage 2", play.Do("wait 0.5", "show"));
	}

	[Fact]
	public void EscapePausesAndEachPauseButtonWorks()
	{
		using var play = KitSelect();
		Global g = Stage1(play);
		GameObject pause = SceneReferences.Instance.pause, options = SceneReferences.Instance.options;
		play.Do("key Escape");
		Assert.Equal(Global.State.Paused, g.GetState());
		Assert.True(pause.activeSelf);
		Assert.Equal(0, Time.timeScale);
		play.Do("click Resume");
		Assert.Equal(Global.State.Gameplay, g.GetState());
		Assert.False(pause.activeSelf);
		Assert.Equal(1, Time.timeScale);

		// Escape inside options goes back to the pause panel; Escape there unpauses.
		play.Do("key Escape", "click Options");
		Assert.True(options.activeSelf);
		play.Do("key Escape");
		Assert.False(options.activeSelf);
		Assert.True(pause.activeSelf);
		play.Do("key Escape");
		Assert.Equal(Global.State.Gameplay, g.GetState());

		// Each way out of the pause panel leads to a scene where time runs.
		play.Do("key Escape", "click Restart", "wait 0.5");
		Assert.NotSame(g, Global.Instance);
		Assert.Equal(Global.State.KitChoice, Global.Instance.GetState());
		Assert.Equal(1, Time.timeScale);
		Stage1(play);
		play.Do("key Escape", "click Main Menu", "wait 0.5");
		Assert.Equal(0, Application.loadedLevel);
		Assert.Equal(1, Time.timeScale);
		play.Do("click Continue", "wait 0.5");
		Stage1(play);
		play.Do("key Escape", "click Sandbox", "wait 0.5");
		Assert.True(Global.Instance.SandboxMode);
		Assert.True(SceneReferences.Instance.shipHistory.activeSelf);
		Assert.Equal(1, Time.timeScale);
		play.Do("click Select", "key Escape", "click Quit");
		Assert.True(EngineHost.QuitRequested);
	}

	[Fact]
	public void LosingTheShipShowsGameOverWithTheNemesis()
	{
		using var play = KitSelect();
		Global g = Stage1(play);
		AIShip enemy = Enemy(play);
		Kill(g.playerShip, enemy.heart);
		play.Do("wait 7");
		Assert.True(SceneReferences.Instance.gameOver.activeSelf);
		Assert.Equal(0, PersistentState.Instance.progress.nemesisStage);
		Assert.Equal(enemy.Level, PersistentState.Instance.progress.nemesisLevel);
		Assert.Equal(enemy.designation, PersistentState.Instance.progress.nemesisName);
		Assert.Contains("NemesisName: " + enemy.GetChatterName(), play.Do("show"));
		Assert.True(File.Exists(Path.Combine(play.saveDir, "ships.dat")));
	}

	[Fact]
	public void TheTutorialRunsItsStepsToKitSelect()
	{
		using var play = new Play("default");
		play.Do("wait 0.1");
		Global g = Global.Instance;
		Assert.Equal(Global.State.Tutorial, g.GetState());
		Func<string, Func<bool>> step = name => () => FindStep() == name && SceneReferences.Instance.tutorialAdvice.gameObject.activeSelf;
		Until(play, step("TutorialStepMove"));
		play.Do("down E");
		Until(play, () => FindStep() != "TutorialStepMove", 10);
		play.Do("up E");
		Until(play, step("TutorialStepZoomOut"));
		play.Do("key X 3");
		Until(play, step("TutorialStepShoot"));
		play.Do("key Space");
		Until(play, step("TutorialStepBuild"));
		Drag(play, "Girder1x1");
		Until(play, step("TutorialStepDestroy"));
		TutorialTarget[] targets = UnityEngine.Object.FindObjectsOfType<TutorialTarget>().Take(3).ToArray();
		// Two hits on one target in a frame count once.
		int destroyed = g.tutorialTargetsDestroyed;
		targets[0].TakeDamage(1, Gun);
		targets[0].TakeDamage(1, Gun);
		Assert.Equal(destroyed + 1, g.tutorialTargetsDestroyed);
		foreach (TutorialTarget t in targets.Skip(1))
			t.TakeDamage(1, Gun);
		// A blueprint kept for the Scout kit (as from an earlier game) outlasts the first kit choice.
		ShipBlueprint kept = new ShipBlueprint();
		PersistentState.Instance.kitMemory["KitScout"] = kept;
		Until(play, () => g.GetState() == Global.State.KitChoice, 20);
		Assert.True(SceneReferences.Instance.kitSelect.activeSelf);
		Assert.True(PersistentState.Instance.progress.tutorial);
		play.Do("click Scout", "wait 0.5");
		Assert.Same(kept, PersistentState.Instance.kitMemory["KitScout"]);
	}

	static string FindStep()
	{
		TutorialStep s = UnityEngine.Object.FindObjectOfType<TutorialStep>();
		return s ? s.GetType().Name : null;
	}

	[Fact]
	public void SandboxOpensShipHistoryAndTheSandboxMenu()
	{
		using var play = KitSelect();
		// The game has recorded this ship in the history; the menu's Sandbox shows it.
		EngineHost.LoadScene("MainMenu");
		play.Do("wait 10", "click Sandbox", "wait 0.5");
		Global g = Global.Instance;
		Assert.True(g.SandboxMode);
		Assert.Equal(Global.State.ShipHistory, g.GetState());
		Assert.Contains("Position: Ship 1 of 1", play.Do("show"));
		Assert.Equal("", play.Do("click Select", "wait 0.5"));
		Assert.Equal(Global.State.Gameplay, g.GetState());
		play.Do("key Tab");
		Assert.True(SceneReferences.Instance.sandboxMenu.activeSelf);
		Assert.Contains("[x] Invincible: none", play.Do("show"));
		// Stage skips are locked until stage 2 is reached, from the first open on.
		Assert.StartsWith("? 2 is not interactable", play.Do("click 2"));
		play.Do("key Tab");
		Assert.False(SceneReferences.Instance.sandboxMenu.activeSelf);
		PlayerPrefs.SetInt("SandboxStageSkip", 1);
		play.Do("key Tab", "click 2");
		Assert.Equal(1, g.pendingStage);
	}

	// Turrets ride the floating origin with the other stage objects: the ship reaches them, they fire only
	// within their range, and they despawn far away.
	[Fact]
	public void TurretsMoveWithTheWorldFireInRangeAndDespawnFarAway()
	{
		using var play = KitSelect();
		Global g = Global.Instance;
		g.scenarios[0] = g.difficulties[0].randomScenarios[1].scenarios[0].scenario;
		g.population.aiLowLevelQuota = 0;
		Stage1(play);
		AITurret turret = UnityEngine.Object.FindObjectsOfType<AITurret>().First(t => t.GetComponentInChildren<Launcher>());
		Chest chest = UnityEngine.Object.FindObjectOfType<Chest>();
		turret.transform.position = new Vector3(0, 60, 0);
		Vector3 apart = turret.transform.position - chest.transform.position;
		play.Do("wait 2");
		Assert.False(Fired(turret));
		g.playerShip.transform.position = turret.transform.position + new Vector3(0, -10, 0);
		play.Do("wait 0.1");
		Assert.True(Vector2.Distance(apart, turret.transform.position - chest.transform.position) < 1);
		Until(play, () => Fired(turret), 5);
		g.playerShip.transform.position = turret.transform.position + new Vector3(0, -200, 0);
		play.Do("wait 0.1");
		Assert.True(turret == null);
	}

	// Flying one way, stars and dust tiles move and wrap around within their bounds.
	[Fact]
	public void StarsAndDustTilesMoveAndWrapAsTheShipFlies()
	{
		using var play = KitSelect();
		Transform stars = UnityEngine.Object.FindObjectOfType<Starfield>().transform;
		Transform tiles = UnityEngine.Object.FindObjectOfType<TilingBackground>().transform;
		Vector3 star = stars.GetChild(0).position, tile = tiles.GetChild(0).position;
		for (int i = 0; i < 30; i++)
		{
			Global.Instance.playerShip.transform.position = new Vector3(0, 8, 0);
			play.Do("wait 0.04");
		}
		Assert.NotEqual(star, stars.GetChild(0).position);
		Assert.NotEqual(tile, tiles.GetChild(0).position);
		foreach (Transform t in tiles)
			Assert.InRange(t.position.y, -22, 22);
		// The field's window around the camera is about 197 high.
		foreach (Transform t in stars)
			Assert.InRange(t.position.y, -99, 99);
	}

	[Fact]
	public void CheatMenuOpensWithBackspaceWhenAllowed()
	{
		Environment.SetEnvironmentVariable("GAME_CHEATS", null);
		using var play = KitSelect();
		play.Do("key Backspace");
		Assert.DoesNotContain("+$50", InputDevice.guiButtonsShown);
		Environment.SetEnvironmentVariable("GAME_CHEATS", "1");
		try
		{
			EngineHost.LoadScene("default");
			play.Do("wait 0.5", "key Backspace");
		}
		finally
		{
			Environment.SetEnvironmentVariable("GAME_CHEATS", null);
		}
		Assert.Contains("+$50", InputDevice.guiButtonsShown);
		play.Do("click +$50");
		Assert.Equal(50, PersistentState.Instance.MetagameCurrency);
	}
}
