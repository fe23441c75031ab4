/*
 * Large missile that ignores projectiles and its own ship's shields. On any other contact it
 * applies base damage to every collider within explodeRadius of the struck collider and spawns an
 * explosion effect there. Its drag is fixed at 1, and its damage scale doubles with each level.
 */
using UnityEngine;


public class ProjectileMissileMega : ProjectileMissile {
    public GameObject explodeEffectPrefab;
    public float explodeRadius;

    public override float GetDamageScale(int level) {
        // Example: level 3 gives 2^3 * 0.5 = 4, so 4 damage empties its health of 1.
        return Mathf.Pow(2, level) * 0.5f;
    }

    protected override void UpdateDrag() {
        rigidbody2D.drag = 1;
    }

    protected override void DealDamage(Collider2D collider) {
        Projectile projectile = collider.GetComponent<Projectile>();
        if (projectile) {
            return;
        }

        Shield shield = collider.GetComponent<Shield>();
        if (shield) {
            Unit parentUnit = shield.GetParentUnit();
            if (parentUnit.Cluster == origin.Cluster) {
                return;
            }
        }

        Collider2D[] colliders = Physics2D.OverlapCircleAll(collider.transform.position, explodeRadius);
        foreach (Collider2D otherCollider in colliders) {
            // A base call may discard this missile when it is not piercing; the loop still runs
            // over the remaining colliders.
            base.DealDamage(otherCollider);
        }

        if (explodeEffectPrefab != null) {
            Instantiate(explodeEffectPrefab, collider.transform.position, Quaternion.identity);
        }
    }
}
