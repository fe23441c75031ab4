/*
 * Timed mine that ignores contact triggers. It slows to a stop by raising its drag over travelTime
 * and speeds up its animation toward explodeTime. At explodeTime it explodes once, applying
 * DealDamage to every collider within explodeRadius before returning to the pool, and any damage
 * it takes makes it explode at once.
 */
using UnityEngine;


public class ProjectileMine : Projectile {
    public float totalDrag = 20;
    public float travelTime = 1;
    public float explodeTime = 3;
    public float explodeRadius;
    public float animatorStartSpeed = 1;
    public float animatorEndSpeed = 1;
    public GameObject explodeEffectPrefab;

    protected Animator animator;
    private bool exploded;
    private UnitShake unitShake;

    /// <summary>
    /// Replaces base Awake without calling it; the mine's Update does not run the base fade code
    /// that uses the fields cached there.
    /// </summary>
    protected override void Awake() {
        animator = GetComponent<Animator>();
        unitShake = GetComponent<UnitShake>();
    }

    /// <summary>
    /// A mine the pool reuses can explode again.
    /// </summary>
    protected override void OnEnable() {
        base.OnEnable();
        exploded = false;
    }

    protected override void Update() {
        age += Time.deltaTime;

        if (age >= explodeTime) {
            Explode();
        } else {
            // Animation speed interpolates linearly; e.g. start 1, end 3 and explodeTime 3 give
            // speed 2 at age 1.5.
            animator.speed = animatorStartSpeed + (age / explodeTime) * (animatorEndSpeed - animatorStartSpeed);
        }
    }

    protected virtual void FixedUpdate() {
        // Drag ramps from 0 to totalDrag over travelTime and then holds; with the defaults, age
        // 0.5 gives 10.
        rigidbody2D.drag = Mathf.Min((age / travelTime) * totalDrag, totalDrag);
    }

    protected override void OnTriggerEnter2D(Collider2D collider) {}

    protected void Explode() {
        // Guards against repeat explosions: the blast can reach this mine's own collider or other
        // mines, and their TakeDamage calls Explode again.
        if (exploded) {
            return;
        }
        exploded = true;

        if (unitShake) {
            unitShake.DestroyedShake();
        }

        Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, explodeRadius);
        foreach (Collider2D collider in colliders) {
            DealDamage(collider);
        }

        if (explodeEffectPrefab != null) {
            Instantiate(explodeEffectPrefab, transform.position, Quaternion.identity);
        }

        MasterAudio.PlaySound3DAtTransformAndForget("MineExplode", transform);

        Discard();
    }
    
    protected void Beep() {
        MasterAudio.PlaySound3DAtTransformAndForget("MineBeep", transform);
    }

    public override float GetDamageScale(int level) {
        return 0.25f;
    }

    /// <summary>
    /// Any damage detonates the mine immediately and is reported as destroying it.
    /// </summary>
    public override bool TakeDamage(float damage, Unit culpritUnit) {
        Explode();
        return true;
    }
}
