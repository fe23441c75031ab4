/*
 * Proximity mine used as a spawn object. It stays frozen, with its animation stopped, until a
 * physical collision or any damage arms it; after that, the base mine timer, animation and
 * explosion run. Deactivate turns it into a dud that collisions no longer arm, though damage still
 * does.
 */
using UnityEngine;

public class ProjectileMineProximity : ProjectileMine, ISpawnObject {
    private bool triggered;
    private bool dud;

    protected override void Awake() {
        base.Awake();
        animator.speed = 0;
        // The mine's level is taken from the current stage when it is created.
        Level = Global.Instance.Stage;
    }

    protected override void Update() {
        if (triggered) {
            base.Update();
        }
    }

    private void OnCollisionEnter2D(Collision2D collision) {
        if (!triggered && !dud) {
            triggered = true;
        }
    }

    public override bool TakeDamage(float damage, Unit culpritUnit) {
        if (!triggered) {
            triggered = true;
        }
        return true;
    }

    public void Deactivate() {
        dud = true;
    }

    /// <summary>
    /// This public method hides the protected one rather than overriding it, so Explode and other
    /// base-class calls still release the mine to the pool.
    /// </summary>
    public void Discard() {
        Destroy(gameObject);
    }
}
