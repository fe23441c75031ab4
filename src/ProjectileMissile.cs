/*
 * Homing missile. Each physics step it turns toward the target by up to turnRate radians per
 * second, thrusts with a force that grows with age, and sets its drag from its age. Its damage
 * scale is fixed at 0.25; when it is destroyed it plays a sound, and a kill by the player ship
 * also notifies Global.
 */
using UnityEngine;

public class ProjectileMissile : Projectile {
    public float turnRate = 5f;

    [HideInInspector]
    public GameObject target;

    public override float GetDamageScale(int level) {
        return 0.25f;
    }

    protected virtual void FixedUpdate() {
        if (target != null) {
            float toRotate = turnRate * Time.deltaTime;
            Vector3 between = target.transform.position - transform.position;
            // RotateTowards with zero magnitude change only alters direction; LookRotation about
            // the forward axis turns it into a 2D rotation whose up points further toward the
            // target.
            Vector3 rotateTo = Vector3.RotateTowards(transform.up, between, toRotate, 0);
            transform.rotation = Quaternion.LookRotation(Vector3.forward, rotateTo);
        }

        UpdateDrag();
        // Thrust rises linearly from 0 at launch to velocity at the end of the lifespan.
        rigidbody2D.AddForce(transform.up * velocity * age / GetLifespan());
    }

    protected virtual void UpdateDrag() {
        // The base falls from 1 to 0.25 over the lifespan; e.g. halfway it is 1 - 0.5 * 0.75 =
        // 0.625, raised to deltaTime * 2.
        rigidbody2D.drag = Mathf.Pow(1 - age / GetLifespan() * 0.75f, Time.deltaTime * 2);
    }

    public override bool TakeDamage(float damage, Unit culpritUnit) {
        bool destroyed = base.TakeDamage(damage, culpritUnit);
        if (destroyed) {
            MasterAudio.PlaySound3DAtTransformAndForget("MissileDestroyed", transform);

            if (culpritUnit != null && culpritUnit.Cluster == Global.Instance.playerShip) {
                Global.Instance.MissileWasDestroyed();
            }
        }
        return destroyed;
    }
}
