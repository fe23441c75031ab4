/*
 * Drives an enemy turret with the same think-timed, key-driven loop as the enemy ship, but it has
 * only attack, stay, and a fallback float that sets no keys. ResetBehavior starts it attacking. On
 * each think it fires only while the player is inside attackRange, and it turns according to
 * rotationType. StunOnDamage turrets are stunned by hits from anything except other turrets, and a
 * reused STUN blip shows. Deactivate marks a turret a dud and stuns it, and Unstun then refuses to
 * restore it.
 */
using UnityEngine;

public class AITurret : Ship, ISpawnObject {
    private delegate void Behavior();

    public enum DefenseType {
        Destructible = 0,
        StunOnDamage = 1,
    }

    public enum RotationType {
        None = 0,
        Clockwise = 1,
        Counterclockwise = 2,
        RandomRotation = 3,
        FacePlayer = 4,
    }

    public Heart heartPrefab;

    public RotationType rotationType;

    public DefenseType defenseType;

    [Tooltip("Distance from the player that this ship will try to maintain while attacking (overriden by equipped weapons)")]
    public float attackRange = 5f;
    /// <summary>
    /// Seconds each damage-triggered stun lasts before its scheduled Unstun.
    /// </summary>
    public float stunDuration = 5f;
    [HideInInspector]
    public bool behaviorLocked = false;
    [HideInInspector]
    public float movementDelay = 0f;
    [HideInInspector]
    public Heart heart;

    private float thinkDelay = 0;
    private Behavior behavior;
    private Behavior oldBehavior;
    private Vector2 floatAngle;

    private float facingAhead = 1f;
    private float turnAmount = 2f;

    private float facingDotThreshold = 0.7f;

    private float angularVelocityTolerance;

    private bool hasWeapons;

    private float thinkTime = 0.2f;

    private Blip stunText;
    /// <summary>
    /// Set by Deactivate; while true, Unstun never restores a behaviour.
    /// </summary>
    private bool dud;

    private ShipType shipType;

    protected override void Awake() {
        base.Awake();

        SetInvincible(Cheats.Instance.enemiesInvincible);
        // StunOnDamage turrets are passed true here, after the cheat's call.
        SetInvincible(defenseType == DefenseType.StunOnDamage);

        // Turret level follows the current stage when it is created.
        this.Level = Global.Instance.Stage;

        // RandomRotation is resolved once: clockwise when Random.value exceeds 0.5, otherwise
        // counterclockwise.
        if (rotationType == RotationType.RandomRotation)
            rotationType = Random.value > 0.5 ? RotationType.Clockwise : RotationType.Counterclockwise;
    }

    protected override void Start() {
        base.Start();

        var prefab = this.heartPrefab;

        // The heart is always built at level 0, whatever the turret's Level.
        this.heart = (prefab.NewUnit(0) as Heart);
        this.heart.transform.parent = this.transform;
        this.heart.transform.localPosition = Vector3.zero;
        this.heart.transform.localRotation = Quaternion.identity;
        this.heart.AddAtOrigin(this);

        this.shipType = this.GetComponent<ShipType>();
        // ShipType is optional; without it Build is skipped and UpdateMass still runs.
        if (this.shipType) {
            this.skipMassUpdate = true;
            this.shipType.Build();
            this.skipMassUpdate = false;
        }

        this.UpdateMass();

        this.hasWeapons = HasWeapons();
        ResetBehavior();
    }

    /// <summary>
    /// Clears the wait so the turret attacks on the next frame, unless behaviorLocked refuses the
    /// switch.
    /// </summary>
    public void ResetBehavior() {
        this.thinkDelay = 0;

        BeginAttack();
    }

    protected override void Update() {
        base.Update();

        this.thinkDelay = Mathf.Max(0, this.thinkDelay - Time.deltaTime);

        this.movementDelay = Mathf.Max(0, this.movementDelay - Time.deltaTime);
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

        if (culprit) {
            MasterAudio.PlaySound3DAtTransformAndForget("EnemyDestroyed", this.transform);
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
            var theta = this.transform.eulerAngles.z * Mathf.Deg2Rad;
            this.floatAngle = new Vector2(-Mathf.Sin(theta), Mathf.Cos(theta));
            this.keys[KeyCode.Space] = false;
        }
    }

    /// <summary>
    /// Float only reschedules thinking and sets no keys, so the turret stays idle until another
    /// call switches behaviour.
    /// </summary>
    private void ContinueFloat() {
        if (!DoneThinking())
            return;

        this.thinkDelay = this.thinkTime + Random.value * this.thinkTime;
    }

    /// <summary>
    /// Turrets never chatter, so this only switches the loop.
    /// </summary>
    protected void BeginAttack() {
        if (this.behavior != ContinueAttack)
            ChangeBehavior(ContinueAttack);
    }

    private void ContinueAttack() {
        if (!DoneThinking())
            return;

        if (Global.Instance.playerShip == null) {
            BeginFloat();
            return;
        }

        // fire turns true only inside the reduced attack range and after movementDelay has run
        // out; otherwise Space is released at the end of the think.
        var fire = false;
        if (this.movementDelay <= 0) {
            var diff = (Vector2)(this.transform.position - Global.Instance.playerShip.transform.position);

			var reqForce = diff;
			var attackRange = Mathf.Max(this.attackRange - Cheats.Instance.attackRangeReduction, 0);
			if (reqForce.sqrMagnitude < attackRange * attackRange) {
			    reqForce.Normalize();
			    reqForce *= 10;
                fire = true;
            } else {
			    reqForce.Normalize();
			    reqForce *= -5;
			}
			
			// This force and turn-rate maths mirrors the ship's attack loop but feeds only the
			// FacePlayer rotation; turrets never press W or S.
			var inertialForce = reqForce - this.rigidbody2D.velocity;
			Vector2 force;
			var targetDot = Vector2.Dot(-diff, inertialForce);
			if (targetDot >= 0)
                force = inertialForce;
            else
                force = -inertialForce;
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

            // Clockwise holds D and Counterclockwise holds A for a steady spin; None releases
            // both.
            if (rotationType == RotationType.FacePlayer) {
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
            } else if (rotationType == RotationType.Clockwise) {
                this.keys[KeyCode.A] = false;
                this.keys[KeyCode.D] = true;
            } else if (rotationType == RotationType.Counterclockwise) {
                this.keys[KeyCode.A] = true;
                this.keys[KeyCode.D] = false;
            } else if (rotationType == RotationType.None) {
                this.keys[KeyCode.A] = false;
                this.keys[KeyCode.D] = false;
            }
        }

        this.keys[KeyCode.Space] = fire;

        this.thinkDelay = this.thinkTime + Random.value * this.thinkTime;
    }

    public void BeginStay() {
        if (this.behavior != ContinueStay && ChangeBehavior(ContinueStay))
            ResetKeys();
    }

    public void ContinueStay() {
        if (!DoneThinking())
            return;


        this.thinkDelay = this.thinkTime + Random.value * this.thinkTime;
    }

    private bool stunned = false;
    public void Stun(float duration) {
        // Unstun restores the behaviour from before the first of overlapping stuns.
        if (!this.stunned)
            this.oldBehavior = this.behavior;
        this.stunned = true;
        BeginStay();
        this.heart.PlayStunEffect(true);
        if (duration >= 0)
            Invoke("Unstun", duration);

        // One blip is made on the first stun and then reused. Each stun moves it to the turret,
        // relabels it STUN, and sets autoHide with autoHideTime 1.
        if (this.stunText == null) {
            this.stunText = Instantiate(Global.Instance.refs.blipPrefab) as Blip;
        }
        this.stunText.at = transform.position;
        this.stunText.autoHide = true;
        this.stunText.autoHideTime = 1;
        this.stunText.label = "STUN";
    }

    public void Unstun() {
        // A dud is never restored, so a stun from Deactivate lasts.
        if (this.stunned && this.oldBehavior != null && !this.dud && ChangeBehavior(this.oldBehavior)) {
            this.stunned = false;
            this.heart.StopStunEffect();
        }
    }

    public override void OnTakeDamage(float damage, Unit culpritUnit = null) {
        base.OnTakeDamage(damage, null);

        // Any hit stuns except one whose culprit unit belongs to another AITurret; a null culprit
        // still stuns. Each stun schedules its own Unstun after stunDuration. Other defense types
        // switch to attack when armed and unstunned.
        if (this.defenseType == DefenseType.StunOnDamage) {
            var culpritCluster = (culpritUnit ? culpritUnit.Cluster : null);
            var isFromTurret = culpritCluster && culpritCluster is AITurret;
            if (!isFromTurret)
                Stun(this.stunDuration);
        } else if (this.hasWeapons && !this.stunned)
            BeginAttack();
    }

    public override void OnCollide(Cluster cluster) {
        base.OnCollide(cluster);

        if (cluster.tag == "Player") {
            if (hasWeapons && !this.stunned)
                BeginAttack();
        }
    }
    
    /// <summary>
    /// Left empty, so the base handling for distant clusters never runs for turrets.
    /// </summary>
    protected override void OnDistantFromCamera() {

    }

    public override bool IsDebrisCluster() {
        return false;
    }

    private bool HasWeapons() {
        return this.GetWeaponCount() > 0;
    }

    private bool ChangeBehavior(Behavior behavior) {
        if (this.behaviorLocked)
            return false;
        this.behavior = behavior;
        return true;
    }

    private string GetBehaviorLabel(Behavior behavior) {
        if (behavior == BeginFloat || behavior == ContinueFloat)
            return "Float";
        if (behavior == BeginAttack || behavior == ContinueAttack)
            return "Attack";
        if (behavior == BeginStay || behavior == ContinueStay)
            return "Stay";

        return string.Empty;
    }

    public string GetCurrentBehaviorLabel() {
        return GetBehaviorLabel(this.behavior);
    }

    /// <summary>
    /// Stun(-1) schedules no Unstun and dud blocks any direct one, so the turret stays in Stay.
    /// </summary>
    public void Deactivate() {
        this.dud = true;

        Stun(-1);
    }

    public void Discard() {
        Destroy(this.gameObject);
    }
}
