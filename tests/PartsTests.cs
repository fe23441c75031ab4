// The jobs of parts the other tests do not reach: upgrade bonuses, the beam, clouds, pickups, blips, chests and
// kit unlocks from saved progress, on the "default" scene at kit select.
using System.Linq;
using UnityEngine;
using Xunit;

public class PartsTests
{
	static PlayerShip Ship { get { return Global.Instance.playerShip; } }

	static Unit Add(string name, Unit on, int x, int y, IntVector2 direction)
	{
		Unit unit = UnlockManager.Instance.UnitLookup[name].NewUnit(0);
		unit.Attach(on.GetAttachPoint(new IntVector2(x, y), direction), false);
		return unit;
	}

	// A new copy of one of the first scenario's stage objects at a point.
	static T Spawn<T>(Vector3 at) where T : Component
	{
		T prefab = Global.Instance.scenarios[0].stageObjectSets.Select(s => s.stageObject.GetComponent<T>()).First(c => c);
		return (T)Object.Instantiate(prefab, at, Quaternion.identity);
	}

	// The kit's loose modules, moved out of the way.
	static void ClearDebris()
	{
		foreach (Cluster c in Object.FindObjectsOfType<Cluster>().Where(c => c.IsDebrisCluster()))
			c.transform.position = new Vector3(30, 30, 0);
	}

	// The player bonus panel's captions.
	static string Captions()
	{
		return string.Join(", ", SceneReferences.Instance.playerBonuses.GetComponentsInChildren<UiPlayerBonusCaption>(true)
			.Select(c => c.nickname.text + " " + c.count.text));
	}

	[Fact]
	public void UpgradeGirdersGrantTheirBonusOnlyOnThePlayerShipAndTakeItBackOnce()
	{
		using var play = UnitTests.KitSelect();
		BonusManager bonuses = BonusManager.Instance;
		Ship.invincible = Cluster.InvincibilityMode.None;
		Unit loose = UnlockManager.Instance.UnitLookup["UpgradeCrit"].NewUnit(0);
		loose.NewDebris();
		Assert.Equal(0, bonuses.critChance);
		Unit crit1 = Add("UpgradeCrit", Ship.heart, 0, 0, IntVector2.up);
		Unit crit2 = Add("UpgradeCrit", Ship.heart, 0, 0, IntVector2.down);
		Assert.Equal(0.2f, bonuses.critChance, 4);
		Assert.Equal(3f, bonuses.critAmount, 4);
		play.Do("wait 0.1");
		Assert.Equal("Crit x2", Captions());
		Add("UpgradeOvertime", Ship.heart, 0, 0, IntVector2.left);
		Assert.Equal(10f, Global.Instance.ExtraBuildTime);

		// Shot off, the girder takes its bonus back once, though it both detaches and dies.
		Assert.True(crit1.TakeDamage(1000));
		play.Do("wait 0.1");
		Assert.Equal(0.1f, bonuses.critChance, 4);
		Assert.Equal(2.5f, bonuses.critAmount, 4);
		crit2.Detach(false);
		Assert.Equal(0, bonuses.critChance, 4);
		play.Do("wait 0.1");
		Assert.Equal("Overtime x1", Captions());

		// Two sights girders light a launcher's sight; it stays on until the last one goes.
		Unit gun = Add("Launcher", Ship.heart, 0, 0, IntVector2.right);
		play.Do("wait 0.1");
		GameObject sight = gun.GetComponentsInChildren<Transform>(true).First(t => t.name.StartsWith("WeaponSight")).gameObject;
		Assert.False(sight.activeSelf);
		Unit sights1 = Add("UpgradeSights", Ship.heart, 0, 0, IntVector2.up);
		Unit sights2 = Add("UpgradeSights", Ship.heart, 0, 0, IntVector2.down);
		Assert.True(sight.activeSelf);
		sights1.Detach(false);
		Assert.True(sight.activeSelf);
		sights2.Detach(false);
		Assert.False(sight.activeSelf);
	}

	// Damage per second while the beam touches, none once it has moved out or the key is up.
	[Fact]
	public void HeldBeamHurtsWhatItTouchesWhileItTouches()
	{
		using var play = UnitTests.KitSelect();
		ClearDebris();
		Ship.transform.rotation = Quaternion.identity;
		Ship.rigidbody2D.angularVelocity = 0;
		LauncherBeam launcher = (LauncherBeam)Add("LauncherBeam", Ship.heart, 0, 0, IntVector2.up);
		Unit target = UnlockManager.Instance.UnitLookup["Girder1x1"].NewUnit(0);
		target.NewDebris();
		target.Cluster.transform.position = Ship.heart.transform.position + Ship.heart.transform.up * 5;
		play.Do("down Space", "wait 0.5");
		float rate = launcher.beamPrefab.GetDamage(0) / target.DamageScale;
		float health = target.Health;
		Assert.InRange(1 - health, 0.3f * rate, 0.5f * rate);
		target.Cluster.transform.position += new Vector3(4, 0, 0);
		play.Do("wait 0.1");
		health = target.Health;
		play.Do("wait 0.4");
		Assert.Equal(health, target.Health);
		target.Cluster.transform.position -= new Vector3(4, 0, 0);
		play.Do("up Space", "wait 0.5");
		Assert.Equal(health, target.Health);
	}

	[Fact]
	public void CloudTakesScaledDamageAndLeavesItsFadingParticlesWhenShotDown()
	{
		using var play = UnitTests.KitSelect();
		CloudGenerator cloud = Spawn<CloudGenerator>(new Vector3(0, 8, 0));
		play.Do("wait 0.1");
		Transform particles = cloud.particleSystemParent;
		Assert.False(cloud.TakeDamage(cloud.damageScale * 0.6f, Ship.heart));
		int explosions = Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name.StartsWith("Explosion"));
		Assert.True(cloud.TakeDamage(cloud.damageScale * 0.6f, Ship.heart));
		Assert.False(cloud.TakeDamage(1, Ship.heart));
		play.Do("wait 0.1");
		Assert.True(cloud == null);
		Assert.True(particles != null);
		Assert.Same(Global.Instance.GameplayEntities.transform, particles.parent);
		Assert.All(particles.GetComponentsInChildren<ParticleSystem>(), p => Assert.False(p.isPlaying));
		Assert.Equal(explosions + 1, Object.FindObjectsOfType<ParticleSystem>().Count(p => p.name.StartsWith("Explosion")));
	}

	[Fact]
	public void HealthPickupTouchedByTheShipHealsEveryUnitToFullAndItsBlipHides()
	{
		using var play = UnitTests.KitSelect();
		Ship.invincible = Cluster.InvincibilityMode.None;
		Unit girder = Add("Girder1x1", Ship.heart, 0, 0, IntVector2.up);
		girder.TakeDamage(0.5f);
		Ship.heart.TakeDamage(0.3f);
		Assert.True(girder.Health < 1 && Ship.heart.Health < 1);
		PickupHealth pickup = Spawn<PickupHealth>(Ship.transform.position + new Vector3(0, 1, 0));
		play.Do("wait 0.2");
		Assert.True(pickup == null);
		Assert.Equal(1f, girder.Health);
		Assert.Equal(1f, Ship.heart.Health);
		Assert.Contains(Object.FindObjectsOfType<Blip>(), b => b.label == "Healed!");
		play.Do("wait 2");
		Assert.DoesNotContain(Object.FindObjectsOfType<Blip>(), b => b.label == "Healed!");
	}

	// As the game's captions do: one that follows a module goes with it; one kept for reuse stays.
	[Fact]
	public void BlipFollowingAModuleRemovesItselfWhenTheModuleIsShotDown()
	{
		using var play = UnitTests.KitSelect();
		Unit[] loose = Object.FindObjectsOfType<Unit>().Where(u => u.Cluster.IsDebrisCluster()).Take(2).ToArray();
		Blip[] blips = new Blip[2];
		for (int i = 0; i < 2; i++)
		{
			blips[i] = (Blip)Object.Instantiate(Global.Instance.refs.blipPrefab);
			blips[i].follow = loose[i].transform;
		}
		blips[1].autoCleanup = false;
		play.Do("wait 0.5");
		Assert.True(blips[0] != null && blips[1] != null);
		foreach (Unit u in loose)
			Assert.True(u.TakeDamage(1000));
		play.Do("wait 0.5");
		Assert.True(blips[0] == null);
		Assert.True(blips[1] != null);
	}

	[Fact]
	public void ChestOpensOnlyToThePlayerAndDropsOnlyUnlockedModulesAsInvincibleDebris()
	{
		using var play = UnitTests.KitSelect();
		Random.seed = 7;
		// what the jump to stage 1 unlocks
		UnlockManager.Instance.UnlockScheduledUnits(0);
		Unit[] kit = Object.FindObjectsOfType<Unit>().Where(u => u.Cluster.IsDebrisCluster()).ToArray();
		Chest chest = Spawn<Chest>(new Vector3(0, 10, 0));
		chest.minValue = chest.maxValue = 40;
		Assert.False(chest.TakeDamage(1, kit[0]));
		Assert.True(chest.TakeDamage(1, Ship.heart));
		// A second hit in the same frame drops nothing more.
		int dropped = Object.FindObjectsOfType<Unit>().Count(u => u.Cluster.IsDebrisCluster());
		Assert.False(chest.TakeDamage(1, Ship.heart));
		Assert.Equal(dropped, Object.FindObjectsOfType<Unit>().Count(u => u.Cluster.IsDebrisCluster()));
		play.Do("wait 0.1");
		Assert.True(chest == null);
		Unit[] drops = Object.FindObjectsOfType<Unit>().Where(u => u.Cluster.IsDebrisCluster()).Except(kit).ToArray();
		Assert.True(drops.Length > 5, drops.Length + "");
		UnlockManager unlocks = UnlockManager.Instance;
		foreach (Unit u in drops)
		{
			Unit prefab = unlocks.UnitLookup[u.serializedName];
			Assert.True(!unlocks.IsUnitUnlockable(prefab) || unlocks.IsUnitUnlocked(prefab), u.serializedName);
			Assert.False(u.TakeDamage(1000));
			Assert.Equal(1f, u.Health);
		}
	}

	// The ship's mine layer lays mines that explode at their time; a mine the pool hands out again explodes too.
	[Fact]
	public void LaidMinesExplodeEachTimeThePoolHandsThemOut()
	{
		using var play = UnitTests.KitSelect();
		ClearDebris();
		Add("LauncherMine", Ship.heart, 0, 0, IntVector2.up);
		ProjectileMine first = null;
		for (int shot = 0; shot < 2; shot++)
		{
			play.Do("key Space", "wait 0.1");
			ProjectileMine mine = Object.FindObjectsOfType<ProjectileMine>().Single();
			Assert.Same(first ?? mine, mine);
			first = mine;
			play.Do("wait " + (mine.explodeTime + 0.5f));
			Assert.False(mine.gameObject.activeSelf);
		}
	}

	// Progress saved in progress.dat, read by the next scene: Gunner wants stage 2 with Scout, Bomber a finished
	// game; a kit once unlocked stays so.
	[Fact]
	public void KitsUnlockFromSavedProgressAndStayUnlocked()
	{
		using var play = UnitTests.KitSelect();
		StarterKit[] kits = UnlockManager.Instance.starterKits;
		Assert.False(kits[2].unlocked || kits[3].unlocked);
		PersistentState state = PersistentState.Instance;
		state.allKitProgress["KitScout"].highStage = 1;
		state.allKitProgress["KitBrawler"].gameCompletions = 1;
		state.SaveProgress();
		EngineHost.LoadScene("default");
		play.Do("wait 0.5");
		Assert.False(kits[2].unlocked);
		Assert.True(kits[3].unlocked && kits[3].newFlag);
		state.allKitProgress["KitScout"].highStage = 2;
		state.SaveProgress();
		state.allKitProgress["KitScout"].highStage = -1;
		EngineHost.LoadScene("default");
		play.Do("wait 0.5");
		Assert.True(kits[2].unlocked);
		state.allKitProgress["KitScout"].highStage = 1;
		state.SaveProgress();
		EngineHost.LoadScene("default");
		play.Do("wait 0.5");
		Assert.True(kits[2].unlocked);
	}
}
