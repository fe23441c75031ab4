/*
 * Drives an enemy ship by running one of four behaviour loops (float, attack, flee or stay) and
 * turning each into simulated key presses in the inherited keys table. Start builds the hull from
 * a seeded random generator and picks the first loop through ResetBehavior. Update then calls the
 * current delegate every frame. Each Continue method returns at once until thinkDelay runs out,
 * and after acting it usually refills the wait. It steers by comparing the ship's angular velocity
 * with a required rate. Damage, collisions, module losses and stuns switch loops through
 * ChangeBehavior, which refuses every switch while behaviorLocked is set.
 */
using UnityEngine;

public class AIShip : Ship {
    /// <summary>
    /// Signature of every behaviour loop; the current one sits in behavior and Update calls it once
    /// per frame.
    /// </summary>
    private delegate void Behavior();
    
    public Heart heartPrefab;
    public ParticleSystem radarPingPrefab;

    [Tooltip("Number of points this ship (at lowest level) contributes to the difficulty ramp, when destroyed")]
    public float difficultyRampValue = 1f;
    [Tooltip("Distance from the player that this ship will try to maintain while attacking (overriden by equipped weapons)")]
    public float attackRange = 5f;
    [Tooltip("Chance for this ship to flee when it loses all weapons")]
    public float fleeChance = 0.5f;
    /// <summary>
    /// Radius within which a ship that started stationary leaves Stay and attacks; ContinueStay
    /// checks it.
    /// </summary>
    public float aggroDistance = 50f;
    /// <summary>
    /// Sends ResetBehavior straight to Stay and makes ContinueAttack and ContinueFlee skip all
    /// steering, while Attack still rolls its fire key.
    /// </summary>
    public bool useStationAI = false;
    [HideInInspector]
    public int personaIndex;
    [HideInInspector]
    public string designation;
    /// <summary>
    /// Stays -1 until Start records the unit count after the hull is built.
    /// </summary>
    [HideInInspector]
    public int startingModuleCount = -1;
    [HideInInspector]
    public int endingModuleCount = -1;
    /// <summary>
    /// While true, ChangeBehavior refuses every switch, so Begin methods, Unstun and the BeginStay
    /// inside Stun all leave the current loop running.
    /// </summary>
    [HideInInspector]
    public bool behaviorLocked = false;
    /// <summary>
    /// Seconds left during which Update releases the movement and turning keys; counted down each
    /// frame and floored at 0.
    /// </summary>
    [HideInInspector]
    public float movementDelay = 0f;
    [HideInInspector]
    public Heart heart;

    /// <summary>
    /// Seconds until the current Continue method may act again; Update counts it down and each
    /// action refills it.
    /// </summary>
    private float thinkDelay = 0;
    private Behavior behavior;
    /// <summary>
    /// Loop saved by the first of overlapping stuns and restored by Unstun.
    /// </summary>
    private Behavior oldBehavior;
    private bool respectFleeDistance;
    /// <summary>
    /// Unit heading captured by BeginFloat, which ContinueFloat steers to hold.
    /// </summary>
    private Vector2 floatAngle;

    private float facingAhead = 1f;
    private float turnAmount = 2f;

    /// <summary>
    /// Thrust is applied only when the steering direction's dot with the nose exceeds this; 0.7 is
    /// a cone of about 45.6 degrees either side.
    /// </summary>
    private float facingDotThreshold = 0.7f;

    private float angularVelocityTolerance;

    private ParticleSystem radarPing;
    private bool hasWeapons;
    /// <summary>
    /// Rolled in Start from the scenario's stationary chances; such ships begin in Stay.
    /// </summary>
    private bool startStationary;

    private float fireChance;

    /// <summary>
    /// Base think interval; each refill adds up to one more, so at 0.2 the gap between actions is
    /// 0.2 to 0.4 seconds.
    /// </summary>
    private float thinkTime = 0.2f;

    public override int Level {
        // Recolours the radar ping from levelColors at the new level, so it needs the radarPing
        // made in Awake and must not run before Awake.
        set {
            base.Level = value;
            this.radarPing.startColor = Global.Instance.levelColors[this.Level];
        }
    }

    private ChatterPersona chatterPersona;
    public ChatterPersona ChatterPersona {
        get { return this.chatterPersona; }
        // Each assignment also draws a new designation from the persona, which GetChatterName
        // shows.
        set {
            this.chatterPersona = value;
            this.designation = this.chatterPersona.PickName();
        }
    }

    public int Seed { 
        get; set;
    }

    private ShipType shipType;

    protected override void Awake() {
        base.Awake();

        // The position and rotation read right after Instantiate are the prefab's. Parenting keeps
        // the world pose, so they are reassigned as local values to become an offset from this
        // ship.
        this.radarPing = Instantiate(this.radarPingPrefab) as ParticleSystem;
        var prevPos = this.radarPing.transform.position;
        var prevRot = this.radarPing.transform.rotation;
        this.radarPing.transform.parent = this.transform;
        this.radarPing.transform.localPosition = prevPos;
        this.radarPing.transform.localRotation = prevRot;

        // ContinueAttack presses fire with this probability on each think; the clamp lets the
        // difficulty value work as a probability.
        this.fireChance = Mathf.Clamp(Global.Instance.currentDifficulty.enemyFireChance, 0f, 1f);

        SetInvincible(Cheats.Instance.enemiesInvincible);
    }

    protected override void Start() {
        base.Start();

        var prefab = this.heartPrefab;
        // With the cheat on, ships above the current stage get the 3x3 heart; at Stage 2 only
        // level 3 and up qualify.
        if (Cheats.Instance.enable3x3Hearts && this.level >= Global.Instance.Stage + 1)
            prefab = Global.Instance.refs.heart3x3Prefab;

        // The heart is made at the ship's level, placed at its local origin and added to the ship
        // there.
        this.heart = (prefab.NewUnit(this.level) as Heart);
        this.heart.transform.parent = this.transform;
        this.heart.transform.localPosition = Vector3.zero;
        this.heart.transform.localRotation = Quaternion.identity;
        this.heart.AddAtOrigin(this);

        // Seeding Unity's shared generator here makes the draws that follow repeat for the same
        // Seed. These include any Build makes, the stationary roll and the attack roll in
        // ResetBehavior.
        Random.seed = this.Seed;

        // The flag is raised only for the length of Build and cleared before the one explicit
        // UpdateMass call below.
        this.skipMassUpdate = true;
        this.shipType = this.GetComponent<ShipType>();
        this.shipType.Build();
        this.skipMassUpdate = false;

        this.UpdateMass();

        // Weapons are counted after Build so the launcher scan sees the built modules; an unarmed
        // ship keeps its inspector attackRange.
        this.hasWeapons = HasWeapons();
        if (this.hasWeapons)
            RefreshAttackRange();

        // Without a scenario startStationary stays false. Ships at or below Stage use
        // lowLevelStationaryChance and others use highLevelStationaryChance, clamped to 0..1. A
        // chance of 1 always passes since Random.value never exceeds 1.
        Scenario scenario = Global.Instance.CurrentScenario;
        if (scenario) {
            var chance = scenario.highLevelStationaryChance;
            var isLowLevel = this.level <= Global.Instance.Stage;
            if (isLowLevel)
                chance = scenario.lowLevelStationaryChance;
            chance = Mathf.Clamp(chance, 0, 1);

            this.startStationary = (Random.value <= chance);
        }

        ResetBehavior();

        this.startingModuleCount = GetUnitCount();
        print("startingModuleCount: " + this.startingModuleCount);
    }

    /// <summary>
    /// Clearing the wait lets the chosen loop act on the next frame. Stationary ships stay. Other
    /// ships attack if they are at or below Stage, if their level equals levelCount, or if they are
    /// above Stage and the AiAttackChance roll passes; otherwise they float. At Stage 2, level 2
    /// always attacks and level 4 attacks only on a passing roll.
    /// </summary>
    public void ResetBehavior() {
        this.thinkDelay = 0;

        if (this.useStationAI || this.startStationary) {
            BeginStay();
        } else {
            var isLowLevel = this.level <= Global.Instance.Stage;
            var isAttacking = (this.level >= Global.Instance.Stage + 1 && Random.value < Global.Instance.AiAttackChance);
            var isTargetLevel = (this.level == Global.Instance.levelCount);
            if (isLowLevel || isAttacking || isTargetLevel)
                ChangeBehavior(ContinueAttack);
            else
                BeginFloat();
        }
    }

    protected override void Update() {
        base.Update();

        // Both timers are floored at 0 so a long frame cannot drive them negative.
        this.thinkDelay = Mathf.Max(0, this.thinkDelay - Time.deltaTime);

        this.movementDelay = Mathf.Max(0, this.movementDelay - Time.deltaTime);
        // Keys are cleared before the behaviour runs. ContinueAttack skips steering while
        // movementDelay is positive, so the keys stay released there. Space is left alone, so fire
        // rolls go on.
        if (this.movementDelay > 0) {
            this.keys[KeyCode.A] = false;
            this.keys[KeyCode.D] = false;
            this.keys[KeyCode.W] = false;
            this.keys[KeyCode.S] = false;
            this.keys[KeyCode.Q] = false;
            this.keys[KeyCode.E] = false;
        }

        if (this.behavior != null)
            this.behavior();
    }

    protected override void DestroySelf(Cluster culprit) {
		base.DestroySelf(culprit);
		
		// Sound, dying chatter and the Global notice happen only when a culprit is given.
		if (culprit) {
			MasterAudio.PlaySound3DAtTransformAndForget("EnemyDestroyed", this.transform);

		    if (this.ChatterPersona != null) {
                ChatterSystem.Instance.Chatter(this, this.ChatterPersona.PickDyingChatter(), Global.Instance.refs.shipEmoteDying);
            }

			Global.Instance.OnAiShipDestroyed(this, culprit);
		}
	}

    public override bool CanDetachUnits() {
        return false;
    }

    private bool DoneThinking() {
        return this.thinkDelay <= 0;
    }

    protected void BeginFloat() {
        if (ChangeBehavior(ContinueFloat)) {
            // floatAngle is the current nose vector (-sin θ, cos θ), so floating keeps the heading
            // held at the switch. Fire is released because attacking may have left it held.
            var theta = this.transform.eulerAngles.z * Mathf.Deg2Rad;
            this.floatAngle = new Vector2(-Mathf.Sin(theta), Mathf.Cos(theta));
            this.keys[KeyCode.Space] = false;
        }
    }

    private void ContinueFloat() {
        if (!DoneThinking())
            return;

        // (-sin θ, cos θ) is the nose and (-cos θ, -sin θ) the left side, so sideDot measures how
        // far ahead the goal lies and targetDot how far left. With the goal in the rear half, the
        // rate is the full turnAmount toward its side. In the front half it is targetDot: a goal
        // 90 degrees left asks for 1 radian per second, and one dead ahead asks for 0.
        var reqAngularVelocity = 0f;
        var theta = this.transform.eulerAngles.z * Mathf.Deg2Rad;
        var sinTheta = Mathf.Sin(theta);
        var cosTheta = Mathf.Cos(theta);
        var targetDot = Vector2.Dot(this.floatAngle, new Vector2(-cosTheta, -sinTheta));
        var sideDot = Vector2.Dot(this.floatAngle, new Vector2(-sinTheta, cosTheta));
        if (sideDot > this.facingAhead)
            reqAngularVelocity = 0;
        else if (sideDot < 0) {
            if (targetDot < 0)
                reqAngularVelocity = -this.turnAmount;
            else
                reqAngularVelocity = this.turnAmount;
        } else {
            reqAngularVelocity = targetDot;
        }

        // Rigidbody2D reports degrees per second, so the value is converted to radians before
        // comparing. A is pressed when spinning slower than required and D when faster; inside the
        // tolerance band both are released.
        var curAngularVelocity = this.rigidbody2D.angularVelocity * Mathf.Deg2Rad;
        if (curAngularVelocity < reqAngularVelocity - this.angularVelocityTolerance) {
            this.keys[KeyCode.A] = true;
            this.keys[KeyCode.D] = false;
            this.keys[KeyCode.W] = false;
        } else if (curAngularVelocity > reqAngularVelocity + this.angularVelocityTolerance) {
            this.keys[KeyCode.A] = false;
            this.keys[KeyCode.D] = true;
            this.keys[KeyCode.W] = false;
        } else {
            this.keys[KeyCode.A] = false;
            this.keys[KeyCode.D] = false;
            // Toggling W on each on-heading think thrusts every other interval, so a floating ship
            // drifts forward in pulses.
            this.keys[KeyCode.W] = !this.keys[KeyCode.W];
        }

        this.thinkDelay = this.thinkTime + Random.value * this.thinkTime;
    }

    protected void BeginAttack() {
        // The aggro line is spoken only on an actual switch into Attack, not when already
        // attacking or when the lock refuses.
        if (this.behavior != ContinueAttack && ChangeBehavior(ContinueAttack) && this.ChatterPersona != null) {
            ChatterSystem.Instance.Chatter(this, this.ChatterPersona.PickAggroChatter(), Global.Instance.refs.shipEmoteAggro);
        }
    }

    private void ContinueAttack() {
        if (!DoneThinking())
            return;

        // With no player ship the loop falls back to Float without refilling thinkDelay.
        if (Global.Instance.playerShip == null) {
            BeginFloat();
			return;
		}

		if (!this.useStationAI && this.movementDelay <= 0) {
            // diff points from the player to this ship. Inside the range the wanted velocity is 10
            // away from the player; outside it is 5 toward. With attackRange 5 and reduction 2 the
            // range is 3, so at distance 2 (4 < 9) the ship backs off and at distance 4 (16 >= 9)
            // it closes in.
            var diff = (Vector2)(this.transform.position - Global.Instance.playerShip.transform.position);

			var reqForce = diff;
			var attackRange = Mathf.Max(this.attackRange - Cheats.Instance.attackRangeReduction, 0);
			if (reqForce.sqrMagnitude < attackRange * attackRange) {
			    reqForce.Normalize();
			    reqForce *= 10;
			} else {
			    reqForce.Normalize();
			    reqForce *= -5;
			}
			
			// inertialForce is the velocity change still needed. Flipping it when it points away
			// from the player keeps force on the player's side, so the nose stays toward the
			// player. W is used when the change points toward the player and S when it points
			// away.
			var inertialForce = reqForce - this.rigidbody2D.velocity;
			Vector2 force;
			var targetDot = Vector2.Dot(-diff, inertialForce);
			if (targetDot >= 0)
                force = inertialForce;
            else
                force = -inertialForce;
            force.Normalize();
			
            // Same turn-rate rule as ContinueFloat, aimed at force instead of floatAngle.
            var reqAngularVelocity = 0f;
            var theta = this.transform.eulerAngles.z * Mathf.Deg2Rad;
            var sinTheta = Mathf.Sin(theta);
            var cosTheta = Mathf.Cos(theta);
            var forceDot = Vector2.Dot(force, new Vector2(-cosTheta, -sinTheta));
			var sideDot = Vector2.Dot(force, new Vector2(-sinTheta, cosTheta));
            if (sideDot > this.facingAhead)
                reqAngularVelocity = 0;
            else if (sideDot < 0) {
                if (forceDot < 0)
                    reqAngularVelocity = -this.turnAmount;
                else
                    reqAngularVelocity = this.turnAmount;
            } else {
                reqAngularVelocity = forceDot;
            }

            var curAngularVelocity = this.rigidbody2D.angularVelocity * Mathf.Deg2Rad;
            if (curAngularVelocity < reqAngularVelocity - this.angularVelocityTolerance) {
                this.keys[KeyCode.A] = true;
                this.keys[KeyCode.D] = false;
            } else if (curAngularVelocity > reqAngularVelocity + this.angularVelocityTolerance) {
                this.keys[KeyCode.A] = false;
                this.keys[KeyCode.D] = true;
            } else {
                this.keys[KeyCode.A] = false;
                this.keys[KeyCode.D] = false;
            }

            // Thrust waits until force is inside the facingDotThreshold cone, so the ship turns
            // before pushing rather than pushing sideways.
            if (sideDot > this.facingDotThreshold) {
                if (targetDot > 0) {
                    this.keys[KeyCode.W] = true;
                    this.keys[KeyCode.S] = false;
                } else {
                    this.keys[KeyCode.W] = false;
                    this.keys[KeyCode.S] = true;
                }
            } else {
                this.keys[KeyCode.W] = false;
                this.keys[KeyCode.S] = false;
            }
        }

        // The fire roll sits outside the steering block, so it runs for station AI and during
        // movementDelay too.
        if (UnityEngine.Random.value < this.fireChance)
            this.keys[KeyCode.Space] = true;
        else
            this.keys[KeyCode.Space] = false;

        this.thinkDelay = this.thinkTime + Random.value * this.thinkTime;
    }

	/// <summary>
	/// The flag is stored only on an actual switch into Flee; a ship already fleeing keeps its
	/// earlier setting.
	/// </summary>
	public void BeginFlee(bool respectFleeDistance = false) {
        if (this.behavior != ContinueFlee && ChangeBehavior(ContinueFlee))
            this.respectFleeDistance = respectFleeDistance;
    }

    private void ContinueFlee() {
        if (!DoneThinking())
            return;
        
        if (Global.Instance.playerShip == null) {
            BeginFloat();
            return;
        }

        if (!this.useStationAI) {
            // With the flag set, the ship switches to Stay once it is farther than aiFleeDistance
            // from the player. The flag is cleared, so a later flee has no limit unless asked
            // again.
            var diff = (Vector2)(this.transform.position - Global.Instance.playerShip.transform.position);
            if (this.respectFleeDistance && diff.sqrMagnitude > Global.Instance.aiFleeDistance * Global.Instance.aiFleeDistance) {
                BeginStay();
                this.respectFleeDistance = false;
                return;
            }

            // The wanted velocity is 100 directly away from the player. force is kept on the side
            // facing away, so the nose turns away. W is pressed when the needed change points away
            // from the player and S when it points toward.
            var reqForce = diff;
            reqForce.Normalize();
            reqForce *= 100;
            
			var inertialForce = reqForce - this.rigidbody2D.velocity;
			Vector2 force;
			var targetDot = Vector2.Dot(-diff, inertialForce);
			if (targetDot >= 0)
                force = -inertialForce;
            else
                force = inertialForce;
            force.Normalize();

            var reqAngularVelocity = 0f;
            var theta = this.transform.eulerAngles.z * Mathf.Deg2Rad;
            var sinTheta = Mathf.Sin(theta);
            var cosTheta = Mathf.Cos(theta);
            var forceDot = Vector2.Dot(force, new Vector2(-cosTheta, -sinTheta));
			var sideDot = Vector2.Dot(force, new Vector2(-sinTheta, cosTheta));
            if (sideDot > this.facingAhead)
                reqAngularVelocity = 0;
            else if (sideDot < 0) {
                if (forceDot < 0)
                    reqAngularVelocity = -this.turnAmount;
                else
                    reqAngularVelocity = this.turnAmount;
            } else {
                reqAngularVelocity = forceDot;
            }

            var curAngularVelocity = this.rigidbody2D.angularVelocity * Mathf.Deg2Rad;
            if (curAngularVelocity < reqAngularVelocity - this.angularVelocityTolerance) {
                this.keys[KeyCode.A] = true;
                this.keys[KeyCode.D] = false;
            } else if (curAngularVelocity > reqAngularVelocity + this.angularVelocityTolerance) {
                this.keys[KeyCode.A] = false;
                this.keys[KeyCode.D] = true;
            } else {
                this.keys[KeyCode.A] = false;
                this.keys[KeyCode.D] = false;
            }

            if (sideDot > this.facingDotThreshold) {
                if (targetDot > 0) {
                    this.keys[KeyCode.W] = false;
                    this.keys[KeyCode.S] = true;
                } else {
                    this.keys[KeyCode.W] = true;
                    this.keys[KeyCode.S] = false;
                }
            } else {
                this.keys[KeyCode.W] = false;
                this.keys[KeyCode.S] = false;
            }
        }

        // Fleeing ships never hold fire.
        this.keys[KeyCode.Space] = false;

        this.thinkDelay = this.thinkTime + Random.value * this.thinkTime;
    }

    public void BeginStay() {
        // Keys are reset only on an actual switch into Stay.
        if (this.behavior != ContinueStay && ChangeBehavior(ContinueStay))
            ResetKeys();
    }

    public void ContinueStay() {
        if (!DoneThinking())
            return;

        // Only ships that started stationary leave Stay from here, once the player is within
        // aggroDistance.
        if (this.startStationary &&
            Global.Instance.playerShip != null &&
            (Vector2.Distance(transform.position, Global.Instance.playerShip.transform.position) <= this.aggroDistance))
        {
            BeginAttack();
        }

        this.thinkDelay = this.thinkTime + Random.value * this.thinkTime;
    }

    private bool stunned = false;
    public void Stun(float duration) {
        // Unstun restores the behaviour from before the first of overlapping stuns.
        if (!this.stunned)
            this.oldBehavior = this.behavior;
        // A negative duration schedules no Unstun, so the stun lasts until Unstun is called
        // directly.
        this.stunned = true;
        BeginStay();
        this.heart.PlayStunEffect(true);
        if (duration >= 0)
            Invoke("Unstun", duration);
    }

    public void Unstun() {
        // Unstun restores the behaviour from before the stun; if the lock blocks it the ship stays
        // stunned. A later stun's Unstun does nothing once the ship is no longer stunned.
        if (this.stunned && this.oldBehavior != null && ChangeBehavior(this.oldBehavior)) {
            this.stunned = false;
            this.heart.StopStunEffect();
        }
    }

    public bool IsStunned() {
        return stunned;
    }

    public override void OnTakeDamage(float damage, Unit culpritUnit = null) {
        base.OnTakeDamage(damage, null);

        // Damage turns an armed, unstunned ship to Attack.
        if (this.hasWeapons && !this.stunned)
            BeginAttack();
    }

    public override void OnCollide(Cluster cluster) {
        base.OnCollide(cluster);
        
        // Only contact with a Player-tagged cluster provokes an armed ship.
        if (cluster.tag == "Player") {
            if (hasWeapons && !this.stunned)
                BeginAttack();
        }
    }

    public void EmitRadarPing() {
        this.radarPing.Play();
    }

    protected override void OnDistantFromCamera() {
        // The ship leaves Global's roster before the base handling runs.
        Global.Instance.RemoveAiShip(this, true);

        base.OnDistantFromCamera();
    }

    public override bool IsDebrisCluster() {
		return false;
	}

	public override void UnitDestroyed(Unit unit, Cluster culprit) {
        base.UnitDestroyed(unit, culprit);

        // Weapons are recounted after every lost unit. Losing the last one starts a flight with no
        // distance limit, but only from fleeEarliestStage on and with probability fleeChance (0.5
        // by default); Global is then told an enemy fled. A ship that still has weapons updates
        // attackRange instead.
        this.hasWeapons = HasWeapons();
        if (!this.hasWeapons) {
            if (Global.Instance.Stage >= Global.Instance.fleeEarliestStage &&
                Random.value <= this.fleeChance)
            {
                // Ship is totally nude!  Time to cowardly flee!
                BeginFlee();
                Global.Instance.EnemyHasFled();
            }
        } else {
            RefreshAttackRange();
        }
    }

    private bool HasWeapons() {
        return this.GetWeaponCount() > 0;
    }

    /// <summary>
    /// When locked, nothing changes.
    /// </summary>
    private bool ChangeBehavior(Behavior behavior) {
        // Returns whether the switch happened, so Begin methods run chatter or key resets only on
        // success.
        if (this.behaviorLocked)
            return false;
        this.behavior = behavior;
        return true;
    }

    /// <summary>
    /// Delegates compare equal when they wrap the same method on the same instance. BeginFlee takes
    /// a parameter and cannot be a Behavior, so Flee matches only ContinueFlee. Null or any other
    /// delegate gives an empty string.
    /// </summary>
    private string GetBehaviorLabel(Behavior behavior) {
        if (behavior == BeginFloat || behavior == ContinueFloat)
            return "Float";
        if (behavior == BeginAttack || behavior == ContinueAttack)
            return "Attack";
        if (behavior == ContinueFlee)
            return "Flee";
        if (behavior == BeginStay || behavior == ContinueStay)
            return "Stay";
        
        return string.Empty;
    }

    public string GetCurrentBehaviorLabel() {
        return GetBehaviorLabel(this.behavior);
    }

    /// <summary>
    /// Picks an attack, flee or idle line to match the loop, with float and stay counting as idle,
    /// and returns the chatter system's result. Without a persona it says nothing and returns
    /// false.
    /// </summary>
    public bool RandomChatter() {
        if (this.ChatterPersona != null) {
            string msg;
            Sprite emote;
            if (this.behavior == BeginAttack || this.behavior == ContinueAttack) {
                msg = this.ChatterPersona.PickAttackChatter();
                emote = Global.Instance.refs.shipEmoteAttacking;
            } else if (this.behavior == ContinueFlee) {
                msg = this.ChatterPersona.PickFleeChatter();
                emote = Global.Instance.refs.shipEmoteFleeing;
            } else {
                msg = this.ChatterPersona.PickIdleChatter();
                emote = Global.Instance.refs.shipEmoteIdle;
            }
            return ChatterSystem.Instance.Chatter(this, msg, emote, false);
        }

        return false;
    }

    protected void RefreshAttackRange() {
        // attackRange becomes the shortest launcher range, so the ship stands off where every
        // launcher reaches; ranges 8 and 12 give 8. With no launcher it becomes positive infinity.
        var units = GetUnits(true);
        var minLaunchRange = float.PositiveInfinity;
        foreach (var unit in units) {
            if (unit.GetUnitType() == Unit.UnitType.Launcher)
                minLaunchRange = Mathf.Min(unit.GetRange(), minLaunchRange);
        }

        this.attackRange = minLaunchRange;
    }

    public string GetChatterName() {
        // Level is shown one-based, so Level 0 prints as Level 1.
        return this.designation + " - Level " + (this.Level + 1);
    }
}
