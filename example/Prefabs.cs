// The game scene's prefab templates, parked under SceneKit.PrefabContainer() (inactive, so templates get no
// lifecycle and their clones come alive), and the lists that reach them: Global.refs, UnlockManager (kits,
// unlocks, ship types), BonusManager, the scenarios with their stage objects and chests.
// Prefabs.Build also owns global.difficulties, global.difficultyRamps and global.currentDifficulty (difficulties[0],
// as the scene holds it until UiDifficultyList picks one), global.scenarios, tutorialScenario and
// spawnOnNemesisDestroyed. Placeholder art: blank sprites.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the templates the game scene clones from and wires them into Global.refs, the
/// UnlockManager, the BonusManager, the scenarios and the difficulties. Build runs in dependency
/// order: effects first, kept in static fields that the helpers read, then projectiles, hearts,
/// girders, launchers and thrusters, which ships, unlock lists, starter kits, loot tables and
/// scenarios then point at. Small generic helpers share the component setup: NewUnit underlies
/// hearts, launchers, girders and thrusters, Shot underlies missiles and mines, and Stage marks
/// anything placed in a stage. Several helpers take a flat params object[] read as (item, number)
/// pairs. Starter kits sit in a static array that survives scene loads and is refreshed on each
/// later build.
/// </summary>
static class Prefabs
{
	// StarterKit.unlocked/newFlag are runtime state kept across scene loads: the kits are made once per process
	// (DontDestroyOnLoad) and only their data is refreshed for each scene.
	static StarterKit[] kits;

	/// <summary>
	/// Set at the start of Build; Sprite, Trigger, Shot, NewUnit, NewChest and the tutorial target
	/// all read it, so it must exist before any helper runs.
	/// </summary>
	static Sprite blank;
	/// <summary>
	/// Effect templates made at the top of Build and read later by Shot, Mine, NewUnit, Heart, Ship
	/// and NewChest, which therefore must run after them.
	/// </summary>
	static GameObject spark, boom, jet, heartJet, stun, ping;

	public static void Build(Global global)
	{
		blank = SceneKit.BlankSprite("Blank");
		// A fresh References object on every build; each r.* assignment below fills it.
		Global.References r = global.refs = new Global.References();
		// levelCount sizes global.scenarios and difficultyRamps, bounds the random scenario ranges
		// and sets the last kit's stage requirement.
		int levels = global.levelCount;

		// Effects
		spark = Effect("Spark");
		boom = Effect("Explosion");
		// The kept effects (autoDestroy false): jets are used by thrusters and hearts, stun by
		// hearts and ping by AI ships.
		jet = Effect("Jet", false);
		jet.AddComponent<TrailRenderer>();
		heartJet = Effect("HeartJet", false);
		heartJet.AddComponent<TrailRenderer>();
		heartJet.AddComponent<HeartThruster>();
		stun = Effect("StunEffect", false);
		ping = Effect("RadarPing", false);
		// Made with Particles rather than Effect, so the heal effect gets neither the one-second
		// non-looping setup nor the self-removal.
		r.healEffectPrefab = Particles("HealEffect", null);
		r.heartLevelUpEffectPrefab = Effect("LevelUpEffect");
		r.unitWarpInEffectPrefab = Effect("WarpInEffect");
		r.unitWarpOutEffectPrefab = Effect("WarpOutEffect");
		r.heartPreWarpInEffectPrefab = Effect("PreWarpInEffect");
		r.heartPreWarpOutEffectPrefab = Effect("PreWarpOutEffect");
		r.unitAttractionEffectPrefab = Effect("AttractionEffect", false);
		r.unitAttachedEffectPrefab = Effect("AttachedEffect");
		r.unitDetachedEffectPrefab = Effect("DetachedEffect");
		r.warpBackgroundPrefab = Sprite("WarpBackground", null).gameObject;
		r.unitAttachPointSprite = Sprite("AttachPoint", null);
		r.weaponSightPrefab = Sprite("WeaponSight", null, global::UnityEngine.Sprite.Blank("Sight", 0.1f, 1f)).gameObject;
		r.weaponSightPrefab.AddComponent<DoNotColor>();
		// The cursor template has no sprite of its own, only four corner sprites as children.
		ModuleCursor cursor = SceneKit.Prefab("ModuleCursor").AddComponent<ModuleCursor>();
		cursor.topLeft = Sprite("TopLeft", cursor.transform);
		cursor.topRight = Sprite("TopRight", cursor.transform);
		cursor.bottomLeft = Sprite("BottomLeft", cursor.transform);
		cursor.bottomRight = Sprite("BottomRight", cursor.transform);
		r.moduleCursorPrefab = cursor;
		r.shipEmoteIdle = SceneKit.BlankSprite("EmoteIdle");
		r.shipEmoteAggro = SceneKit.BlankSprite("EmoteAggro");
		r.shipEmoteAttacking = SceneKit.BlankSprite("EmoteAttacking");
		r.shipEmoteDying = SceneKit.BlankSprite("EmoteDying");
		r.shipEmoteFleeing = SceneKit.BlankSprite("EmoteFleeing");

		// Captions
		r.blipPrefab = Caption<Blip>("Blip");
		UiShipCaption shipCaption = Caption<UiShipCaption>("ShipCaption");
		// The ship caption holds a bonus list container plus the per-bonus entry template used to
		// fill it.
		shipCaption.bonusList = SceneKit.Ui("BonusList", shipCaption.transform);
		UiShipCaptionBonus captionBonus = SceneKit.Prefab("ShipCaptionBonus").AddComponent<UiShipCaptionBonus>();
		captionBonus.gameObject.AddComponent<RectTransform>();
		captionBonus.bonusIcon = SceneKit.Ui("Icon", captionBonus.transform).AddComponent<Image>();
		captionBonus.bonusNickname = SceneKit.Label("Nickname", captionBonus.transform);
		shipCaption.shipCaptionBonusPrefab = captionBonus;
		r.shipCaptionPrefab = shipCaption;
		UiUnitCaption unitCaption = Caption<UiUnitCaption>("UnitDescription");
		unitCaption.bonusIcon = SceneKit.Ui("BonusIcon", unitCaption.transform).AddComponent<Image>();
		unitCaption.bonusName = SceneKit.Label("BonusName", unitCaption.transform);
		unitCaption.bonusDescription = SceneKit.Label("BonusDescription", unitCaption.transform);
		r.unitDescriptionPrefab = unitCaption;

		// Cheats: release values; GAME_CHEATS=1 ticks allowCheats as the inspector would.
		Cheats cheats = SceneKit.Prefab("Cheats").AddComponent<Cheats>();
		// Only the exact string "1" enables cheats; an unset variable or any other value leaves
		// them off.
		cheats.allowCheats = Environment.GetEnvironmentVariable("GAME_CHEATS") == "1";
		r.cheatsPrefab = cheats;

		// Bonuses and the BonusManager
		Bonus[] bonuses = {
			NewBonus("Medic", "Chance to repair the ship's debris when a heart dies", Bonus.Effect.RepairDebris, 0.25f, 0),
			NewBonus("Sights", "Laser sights on your weapons", Bonus.Effect.LaserSights, 0, 0),
			NewBonus("Dodge", "Chance that enemy shots miss", Bonus.Effect.Evade, 0.1f, 0),
			NewBonus("Crit", "Chance of critical hits", Bonus.Effect.Crit, 0.1f, 0.5f),
			NewBonus("Stun", "Chance to stun the enemy when destroying a module", Bonus.Effect.Stun, 0.2f, 1f),
			NewBonus("Leech", "Chance to heal on each kill", Bonus.Effect.HealOnKill, 0.5f, 0.25f),
			NewBonus("Overtime", "More build time between stages", Bonus.Effect.ExtraBuildTime, 0, 10f),
		};
		// NewBonus takes (name, description, effect, chance, amount); the array order also sets
		// the order of the upgrade girders built from it below.
		BonusManager bonusManager = SceneKit.Prefab("BonusManager").AddComponent<BonusManager>();
		// The manager gets its own list copy; the bonuses array is reused below for the upgrade
		// girders.
		bonusManager.bonuses = new List<Bonus>(bonuses);
		UiPlayerBonusCaption bonusCaption = SceneKit.Prefab("PlayerBonusCaption").AddComponent<UiPlayerBonusCaption>();
		bonusCaption.gameObject.AddComponent<RectTransform>();
		bonusCaption.nickname = SceneKit.Label("Nickname", bonusCaption.transform);
		bonusCaption.count = SceneKit.Label("Count", bonusCaption.transform);
		bonusCaption.description = SceneKit.Label("Description", bonusCaption.transform);
		bonusManager.playerBonusCaptionPrefab = bonusCaption;
		r.bonusManagerPrefab = bonusManager;

		// Projectiles, one kind (or more) per launcher
		Projectile laser = Shot<Projectile>("Laser", 20, 0.75f, 0.25f);
		// Shot gives every projectile an empty variantSprites array; only the laser replaces it,
		// with two sprites.
		laser.variantSprites = new[] { SceneKit.BlankSprite("Laser1"), SceneKit.BlankSprite("Laser2") };
		// Shot takes (velocity, lifespan, damage factor): HeavyLaser flies at 20 with a base
		// lifespan of 1 and an incrementalLifespan of 0.5.
		Projectile heavyLaser = Shot<Projectile>("HeavyLaser", 20, 1, 0.5f);
		Projectile spray = Shot<Projectile>("Spray", 16, 0.5f, 0.1f);
		Projectile flame = Shot<Projectile>("Flame", 10, 0.5f, 0.1f);
		// Flame is the only piercing projectile.
		flame.piercing = true;
		ProjectileTorpedo torpedo = Shot<ProjectileTorpedo>("Torpedo", 12, 1.5f, 1f);
		ProjectileMissile missile = Missile<ProjectileMissile>("Missile", 0.75f);
		ProjectileMissileMini miniMissile = Missile<ProjectileMissileMini>("MiniMissile", 0.3f);
		ProjectileMissileMega megaMissile = Missile<ProjectileMissileMega>("MegaMissile", 1.5f);
		// The mega missile is the only missile given an explosion radius and effect here; mines
		// get theirs in Mine.
		megaMissile.explodeRadius = 2;
		megaMissile.explodeEffectPrefab = boom;
		// true marks a launched mine, so its collider stays a trigger.
		ProjectileMine mine = Mine<ProjectileMine>("Mine", true);
		// Shots come from the scene's ObjectPoolManager (awake by now).
		ObjectPoolManager pools = UnityEngine.Object.FindObjectOfType<ObjectPoolManager>();
		// With no ObjectPoolManager in the scene, no shot is registered with a pool; each one is
		// added with pooledAmount 0 and an empty list, so nothing is spawned in advance here.
		if (pools)
			foreach (Projectile p in new[] { laser, heavyLaser, spray, flame, torpedo, missile, miniMissile, megaMissile, mine })
				pools.objectPools.Add(new ObjectPool { pooledObject = p.gameObject, pooledAmount = 0, pool = new List<GameObject>() });

		// Hearts
		PureHeart pureHeart = Heart<PureHeart>("Heart", "Heart", 1, laser, 1);
		// Heart takes (size, shot, muzzles): the AI core has no projectile and no muzzles, while
		// the player heart fires lasers from one muzzle.
		Heart aiHeart = Heart<Heart>("CoreHeart", "Core", 1, null, 0);
		aiHeart.decal = Sprite("Decal", aiHeart.transform);
		HeartPeacekeeper peacekeeperHeart = Heart<HeartPeacekeeper>("PeacekeeperHeart", "Peacekeeper Core", 1, heavyLaser, 4);
		// Size 3 gives a 3x3 collider; this heart has no shot and no muzzles.
		Heart3x3 heart3x3 = Heart<Heart3x3>("Heart3x3", "Big Core", 3, null, 0);
		r.heart3x3Prefab = heart3x3;

		// Girders
		Girder[] girders = new Girder[4], lights = new Girder[4];
		// n runs 1..4 into index n - 1: each girder is 1 wide and n long and worth n, and light
		// girders are worth half, so Light Girder 1x3 is worth 1.5.
		for (int n = 1; n <= 4; n++)
		{
			girders[n - 1] = NewUnit<Girder>("Girder1x" + n, "Girder 1x" + n, 1, n, n, true);
			lights[n - 1] = NewUnit<GirderLight>("GirderLight1x" + n, "Light Girder 1x" + n, 1, n, n * 0.5f, true);
		}
		r.girderPrefab1x1 = girders[0];
		r.girderPrefab1x2 = girders[1];
		r.girderPrefab1x3 = girders[2];
		r.girderPrefab1x4 = girders[3];
		r.girderLightPrefab1x1 = lights[0];
		r.girderLightPrefab1x2 = lights[1];
		r.girderLightPrefab1x3 = lights[2];
		r.girderLightPrefab1x4 = lights[3];
		// Unlike the plain and light girders, the repair and shield girders get no Animator.
		GirderHeal healer = NewUnit<GirderHeal>("GirderHeal", "Repair Girder", 1, 1, 3);
		GirderShield shield = NewUnit<GirderShield>("GirderShield", "Shield Girder", 1, 1, 3);
		// The shield bubble is a trigger circle with its own particles and Shield component; three
		// more particle children hang on the girder itself.
		GameObject bubble = SceneKit.Go("Shield", shield.transform);
		CircleCollider2D bubbleCollider = bubble.AddComponent<CircleCollider2D>();
		bubbleCollider.isTrigger = true;
		bubble.AddComponent<ParticleSystem>();
		bubble.AddComponent<Shield>();
		Particles("ShieldHit", shield.transform);
		Particles("ShieldActivate", shield.transform);
		Particles("ShieldDeactivate", shield.transform);
		// The deck is 3 wide and 1 long; it reaches the game only through the station's
		// deckPrefabs and specialUnits.
		Deck deck = NewUnit<Deck>("Deck", "Deck", 3, 1, 4);
		// One upgrade girder per bonus, in bonus order, each linked back to its bonus; Medic, for
		// example, gives the external name Medic Upgrade.
		GirderUpgrade[] upgrades = new GirderUpgrade[bonuses.Length];
		for (int i = 0; i < bonuses.Length; i++)
		{
			upgrades[i] = NewUnit<GirderUpgrade>("Upgrade" + bonuses[i].name, bonuses[i].nickname + " Upgrade", 1, 1, 5, true);
			upgrades[i].bonus = bonuses[i];
		}
		r.upgradeGirderPrefabs = upgrades;

		// Launchers
		Launcher launcher = Gun<Launcher>("Launcher", "Laser", laser, 2, 0.5f);
		// After the names, Gun takes (shot, value, cooldown, muzzles); this base launcher is the
		// only one stored in refs.
		r.launcherPrefab = launcher;
		// Gun fans its three muzzles out: x offsets -0.3, 0 and 0.3 with angles 15, 0 and -15
		// degrees.
		LauncherMulti multi = Gun<LauncherMulti>("LauncherMulti", "Triple Laser", laser, 4, 0.8f, 3);
		LauncherSnipe snipe = Gun<LauncherSnipe>("LauncherSnipe", "Sniper", heavyLaser, 3, 1.5f);
		snipe.shipMovementDelay = 0.5f;
		LauncherSpray sprayer = Gun<LauncherSpray>("LauncherSpray", "Sprayer", spray, 3, 0.1f);
		sprayer.projectileAccuracyArc = 30;
		// The sprayer and the flamer emit from a MuzzleEffect child that holds their particle
		// system.
		sprayer.muzzleEffectParent = SceneKit.Go("MuzzleEffect", sprayer.transform);
		Particles("Mist", sprayer.muzzleEffectParent.transform);
		LauncherFlame flamer = Gun<LauncherFlame>("LauncherFlame", "Flamethrower", flame, 3, 0.1f);
		flamer.projectileAccuracyArc = 20;
		flamer.muzzleEffectParent = SceneKit.Go("MuzzleEffect", flamer.transform);
		Particles("Fire", flamer.muzzleEffectParent.transform);
		LauncherMine mines = Gun<LauncherMine>("LauncherMine", "Mine Layer", mine, 3, 3);
		// The mine layer gets the same one-second Load clip that Rack gives the missile launchers.
		mines.loadAnimation = Clip("Load", 1);
		LauncherMissile missiles = Rack<LauncherMissile>("LauncherMissile", "Missile Rack", missile, 4, 3);
		LauncherMissileMini minis = Rack<LauncherMissileMini>("LauncherMissileMini", "Missile Pod", miniMissile, 4, 3);
		// The mega rack is a plain LauncherMissile whose shot is the mega missile.
		LauncherMissile megas = Rack<LauncherMissile>("LauncherMissileMega", "Mega Missile", megaMissile, 6, 5);
		LauncherTorpedo torpedoes = Gun<LauncherTorpedo>("LauncherTorpedo", "Torpedo", torpedo, 3, 2);
		LauncherTorpedoMulti torpedoes3 = Gun<LauncherTorpedoMulti>("LauncherTorpedoMulti", "Torpedo Spread", torpedo, 5, 2.5f, 3);
		// The beam launcher's single muzzle is placed by hand at the front edge, and it fires a
		// Beam rather than a Projectile.
		LauncherBeam beamer = NewUnit<LauncherBeam>("LauncherBeam", "Beam", 1, 1, 5, true);
		Child("Muzzle0", beamer.transform, 0, 0.5f, 0);
		Beam beam = SceneKit.Prefab("Beam").AddComponent<Beam>();
		BoxCollider2D beamCollider = beam.gameObject.AddComponent<BoxCollider2D>();
		beamCollider.isTrigger = true;
		beamCollider.size = new Vector2(0.3f, 8);
		// Offset by half its height, the 8-long trigger runs from the beam's origin 8 units along
		// its local up.
		beamCollider.offset = new Vector2(0, 4);
		beam.contactEffect = Particles("Contact", beam.transform).gameObject;
		beamer.beamPrefab = beam;
		Melee saw = NewUnit<Melee>("Melee", "Saw", 1, 1, 3);
		saw.blade = Sprite("Blade", saw.transform).transform;
		Particles("Sparks", saw.blade);
		// The saw has no projectile; its damage settings are set on the unit itself.
		saw.damageBase = 2;
		saw.damageExponentMin = 1;
		saw.damageExponentStep = 1;

		// Thrusters
		Thruster thruster = NewUnit<Thruster>("Thruster", "Thruster", 1, 1, 1, true);
		// The jet point sits on the back edge (y -0.5), turned 180 degrees to face away from the
		// front.
		thruster.effectPosition = Child("EffectPosition", thruster.transform, 0, -0.5f, 180);
		thruster.thrusterEffectPrefab = jet;
		r.thrusterPrefab = thruster;
		ThrusterTwin twin = NewUnit<ThrusterTwin>("ThrusterTwin", "Twin Thruster", 1, 1, 2, true);
		// The twin jets sit on the left and right edges, turned 90 and -90 degrees.
		twin.effectPositionLeft = Child("EffectLeft", twin.transform, -0.5f, 0, 90);
		twin.effectPositionRight = Child("EffectRight", twin.transform, 0.5f, 0, -90);
		twin.thrusterEffectPrefab = jet;
		ThrusterUni uni = NewUnit<ThrusterUni>("ThrusterUni", "Vector Thruster", 1, 1, 2, true);
		// The effect point is a child of Pivot, so turning the pivot carries the jet with it.
		uni.pivot = Child("Pivot", uni.transform, 0, 0, 0);
		uni.effectPosition = Child("EffectPosition", uni.pivot, 0, -0.5f, 180);
		uni.thrusterEffectPrefab = jet;

		// Debris, the player ship and the AI ships
		GameObject debris = SceneKit.Prefab("Debris");
		// Debris is a Cluster on a rigidbody with Body's default drag of 0.5 and angular drag of
		// 1.
		Body(debris);
		r.debrisPrefab = debris.AddComponent<Cluster>();
		GameObject player = SceneKit.Prefab("PlayerShip");
		// The player ship is tagged Player, capped by its ShipConfig at two girder types and two
		// launcher types, and given the mirrored ship type.
		player.tag = "Player";
		Body(player);
		PlayerShip playerShip = player.AddComponent<PlayerShip>();
		playerShip.heartPrefab = pureHeart;
		ShipConfig playerConfig = player.AddComponent<ShipConfig>();
		playerConfig.girderTypesMax = 2;
		playerConfig.launcherTypesMax = 2;
		player.AddComponent<ShipTypeMirrored>();
		r.playerShipPrefab = playerShip;

		// Entry takes (levelMin, levelMax, weight). The code below reaches Station and Reaper as
		// indices 4 and 5, so reordering this array breaks that wiring.
		UnlockManager.ShipType[] shipTypes = {
			Entry(Ship<ShipTypeMirrored>("Fighter", aiHeart), -3, 3, 3),
			Entry(Ship<ShipTypeFlipper>("Flipper", aiHeart), -3, 3, 2),
			Entry(Ship<ShipTypeGnat>("Gnat", aiHeart), -3, 1, 2),
			Entry(Ship<ShipTypeJunker>("Junker", aiHeart), -1, 3, 2),
			Entry(Ship<ShipTypeStation>("Station", aiHeart), 0, 3, 1),
			Entry(Ship<ShipTypeMirrored>("Reaper", aiHeart, true), 1, 3, 1),
		};
		AIShip station = shipTypes[4].prefab;
		station.useStationAI = true;
		station.GetComponent<ShipTypeStation>().deckPrefabs = new Unit[] { deck };
		// Reaper was built with customConfig true, so it has a ShipConfigCustom whose empty lists
		// can take these additions.
		ShipConfigCustom reaper = shipTypes[5].prefab.GetComponent<ShipConfigCustom>();
		reaper.customLaunchers.Add(Unlockable(saw));
		reaper.customCaps.Add(Unlockable(shield));
		// The peacekeeper is not one of the ship types; it is reached only through refs.
		AIShip peacekeeper = Ship<ShipTypeMirrored>("Peacekeeper", peacekeeperHeart);
		peacekeeper.difficultyRampValue = 3;
		r.peacekeeperShipPrefab = peacekeeper;

		// Unlocks. Scheduled list 0 holds one girder, launcher and thruster (and two caps), which every enemy needs;
		// each prefab sits in one list only; every heart, deck and upgrade girder is special.
		UnlockManager unlocks = SceneKit.Prefab("UnlockManager").AddComponent<UnlockManager>();
		unlocks.stageOfFirstUnlock = 1;
		unlocks.unlockEveryXStages = 1;
		unlocks.scheduledUnits = new[] {
			Schedule(girders[0], girders[1], launcher, thruster),
			Schedule(lights[1], torpedoes),
			Schedule(girders[2], minis),
			Schedule(girders[3], lights[3], torpedoes3),
		};
		unlocks.unlockableUnits = Unlockables(lights[0], lights[2], healer, shield, multi, snipe, sprayer, flamer, mines,
			missiles, megas, beamer, saw, twin, uni);
		unlocks.capUnits = Unlockables(girders[0], launcher, lights[0], snipe, saw, shield);
		unlocks.specialUnits = new List<Unit> { pureHeart, aiHeart, peacekeeperHeart, heart3x3, deck };
		unlocks.specialUnits.AddRange(upgrades);
		unlocks.shipTypes = shipTypes;
		// Kits needs one unit array per kit name, four here, in the order Scout, Brawler, Gunner,
		// Bomber.
		unlocks.starterKits = Kits(levels,
			Kit(girders[0], 2, girders[1], 1, launcher, 2, thruster, 2),
			Kit(saw, 2, shield, 1, girders[1], 2, twin, 1),
			Kit(multi, 1, snipe, 1, lights[2], 2, uni, 1),
			Kit(missiles, 1, mines, 1, healer, 1, thruster, 2));
		r.unlockManagerPrefab = unlocks;

		// Stage objects
		WeightedUnit[] loot = Loot(girders[0], 3, girders[1], 2, girders[2], 1, lights[0], 2, lights[1], 1, healer, 1, shield, 1,
			launcher, 3, multi, 1, snipe, 1, sprayer, 1, flamer, 1, mines, 1, missiles, 1, minis, 1, megas, 1, torpedoes, 1,
			torpedoes3, 1, beamer, 1, saw, 1, thruster, 3, twin, 1, uni, 1);
		// Both chests share one loot table; the treasure chest's minValue and maxValue are 8 and
		// 12 instead of 3 and 5, and its unitLevelMin is set to 0.
		Chest chest = NewChest("Chest", loot, 3, 5);
		Chest treasure = NewChest("TreasureChest", loot, 8, 12);
		treasure.unitLevelMin = 0;
		// This treasure chest template is what spawnOnNemesisDestroyed points at.
		global.spawnOnNemesisDestroyed = treasure.gameObject;
		// Pickups are stage objects with a clear radius of 1 and a radius-1 trigger circle from
		// Trigger.
		PickupCash cash = Stage(SceneKit.Prefab("CashPickup"), 1).AddComponent<PickupCash>();
		cash.value = 5;
		Trigger(cash.gameObject);
		r.cashPickupPrefab = cash;
		PickupHealth health = Stage(SceneKit.Prefab("HealthPickup"), 1).AddComponent<PickupHealth>();
		health.value = 1;
		// The health pickup reuses the heart level-up effect.
		health.pickupEffectPrefab = r.heartLevelUpEffectPrefab;
		Trigger(health.gameObject);
		CloudGenerator cloud = Stage(SceneKit.Prefab("CloudGenerator"), 3).AddComponent<CloudGenerator>();
		// The cloud generator has a solid circle collider of radius 1.5 and a clear radius of 3.
		cloud.gameObject.AddComponent<CircleCollider2D>().radius = 1.5f;
		cloud.gameObject.AddComponent<UnitShake>();
		cloud.particleSystemParent = SceneKit.Go("Clouds", cloud.transform).transform;
		Particles("Cloud1", cloud.particleSystemParent);
		Particles("Cloud2", cloud.particleSystemParent);
		cloud.cloudColors = new[] { new Color(0.6f, 0.7f, 1f), new Color(1f, 0.7f, 0.8f) };
		cloud.explosionPrefab = boom;
		cloud.damageScale = 20;
		ProjectileMineProximity proximityMine = Mine<ProjectileMineProximity>("ProximityMine", false);
		// false marks a mine that is not launched, so its collider is solid; its Stage radius is
		// 2.
		Stage(proximityMine.gameObject, 2);
		// Turret takes (heart, rotation, defense); the 3x3 turret uses the 3x3 heart.
		AITurret turret = Turret<ShipTypeTurret1x1>("Turret", aiHeart, AITurret.RotationType.FacePlayer, AITurret.DefenseType.Destructible);
		AITurret turret2 = Turret<ShipTypeTurret1x1Double>("TurretDouble", aiHeart, AITurret.RotationType.RandomRotation, AITurret.DefenseType.StunOnDamage);
		AITurret turret3 = Turret<ShipTypeTurret3x3>("Turret3x3", heart3x3, AITurret.RotationType.Clockwise, AITurret.DefenseType.Destructible);
		TutorialTarget target = Stage(SceneKit.Prefab("TutorialTarget"), 1).AddComponent<TutorialTarget>();
		target.gameObject.AddComponent<SpriteRenderer>().sprite = blank;
		target.gameObject.AddComponent<BoxCollider2D>();
		target.gameObject.AddComponent<UnitShake>();
		target.explosionPrefab = spark;
		// The tutorial has just this one target template.
		r.tutorialTargetPrefabs = new[] { target.gameObject };

		// Scenarios: stage 1 is fixed, the others come from the difficulty's random sets.
		global.tutorialScenario = Scenario("TutorialScenario", 0, 0, Set(target, 10));
		Scenario open = Scenario("Open", 0, 0.5f, Set(chest, 4), Set(health, 2), Set(cloud, 2), Set(cash, 2));
		Scenario minefield = Scenario("Minefield", 0.2f, 0.5f, Set(proximityMine, 8), Set(chest, 2), Set(cash, 3));
		Scenario turrets = Scenario("Turrets", 0.2f, 1f, Set(turret, 3), Set(turret2, 2), Set(turret3, 1), Set(chest, 2));
		Scenario clouds = Scenario("Clouds", 0, 0.5f, Set(cloud, 6), Set(chest, 3), Set(health, 1));
		// Only index 0 is filled; the other levels - 1 entries stay null here.
		global.scenarios = new Scenario[levels];
		global.scenarios[0] = open;
		// Random(min, max, scenario, weight, ...) covers stages min through max; with a levelCount
		// of 5, the later sets span stages 2 to 4.
		global.difficulties = new[] {
			NewDifficulty("Normal", "Enemies fire a quarter of the time.", 0.25f,
				Random(1, 1, minefield, 2, clouds, 1), Random(2, levels - 1, turrets, 1, clouds, 1), Random(2, levels - 1, minefield, 1, open, 1)),
			NewDifficulty("Hard", "Enemies fire half of the time, and build time is short.", 0.5f,
				Random(1, 1, turrets, 1, minefield, 1), Random(2, levels - 1, turrets, 2, clouds, 1), Random(2, levels - 1, minefield, 1)),
		};
		// Only Hard overrides the grace period times; Normal keeps the component's values.
		global.difficulties[1].gracePeriodBaseTime = 20;
		global.difficulties[1].gracePeriodIncrementalTime = 2;
		global.currentDifficulty = global.difficulties[0];
		global.difficultyRamps = new DifficultyRamp[levels];
		// One ramp per level: ramp s gets end 6 + 3s and an AI quota of 2 + s to 4 + 2s, so s = 2
		// gives end 12 and a quota of 4 to 8.
		for (int s = 0; s < levels; s++)
		{
			DifficultyRamp ramp = global.difficultyRamps[s] = SceneKit.Prefab("Ramp" + s).AddComponent<DifficultyRamp>();
			ramp.end = 6 + 3 * s;
			ramp.aiQuotaMin = 2 + s;
			ramp.aiQuotaMax = 4 + 2 * s;
			ramp.aiNemesisChance = 0.3f;
		}

		// Dialogue, tutorial and finale
		DialogueParticipant captain = SceneKit.Participant("Captain", SceneKit.PrefabContainer(), true);
		DialogueParticipant kevin = SceneKit.Participant("Kevin", SceneKit.PrefabContainer(), false);
		Tutorial tutorial = SceneKit.Prefab("Tutorial").AddComponent<Tutorial>();
		tutorial.endAdvice = "Now pick a starter kit and jump.";
		// Step takes (line, advice, speaker) and wraps the line in a one-line setup dialogue.
		tutorial.steps = new TutorialStep[] {
			Step<TutorialStepMove>("Move to the modules.", "Fly with W, A, S, D, Q and E.", captain),
			Step<TutorialStepZoomOut>("Take a wider look.", "Zoom out with the mouse wheel or X.", captain),
			Step<TutorialStepShoot>("Test your gun.", "Fire with Space.", captain),
			Step<TutorialStepBuild>("Attach modules to your heart.", "Drag a module next to your ship.", captain),
			Step<TutorialStepDestroy>("Destroy some targets.", "Shoot the targets.", kevin),
		};
		r.tutorialPrefab = tutorial;
		Finale finale = SceneKit.Prefab("Finale").AddComponent<Finale>();
		finale.explosionPrefab = boom;
		// The crack and the explosion share one shake amount and one shake time.
		finale.crackShakeAmount = finale.explosionShakeAmount = new Vector3(0.5f, 0.5f, 0);
		finale.crackShakeTime = finale.explosionShakeTime = 1;
		// A single finale dialogue: a two-line exchange built from Talk's pairs.
		finale.dialogues = new DialogueList { list = new[] { Talk("FinaleDialogue", kevin, "You made it to the end.", captain, "So it seems.") } };
		r.finalePrefab = finale;
	}

	// A particle effect; one that removes itself when its particles are done unless it is kept (reused, or looping
	// under a unit).
	static GameObject Effect(string name, bool autoDestroy = true)
	{
		// Without autoDestroy the system comes back as Particles made it; with it, the system is
		// set to a one-second non-looping run and gets ParticleSystemAutoDestroy.
		ParticleSystem ps = Particles(name, null);
		if (autoDestroy)
		{
			ps.loop = false;
			ps.duration = 1;
			ps.gameObject.AddComponent<ParticleSystemAutoDestroy>();
		}
		return ps.gameObject;
	}

	static ParticleSystem Particles(string name, Transform parent)
	{
		// A null or destroyed parent (Unity's bool test on Transform) makes a top-level template
		// in the prefab container; any other parent gets a child object.
		return (parent ? SceneKit.Go(name, parent) : SceneKit.Prefab(name)).AddComponent<ParticleSystem>();
	}

	static SpriteRenderer Sprite(string name, Transform parent, Sprite sprite = null)
	{
		SpriteRenderer s = (parent ? SceneKit.Go(name, parent) : SceneKit.Prefab(name)).AddComponent<SpriteRenderer>();
		// When no sprite is given, the shared blank sprite is used.
		s.sprite = sprite ?? blank;
		return s;
	}

	static Transform Child(string name, Transform parent, float x, float y, float angle)
	{
		Transform t = SceneKit.Go(name, parent).transform;
		t.localPosition = new Vector3(x, y, 0);
		// angle turns the object about z, which is the facing in 2D.
		t.localRotation = Quaternion.Euler(0, 0, angle);
		return t;
	}

	static AnimationClip Clip(string name, float length)
	{
		// The clip carries only a name and a length; no curves are added.
		return new AnimationClip { name = name, length = length };
	}

	static void Body(GameObject go, float drag = 0.5f)
	{
		Rigidbody2D body = go.AddComponent<Rigidbody2D>();
		body.drag = drag;
		// Angular drag is twice the linear drag: 0.5 gives 1, and Shot's 0 gives 0.
		body.angularDrag = drag * 2;
	}

	static void Trigger(GameObject go)
	{
		// A blank sprite and a radius-1 trigger circle, used for the pickups.
		go.AddComponent<SpriteRenderer>().sprite = blank;
		CircleCollider2D c = go.AddComponent<CircleCollider2D>();
		c.isTrigger = true;
		c.radius = 1;
	}

	static T Caption<T>(string name) where T : Blip
	{
		// The template gets a RectTransform and a Text label child stored in the Blip's text
		// field.
		GameObject go = SceneKit.Prefab(name);
		go.AddComponent<RectTransform>();
		T blip = go.AddComponent<T>();
		blip.text = SceneKit.Label("Text", go.transform);
		return blip;
	}

	static Bonus NewBonus(string name, string description, Bonus.Effect effect, float chance, float amount)
	{
		// The prefab is named after the bonus and the nickname repeats that name; the upgrade
		// girders read both.
		Bonus b = SceneKit.Prefab(name).AddComponent<Bonus>();
		b.nickname = name;
		b.description = description;
		b.uiIcon = SceneKit.BlankSprite(name + "Icon");
		b.effect = effect;
		b.chance = chance;
		b.amount = amount;
		return b;
	}

	static T Shot<T>(string name, float velocity, float lifespan, float damage) where T : Projectile
	{
		// Each shot template gets a blank sprite, a drag-free rigidbody and a trigger circle of
		// radius 0.2, with the spark as both its impact and destroyed effect.
		GameObject go = SceneKit.Prefab(name);
		go.AddComponent<SpriteRenderer>().sprite = blank;
		Body(go, 0);
		CircleCollider2D c = go.AddComponent<CircleCollider2D>();
		c.isTrigger = true;
		c.radius = 0.2f;
		T p = go.AddComponent<T>();
		p.velocity = velocity;
		p.baseLifespan = lifespan;
		// incrementalLifespan is half the base, so a mine's lifespan of 4 gives 2.
		p.incrementalLifespan = lifespan * 0.5f;
		p.damageFactor = damage;
		p.impactPrefab = spark;
		p.destroyedEffectPrefab = spark;
		p.variantSprites = new Sprite[0];
		return p;
	}

	static T Missile<T>(string name, float damage) where T : ProjectileMissile
	{
		// Missiles fly at 20 with a base lifespan of 2, turn at rate 3 and carry an Exhaust
		// particle child.
		T m = Shot<T>(name, 20, 2, damage);
		m.turnRate = 3;
		Particles("Exhaust", m.transform);
		return m;
	}

	// Launched mines come from a launcher; proximity mines lie in the stage and are bumped into, so their
	// collider is solid.
	static T Mine<T>(string name, bool launched) where T : ProjectileMine
	{
		T m = Shot<T>(name, 5, 4, 1);
		// Launched mines keep Shot's trigger; stage mines switch it off.
		m.GetComponent<CircleCollider2D>().isTrigger = launched;
		m.gameObject.AddComponent<Animator>();
		m.gameObject.AddComponent<UnitShake>();
		m.explodeRadius = 3;
		m.explodeEffectPrefab = boom;
		m.animatorEndSpeed = 4;
		return m;
	}

	static T NewUnit<T>(string name, string externalName, int width, int length, float value, bool animator = false) where T : Unit
	{
		GameObject go = SceneKit.Prefab(name);
		go.AddComponent<SpriteRenderer>().sprite = blank;
		// The collider measures width by length in units, so a 1x4 girder gets a 1-by-4 box.
		go.AddComponent<BoxCollider2D>().size = new Vector2(width, length);
		if (animator)
			go.AddComponent<Animator>();
		go.AddComponent<UnitShake>();
		T u = go.AddComponent<T>();
		// serializedName is the prefab name passed in.
		u.serializedName = name;
		u.externalName = externalName;
		u.width = width;
		u.length = length;
		u.value = value;
		u.explosionPrefab = boom;
		return u;
	}

	// Muzzles 0..3 face up, right, down and left (the order Heart.CanLauncherFire reads them).
	static T Heart<T>(string name, string externalName, int size, Projectile shot, int muzzles) where T : Heart
	{
		// Hearts are square, worth 10, always animated and have a cooldown of 0.4.
		T h = NewUnit<T>(name, externalName, size, size, 10, true);
		h.projectilePrefab = shot;
		h.thrusterEffectPrefab = heartJet;
		h.stunEffectPrefab = stun;
		h.cooldownTime = 0.4f;
		for (int i = 0; i < muzzles; i++)
		{
			// a advances a quarter turn per muzzle: for size 1, i = 1 gives position (0.5, 0) and
			// rotation -90, the right edge facing right.
			float a = i * Mathf.PI / 2;
			Child("Muzzle" + i, h.transform, Mathf.Sin(a) * size / 2f, Mathf.Cos(a) * size / 2f, -90 * i);
		}
		return h;
	}

	// A launcher with its muzzles fanned out from the front edge.
	static T Gun<T>(string name, string externalName, Projectile shot, float value, float cooldown, int muzzles = 1) where T : Launcher
	{
		T l = NewUnit<T>(name, externalName, 1, 1, value, true);
		l.projectilePrefab = shot;
		l.cooldownTime = cooldown;
		for (int i = 0; i < muzzles; i++)
			Child("Muzzle" + i, l.transform, (i - (muzzles - 1) / 2f) * 0.3f, 0.5f, (i - (muzzles - 1) / 2f) * -15);
		return l;
	}

	static T Rack<T>(string name, string externalName, ProjectileMissile shot, float value, float cooldown) where T : LauncherMissile
	{
		T l = Gun<T>(name, externalName, shot, value, cooldown);
		// Missile racks add the one-second Load clip plus ready and fired particle children.
		l.loadAnimation = Clip("Load", 1);
		Particles("MissileReady", l.transform);
		Particles("MissileFired", l.transform);
		return l;
	}

	// An enemy built by TType from its ShipConfig (or a ShipConfigCustom with lists to fill).
	static AIShip Ship<TType>(string name, Heart heart, bool customConfig = false) where TType : ShipType
	{
		GameObject go = SceneKit.Prefab(name);
		Body(go);
		AIShip ship = go.AddComponent<AIShip>();
		ship.heartPrefab = heart;
		// Every AI ship shares the ParticleSystem of the ping template.
		ship.radarPingPrefab = ping.GetComponent<ParticleSystem>();
		// A custom config starts with four empty lists for the caller to fill, as the Reaper code
		// does; otherwise a plain ShipConfig allows two launcher types.
		if (customConfig)
		{
			ShipConfigCustom custom = go.AddComponent<ShipConfigCustom>();
			custom.customGirders = new List<UnlockableUnit>();
			custom.customLaunchers = new List<UnlockableUnit>();
			custom.customThrusters = new List<UnlockableUnit>();
			custom.customCaps = new List<UnlockableUnit>();
		}
		else
			go.AddComponent<ShipConfig>().launcherTypesMax = 2;
		// The ship type component is added last, after the config component.
		go.AddComponent<TType>();
		return ship;
	}

	static UnlockManager.ShipType Entry(AIShip prefab, int levelMin, int levelMax, int weight)
	{
		return new UnlockManager.ShipType { prefab = prefab, levelMin = levelMin, levelMax = levelMax, weight = weight };
	}

	static AITurret Turret<TType>(string name, Heart heart, AITurret.RotationType rotation, AITurret.DefenseType defense) where TType : ShipTypeTurret
	{
		// Turrets are stage objects with a clear radius of 4 (same-type radius 12) and an attack
		// range of 20.
		GameObject go = Stage(SceneKit.Prefab(name), 4);
		// Under GameplayEntities, so the floating origin carries it as it does the other stage objects.
		go.AddComponent<GameplayEntity>();
		Body(go);
		AITurret t = go.AddComponent<AITurret>();
		t.heartPrefab = heart;
		t.rotationType = rotation;
		t.defenseType = defense;
		t.attackRange = 20;
		go.AddComponent<ShipConfig>();
		go.AddComponent<TType>();
		return t;
	}

	static UnlockableUnit Unlockable(Unit prefab)
	{
		return new UnlockableUnit { prefab = prefab };
	}

	static List<UnlockableUnit> Unlockables(params Unit[] prefabs)
	{
		// Each prefab becomes its own UnlockableUnit, in argument order.
		return new List<UnlockableUnit>(Array.ConvertAll(prefabs, Unlockable));
	}

	static UnlockManager.UnlockableUnitList Schedule(params Unit[] prefabs)
	{
		return new UnlockManager.UnlockableUnitList { list = Unlockables(prefabs).ToArray() };
	}

	// Pairs of (prefab, quantity) at level 0.
	static StarterKitUnit[] Kit(params object[] pairs)
	{
		// There are pairs.Length / 2 entries, so a trailing odd item is ignored; a quantity that
		// is not a boxed int throws InvalidCastException.
		StarterKitUnit[] units = new StarterKitUnit[pairs.Length / 2];
		for (int i = 0; i < units.Length; i++)
			units[i] = new StarterKitUnit { prefab = (Unit)pairs[2 * i], quantity = (int)pairs[2 * i + 1] };
		return units;
	}

	// Kit 0 is open on a fresh save; Brawler and Gunner need stages reached with Scout; Bomber a finished game.
	static StarterKit[] Kits(int levels, params StarterKitUnit[][] units)
	{
		string[] names = { "Scout", "Brawler", "Gunner", "Bomber" };
		// The kits are rebuilt when never made or when Unity reports kits[0] destroyed; otherwise
		// the same objects are reused, so their runtime state carries over.
		if (kits == null || !kits[0])
		{
			GameObject root = new GameObject("StarterKits");
			// The inactive root keeps the kit components from getting Awake or Update calls, and
			// DontDestroyOnLoad keeps them through scene loads.
			root.SetActive(false);
			UnityEngine.Object.DontDestroyOnLoad(root);
			kits = new StarterKit[names.Length];
			for (int i = 0; i < kits.Length; i++)
				kits[i] = SceneKit.Go(names[i], root.transform).AddComponent<StarterKit>();
		}
		// The data is refreshed on every build; units must hold at least one array per kit, or
		// this throws IndexOutOfRangeException.
		for (int i = 0; i < kits.Length; i++)
		{
			kits[i].externalName = names[i];
			kits[i].savedGameName = "Kit" + names[i];
			kits[i].unitList = units[i];
		}
		kits[0].unlockRequirementStage = -1;
		kits[1].unlockRequirementKit = kits[0];
		kits[1].unlockRequirementStage = 1;
		kits[2].unlockRequirementKit = kits[0];
		kits[2].unlockRequirementStage = 2;
		kits[3].unlockRequirementStage = levels;
		return kits;
	}

	// Pairs of (prefab, weight).
	static WeightedUnit[] Loot(params object[] pairs)
	{
		// Pairs are read as in Kit, and each weight must be a boxed int.
		WeightedUnit[] units = new WeightedUnit[pairs.Length / 2];
		for (int i = 0; i < units.Length; i++)
			units[i] = new WeightedUnit { unitPrefab = (Unit)pairs[2 * i], weight = (int)pairs[2 * i + 1] };
		return units;
	}

	static GameObject Stage(GameObject go, float radius)
	{
		StageObject s = go.AddComponent<StageObject>();
		// The same-type radius is three times the clear radius, so 2 gives 6; the player clear
		// radius is always 10.
		s.clearRadius = radius;
		s.sameTypeRadius = radius * 3;
		s.playerClearRadius = 10;
		return go;
	}

	static Chest NewChest(string name, WeightedUnit[] loot, float minValue, float maxValue)
	{
		GameObject go = Stage(SceneKit.Prefab(name), 2);
		go.AddComponent<SpriteRenderer>().sprite = blank;
		go.AddComponent<BoxCollider2D>();
		go.AddComponent<UnitShake>();
		Chest c = go.AddComponent<Chest>();
		// Each chest copies the loot array into a list of its own, so the two chests do not share
		// one list object.
		c.units = new List<WeightedUnit>(loot);
		c.minValue = minValue;
		c.maxValue = maxValue;
		c.explosionPrefab = boom;
		return c;
	}

	static StageObjectSet Set(Component stageObject, int quota)
	{
		// GetComponent gives null for an object that never went through Stage; each set gets its
		// own empty spawnedObjects list.
		return new StageObjectSet { stageObject = stageObject.GetComponent<StageObject>(), quota = quota, spawnedObjects = new List<StageObject>() };
	}

	static Scenario Scenario(string name, float lowStationary, float highStationary, params StageObjectSet[] sets)
	{
		Scenario s = SceneKit.Prefab(name).AddComponent<Scenario>();
		s.stageObjectSets = sets;
		s.lowLevelStationaryChance = lowStationary;
		s.highLevelStationaryChance = highStationary;
		// Scenarios get no intro dialogues, only an empty list.
		s.intros = new DialogueList { list = new Dialogue[0] };
		return s;
	}

	// A stage range and pairs of (scenario, weight).
	static ScenarioSet Random(int stageMin, int stageMax, params object[] pairs)
	{
		// Pairs are read as (Scenario, int weight); the set also carries the stage range.
		WeightedScenario[] scenarios = new WeightedScenario[pairs.Length / 2];
		for (int i = 0; i < scenarios.Length; i++)
			scenarios[i] = new WeightedScenario { scenario = (Scenario)pairs[2 * i], weight = (int)pairs[2 * i + 1] };
		return new ScenarioSet { stageMin = stageMin, stageMax = stageMax, scenarios = scenarios };
	}

	static Difficulty NewDifficulty(string label, string description, float fireChance, params ScenarioSet[] sets)
	{
		// The difficulty prefab is named after its label.
		Difficulty d = SceneKit.Prefab(label).AddComponent<Difficulty>();
		d.label = label;
		d.description = description;
		d.enemyFireChance = fireChance;
		d.randomScenarios = sets;
		return d;
	}

	// Pairs of (participant, line).
	static Dialogue Talk(string name, params object[] pairs)
	{
		Dialogue d = SceneKit.Prefab(name).AddComponent<Dialogue>();
		// One line per (participant, string) pair; no shake flag is set.
		d.lines = new DialogueLine[pairs.Length / 2];
		for (int i = 0; i < d.lines.Length; i++)
			d.lines[i] = new DialogueLine { participant = (DialogueParticipant)pairs[2 * i], line = (string)pairs[2 * i + 1] };
		return d;
	}

	static T Step<T>(string line, string advice, DialogueParticipant speaker) where T : TutorialStep
	{
		// The prefab and its setup dialogue are named after T, for example TutorialStepMove and
		// TutorialStepMoveSetup, so two steps of one type would share names.
		T step = SceneKit.Prefab(typeof(T).Name).AddComponent<T>();
		step.setup = Talk(typeof(T).Name + "Setup", speaker, line);
		step.advice = advice;
		return step;
	}
}
