/*
 * The core unit of a ship. Each frame it reads the cluster's key states into six thruster flags,
 * shows the matching thruster effects, and in FixedUpdate applies force to the parent rigidbody at
 * each active thruster's point. The flags are the state shared between Update and FixedUpdate, so
 * physics uses the input read on the latest frame. It also fires pooled projectiles from any
 * muzzles a subclass creates, skipping muzzles blocked by a neighbouring grid cell. It points an
 * optional decal at the player while an AI owner is attacking, and runs a stun particle effect
 * with a looping sound.
 */
using UnityEngine;
using System.Collections.Generic;

public class Heart : Unit
{
	public Projectile projectilePrefab;
	public GameObject thrusterEffectPrefab;
	public GameObject targetEffectPrefab;
	public GameObject stunEffectPrefab;
	public SpriteRenderer decal;
	public float forceToMassRatio = 2f; // the bigger this is, the faster the ship will turn

	/// <summary>
	/// Each flag names the collider corner or side where that thruster sits; Update sets the flags
	/// and FixedUpdate reads them.
	/// </summary>
	protected bool topLeft;
	protected bool topRight;
	protected bool bottomLeft;
	protected bool bottomRight;
	protected bool right;
	protected bool left;

	/// <summary>
	/// Stays null unless a subclass fills it in CreateMuzzles; Launch and GetMuzzleCount both
	/// return early when it is null.
	/// </summary>
	protected Transform[] muzzles;
	/// <summary>
	/// Set in ConfigureFromLevel to mass * forceToMassRatio; every active thruster applies this
	/// magnitude.
	/// </summary>
	protected float force;

	ParticleSystem[] stunEffectParticleSystems;
	/// <summary>
	/// Keeps the looping stun sound from being started again while it is already playing.
	/// </summary>
	bool stunLoopPlaying;

	/// <summary>
	/// Position and direction are used only to place the effect object in Start; FixedUpdate
	/// recomputes the force points itself.
	/// </summary>
	class EmbeddedThruster
	{
		public Vector2 position;
		public Vector2 direction;
		public GameObject effectParent;
		public ParticleSystem[] particleSystems;
		public TrailRenderer trailRenderer;
	}
	/// <summary>
	/// Index order is top-left, top-right, bottom-left, bottom-right, right, left, matching the
	/// EnableThrusterEffect calls in Update.
	/// </summary>
	EmbeddedThruster[] thrusters = new EmbeddedThruster[6];

	protected override void Awake()
	{
		base.Awake();

		// Muzzles are created in Awake, so they exist before any Launch or GetMuzzleCount call.
		CreateMuzzles();
	}

	protected override void Start()
	{
		base.Start();

		// Inner thrusters sit at 20% of the collider width, outer ones at half. A 3 x 3 collider
		// gives innerX 0.6 and outerX = outerY = 1.5.
		Vector2 size = BoxCollider2D.size;
		float innerX = size.x * 0.2f;
		float outerX = size.x * 0.5f;
		float outerY = size.y * 0.5f;

		for (int i = 0; i < thrusters.Length; i++)
		{
			thrusters[i] = new EmbeddedThruster();
		}

		thrusters[0].position = new Vector2(-innerX, outerY);
		// Top thrusters exhaust along up, which matches FixedUpdate pushing the ship along -up
		// when they fire.
		thrusters[0].direction = transform.up;

		thrusters[1].position = new Vector2(innerX, outerY);
		thrusters[1].direction = transform.up;

		thrusters[2].position = new Vector2(-innerX, -outerY);
		thrusters[2].direction = -transform.up;

		thrusters[3].position = new Vector2(innerX, -outerY);
		thrusters[3].direction = -transform.up;

		thrusters[4].position = new Vector2(outerX, 0);
		thrusters[4].direction = transform.right;

		thrusters[5].position = new Vector2(-outerX, 0);
		thrusters[5].direction = -transform.right;

		foreach (var thruster in thrusters)
		{
			Vector2 position = transform.TransformPoint(thruster.position);
			// LookRotation with forward set to z turns the effect so that its up axis lies along
			// the thruster direction in the 2D plane.
			Quaternion rotation = Quaternion.LookRotation(Vector3.forward, thruster.direction);
			var effectParent = Instantiate(thrusterEffectPrefab, position, rotation) as GameObject;
			// Effects are parented to the heart so they move and rotate with it.
			effectParent.transform.parent = transform;

			thruster.effectParent = effectParent;
			thruster.particleSystems = effectParent.GetComponentsInChildren<ParticleSystem>();
			thruster.trailRenderer = effectParent.GetComponentInChildren<TrailRenderer>();
		}

		if (targetEffectPrefab)
		{
			var targetEffect = Instantiate(targetEffectPrefab, transform.position, Quaternion.identity) as GameObject;
			targetEffect.transform.parent = transform;
		}
	}

	protected override void Update()
	{
		// base.Update is not called here; clicked-unit handling, colour and damage effects are
		// updated directly in this method.
		UpdateClickedUnit();

		// The flags are cleared every frame, so thrust stops as soon as a key is released.
		topLeft = false;
		topRight = false;
		bottomLeft = false;
		bottomRight = false;
		right = false;
		left = false;

		// W fires both bottom thrusters, which push along up.
		if (cluster.keys[KeyCode.W])
		{
			bottomLeft = true;
			bottomRight = true;
		}

		if (cluster.keys[KeyCode.S])
		{
			topLeft = true;
			topRight = true;
		}

		// A fires bottom-right (pushing up) and top-left (pushing down). These equal, opposite
		// forces form a pure couple that turns the ship counterclockwise without a net push. D
		// mirrors this clockwise.
		if (cluster.keys[KeyCode.A])
		{
			bottomRight = true;
			topLeft = true;
		}

		if (cluster.keys[KeyCode.D])
		{
			bottomLeft = true;
			topRight = true;
		}

		// Q fires the right-side thruster, which pushes toward -right; E does the reverse.
		if (cluster.keys[KeyCode.Q])
		{
			right = true;
		}

		if (cluster.keys[KeyCode.E])
		{
			left = true;
		}

		EnableThrusterEffect(thrusters[0], topLeft);
		EnableThrusterEffect(thrusters[1], topRight);
		EnableThrusterEffect(thrusters[2], bottomLeft);
		EnableThrusterEffect(thrusters[3], bottomRight);
		EnableThrusterEffect(thrusters[4], right);
		EnableThrusterEffect(thrusters[5], left);

		UpdateColor();
		UpdateDamageEffect();

		// The cooldown counts down and is clamped at 0. Space fires only when TryActivate returns
		// true.
		cooldown = Mathf.Max(0, cooldown - Time.deltaTime);
		if (cluster.keys[KeyCode.Space] && TryActivate())
		{
			Launch();
		}

		// The decal faces the heart's up direction unless an AI ship or turret owner's behaviour
		// label is "Attack" and a player ship exists; then it faces the player.
		if (decal)
		{
			Vector3 direction = transform.up;
			bool isTargeting = false;

			var aiShip = cluster as AIShip;
			var aiTurret = cluster as AITurret;
			if (aiShip)
			{
				isTargeting = aiShip.GetCurrentBehaviorLabel() == "Attack";
			}
			else if (aiTurret)
			{
				isTargeting = aiTurret.GetCurrentBehaviorLabel() == "Attack";
			}

			if (isTargeting && Global.Instance.playerShip)
			{
				direction = Global.Instance.playerShip.transform.position - transform.position;
			}

			decal.transform.rotation = Quaternion.LookRotation(Vector3.forward, direction);
		}
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		// Recomputed each physics step with the same proportions as in Start, so force points
		// follow the collider's size.
		Vector2 size = BoxCollider2D.size;
		float innerX = size.x * 0.2f;
		float outerX = size.x * 0.5f;
		float outerY = size.y * 0.5f;

		// Forces go to the parent's body so the whole cluster moves; the heart needs a parent with
		// a Rigidbody2D.
		Rigidbody2D parentBody = transform.parent.rigidbody2D;

		if (topLeft)
		{
			Vector2 point = transform.TransformPoint(-innerX, outerY, 0);
			Vector2 push = new Vector2(-transform.up.x, -transform.up.y);
			push *= force;

			parentBody.AddForceAtPosition(push, point);
		}

		if (topRight)
		{
			Vector2 point = transform.TransformPoint(innerX, outerY, 0);
			Vector2 push = new Vector2(-transform.up.x, -transform.up.y);
			push *= force;

			parentBody.AddForceAtPosition(push, point);
		}

		if (bottomLeft)
		{
			Vector2 point = transform.TransformPoint(-innerX, -outerY, 0);
			Vector2 push = new Vector2(transform.up.x, transform.up.y);
			push *= force;

			parentBody.AddForceAtPosition(push, point);
		}

		if (bottomRight)
		{
			Vector2 point = transform.TransformPoint(innerX, -outerY, 0);
			Vector2 push = new Vector2(transform.up.x, transform.up.y);
			push *= force;

			parentBody.AddForceAtPosition(push, point);
		}

		if (right)
		{
			Vector2 point = transform.TransformPoint(outerX, 0, 0);
			Vector2 delta = new Vector2(-transform.right.x, -transform.right.y);
			delta *= force;

			parentBody.AddForceAtPosition(delta, point);
		}

		if (left)
		{
			Vector2 point = transform.TransformPoint(-outerX, 0, 0);
			Vector2 delta = new Vector2(transform.right.x, transform.right.y);
			delta *= force;

			parentBody.AddForceAtPosition(delta, point);
		}
	}

	protected virtual void CreateMuzzles()
	{
	}

	/// <summary>
	/// Each muzzle that CanLauncherFire allows gets one pooled projectile, and the laser sound
	/// plays once per projectile. The recoil trigger fires whenever muzzles exist, even if every
	/// muzzle was blocked.
	/// </summary>
	protected virtual void Launch()
	{
		if (muzzles == null)
		{
			return;
		}

		foreach (Transform muzzle in muzzles)
		{
			if (CanLauncherFire(muzzle))
			{
				Projectile projectile = ObjectPoolManager.Instance.GetObject(projectilePrefab, muzzle.position, muzzle.rotation);

				projectile.Origin = this;
				projectile.Level = Level;
				projectile.velocityMultiplier = 1f;
				projectile.lifespanMultiplier = 1f;
				// The projectile is activated only after its origin, level and multipliers are
				// set.
				projectile.gameObject.SetActive(true);

				if (Ship)
				{
					Ship.PlayLaserSound(Level);
				}
			}
		}

		if (animator)
		{
			animator.SetTrigger("Recoil");
		}
	}

	/// <summary>
	/// Maps Muzzle0 to Muzzle3 to the grid directions up, right, down and left.
	/// </summary>
	protected virtual bool CanLauncherFire(Transform muzzle)
	{
		IntVector2 delta = null;
		if (muzzle.name == "Muzzle0")
		{
			delta = IntVector2.up;
		}
		else if (muzzle.name == "Muzzle1")
		{
			delta = IntVector2.right;
		}
		else if (muzzle.name == "Muzzle2")
		{
			delta = IntVector2.down;
		}
		else if (muzzle.name == "Muzzle3")
		{
			delta = IntVector2.left;
		}
		return cluster.ReadGrid(delta) == null; // this means there is nobody blocking the muzzle one direct cell away
	}

	public override void Die(Cluster culprit, bool silent = false)
	{
		// With probability repairDebrisChance, every other unit in the cluster is restored to full
		// health before the heart dies.
		if (Random.value <= BonusManager.Instance.repairDebrisChance)
		{
			var units = Cluster.GetUnits(true);
			foreach (Unit unit in units)
			{
				if (unit != this)
				{
					unit.Health = 1;
					unit.PlayHealEffect(loop: false, light: true);
				}
			}
		}

		// The module count is recorded before attached units are detached below.
		var ship = cluster.GetComponent<AIShip>();
		if (ship)
		{
			ship.endingModuleCount = cluster.GetUnitCount();
			print("endingModuleCount: " + ship.endingModuleCount);
		}

		List<Unit> attachedUnits = GetAttachedUnits();
		foreach (var unit in attachedUnits)
		{
			// Attached units are detached before base.Die runs.
			unit.Detach(true);
		}

		StopStunEffect();
		base.Die(culprit, silent);
	}

	protected override void ConfigureFromLevel()
	{
		base.ConfigureFromLevel();
		// For example, Level 3 gives mass 23, and with forceToMassRatio 2, force 46.
		damageScale *= 0.5f;
		mass = Level + 20;
		force = mass * forceToMassRatio;
	}

	protected override void OnDetach()
	{
		base.OnDetach();
		StopStunEffect();
	}

	public override string GetDescription()
	{
		string description = base.GetDescription();
		if (IsPlayerShipUnit())
		{
			// Damage and cooldown are shown only for units on the player ship; thruster force is
			// always shown.
			description += "\nDamage " + projectilePrefab.GetDamage(Level) + "\nCooldown " + cooldownTime;
		}
		description += "\nThruster force " + force;
		return description;
	}

	protected override bool IsColoredByLevel()
	{
		return true;
	}

	void EnableThrusterEffect(EmbeddedThruster thruster, bool enable)
	{
		foreach (ParticleSystem particles in thruster.particleSystems)
		{
			// Turning emission off stops new particles but lets existing ones fade out.
			particles.enableEmission = enable;
		}

		if (thruster.trailRenderer)
		{
			thruster.trailRenderer.enabled = enable;
		}
	}

	public override bool IsPlayerUpgradable()
	{
		return false;
	}

	/// <summary>
	/// Counts the muzzles that are currently unblocked; returns 0 when no muzzles exist.
	/// </summary>
	public int GetMuzzleCount()
	{
		int count = 0;
		if (muzzles == null)
		{
			return count;
		}
		foreach (Transform muzzle in muzzles)
		{
			if (CanLauncherFire(muzzle))
			{
				count++;
			}
		}
		return count;
	}

	public void PlayStunEffect(bool loop = false)
	{
		if (stunEffectPrefab == null)
		{
			return;
		}

		// The first call instantiates the effect and caches its particle systems; later calls
		// replay the cached systems instead of creating new ones.
		if (stunEffectParticleSystems == null)
		{
			var stunEffect = Instantiate(stunEffectPrefab, transform.position, stunEffectPrefab.transform.rotation) as GameObject;
			stunEffect.transform.parent = transform;
			// The prefab's own position is used as the local offset from the heart.
			stunEffect.transform.localPosition = stunEffectPrefab.transform.position;
			stunEffectParticleSystems = stunEffect.GetComponentsInChildren<ParticleSystem>();
		}
		else
		{
			foreach (ParticleSystem particles in stunEffectParticleSystems)
			{
				// Null entries are skipped, since child objects may have been destroyed.
				if (particles != null)
				{
					particles.Play();
				}
			}
		}

		foreach (ParticleSystem particles in stunEffectParticleSystems)
		{
			if (particles != null)
			{
				// Looping is reapplied on every call, so each call decides whether the effect
				// repeats.
				particles.loop = loop;
			}
		}

		if (!stunLoopPlaying)
		{
			MasterAudio.PlaySound3DFollowTransform("EnemyStunnedLoop", transform);
			stunLoopPlaying = true;
		}
	}

	public void StopStunEffect()
	{
		if (stunEffectPrefab == null)
		{
			return;
		}

		// unloop the old effect, so they don't accumulate infinitely
		if (stunEffectParticleSystems != null)
		{
			foreach (ParticleSystem particles in stunEffectParticleSystems)
			{
				if (particles != null)
				{
					if (particles.isPlaying && particles.loop)
						particles.loop = false;
				}
			}
		}

		if (stunLoopPlaying)
		{
			// Stops the sound group on this transform, pairing with PlaySound3DFollowTransform in
			// PlayStunEffect.
			MasterAudio.StopSoundGroupOfTransform(transform, "EnemyStunnedLoop");
			stunLoopPlaying = false;
		}
	}
}
