/*
 * A spinning blade that deals continuous damage to whatever its trigger collider touches. Damage
 * per second is damageBase raised to an exponent that grows with Level, scaled by the frame time.
 * Each FixedUpdate turns the hit effect off, and OnTriggerStay2D turns it back on while a
 * damageable contact lasts, which spins the blade at maximum speed. Once contact ends,
 * SlowRotation winds the speed down to the idle minimum, or to zero when detached or on a debris
 * cluster.
 */
using UnityEngine;
using System.Collections;

public class Melee : Unit
{
    public float damageBase;
    public int damageExponentMin;
    public int damageExponentStep;

    public Transform blade;
    public float rotationSpeedMin = 3;
    public float rotationSpeedMax = 10;
    public float rotationDeceleration = 0.1f;
    private float rotationSpeed;
    private float rotationSpeedTarget;

    private ParticleSystem[] hitEffects;
    /// <summary>
    /// Starts true so that the EnableHitEffect(false) call in Awake actually switches emission off.
    /// </summary>
    private bool hitEffectOn = true;
    
    #region MonoBehaviour

    protected override void Awake()
    {
        base.Awake();

        hitEffects = GetComponentsInChildren<ParticleSystem>();

        EnableHitEffect(false);
    }

    #endregion


    #region Unit implementation

    public override UnitType GetUnitType()
    {
        return UnitType.Launcher;
    }

    protected override void OnAttach()
    {
        base.OnAttach();

        // Assigns, then tests: the collider is a trigger only when attached to a non-debris
        // cluster, and only then does the blade idle at minimum speed.
        if (collider2D.isTrigger = !cluster.IsDebrisCluster())
        {
            StopCoroutine("SlowRotation");
            rotationSpeed = rotationSpeedMin;
        }
    }

    protected override void OnDetach()
    {
        base.OnDetach();

        // Once detached, the collider is solid and the blade spins down to zero.
        collider2D.isTrigger = false;

        rotationSpeedTarget = 0;
        StartCoroutine("SlowRotation");
    }

    protected override void FixedUpdate()
    {
        base.FixedUpdate();

        blade.transform.Rotate(0, 0, rotationSpeed);

        EnableHitEffect(false);
    }

    #endregion


    private void OnTriggerStay2D(Collider2D other)
    {
        IDestructible destructible = other.GetComponent(typeof(IDestructible)) as IDestructible;
        if (destructible != null && destructible.IsDamageableBy(this))
        {
            // Example: damageBase 2, exponent minimum 1, step 2 and Level 1 give 2^3 = 8 damage
            // per second.
            float damageExponent = damageExponentMin + (damageExponentStep * Level);
            float damage = Mathf.Pow(damageBase, damageExponent);

            bool destroyed = destructible.TakeDamage(damage * Time.deltaTime, this);

            // If the unit successfully damaged something, turn on its muzzle flare.
            EnableHitEffect(!destroyed);
            if (!destroyed)
            {
                if (Ship)
                    Ship.PlayMeleeSound(Level);
            }
        }
    }

    void OnTriggerExit2D(Collider2D other)
    {
        Unit hit = other.GetComponent<Unit>();
        // Only contact with a unit of another cluster ends the effect; colliders without a Unit
        // are ignored here.
        if (hit && hit.Cluster != cluster)
            EnableHitEffect(false);
    }

    private void EnableHitEffect(bool enable)
    {
        // Acts only when the state changes, so repeated calls each physics step do not restart the
        // coroutine.
        if (hitEffectOn != enable)
        {
            hitEffectOn = enable;

            foreach (ParticleSystem particle in hitEffects)
                particle.enableEmission = enable;

            if (enable)
            {
                // A coroutine can be stopped by name only if it was started by name, which is why
                // both starts use the string form.
                StopCoroutine("SlowRotation");
                rotationSpeed = rotationSpeedMax;
            }
            else
            {
                if (cluster && (!cluster.IsDebrisCluster()))
                {
                    rotationSpeedTarget = rotationSpeedMin;
                }
                else
                {
                    rotationSpeedTarget = 0;
                }
                StartCoroutine("SlowRotation");
            }
        }
    }

    IEnumerator SlowRotation()
    {
        // Steps down by rotationDeceleration each frame, then snaps to the target: going from 10
        // to 3 at 0.1 takes about 70 frames. If the speed is already at or below the target, it is
        // set straight to it.
        while (rotationSpeed > rotationSpeedTarget)
        {
            rotationSpeed -= rotationDeceleration;
            yield return null;
        }
        rotationSpeed = rotationSpeedTarget;
    }


    public override bool HasWeapons()
    {
        return true;
    }
}
