/*
 * Pooled projectile. OnEnable resets age and health, parents it under gameplay entities and, when
 * an origin unit is set, gives it the origin's point velocity plus muzzle speed along its up axis.
 * Update flashes it after damage, fades sprites and particles over the last fadeTime seconds of
 * its lifespan, and returns it to the pool at the end. Trigger hits go through DealDamage, which
 * skips same-ship projectiles, rolls evade, crit and stun bonuses, damages any IDestructible,
 * shows a blip and releases non-piercing shots. It is itself IDestructible, so other shots can
 * destroy it.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Linq;

public class Projectile : MonoBehaviour, IDestructible {
    public float baseLifespan = 1;
    public float incrementalLifespan = 1;
    public float velocity = 50;
    public float damageFactor = 0.25f;
    public float fadeTime = 0.25f;
    public bool parentUnderGameplayEntities = true;
    public bool piercing;
    public GameObject impactPrefab;
    public GameObject destroyedEffectPrefab;
    public Sprite[] variantSprites;
    public bool canBeDamagedBySameShip;
	/// <summary>
	/// Hidden multipliers applied to muzzle velocity in OnEnable and to lifespan in GetLifespan;
	/// the default of 1 leaves the base values unchanged.
	/// </summary>
	[HideInInspector]
	public float velocityMultiplier = 1;
	[HideInInspector]
	public float lifespanMultiplier = 1;

    protected int level;
    public int Level {
        get {
            return level;
        }
        // Clamps the level to levelCount, then derives damage, damage scale and the sprite variant
        // from the level group; with fewer variant sprites than groups, the sprite is left as it
        // is.
        set {
            level = Mathf.Min(value, Global.Instance.levelCount);
            damage = GetDamage(level);
            DamageScale = GetDamageScale(level);
            int group = GetLevelGroup(level);
            if (variantSprites.Length > group) {
                SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
                spriteRenderer.sprite = variantSprites[group];
            }
        }
    }
    protected float damage;
    protected float age;
    protected Unit origin;
    public Unit Origin {
        get {
            return origin;
        }
        set {
            origin = value;
        }
    }
    public float Health {
        get;
        protected set;
    }
    public float DamageScale {
        get;
        set;
    }
    protected bool originIsPlayer;
    protected int originLauncherCount;
    protected List<SpriteRenderer> spriteRenderers;
    protected ParticleSystem[] particleSystems;
    protected float damageEffectTimer;
    protected Material defaultMaterial;

    /// <summary>
    /// Lifespan grows by incrementalLifespan per level group; e.g. level 7 is group 2, so with the
    /// defaults (1 + 2 * 1) * 1 = 3 seconds.
    /// </summary>
    public virtual float GetLifespan(int level) {
        return (baseLifespan + GetLevelGroup(level) * incrementalLifespan) * lifespanMultiplier;
    }

    public virtual float GetLifespan() {
        return GetLifespan(Level);
    }

    /// <summary>
    /// Damage multiplies by 8 per level group: level 4 (group 1) gives 8 * 0.25 = 2, level 6 (group
    /// 2) gives 64 * 0.25 = 16.
    /// </summary>
    public virtual float GetDamage(int level) {
        return Mathf.Pow(8, GetLevelGroup(level)) * damageFactor;
    }

    /// <summary>
    /// Zero makes TakeDamage ignore every hit, so a plain projectile cannot be shot down unless a
    /// subclass returns a positive scale.
    /// </summary>
    public virtual float GetDamageScale(int level) {
        return 0;
    }

    /// <summary>
    /// Integer division: levels 0-2 are group 0, 3-5 are group 1, and so on.
    /// </summary>
    private int GetLevelGroup(int level) {
        return level / 3;
    }

    protected virtual void Awake() {
        // The prefab's own material is cached so the fade can switch back to it from the shared
        // unit color material.
        defaultMaterial = GetComponent<SpriteRenderer>().material;
        particleSystems = GetComponentsInChildren<ParticleSystem>();
    }

    /// <summary>
    /// Runs each time the object is enabled from the pool, so every per-shot value is reset here
    /// rather than in Awake.
    /// </summary>
    protected virtual void OnEnable() {
        age = 0;
        Health = 1;
        if (parentUnderGameplayEntities) {
            transform.parent = Global.Instance.GameplayEntities.transform;
        }
        if (origin) {
            // Starting velocity inherits the origin ship's velocity at the origin unit's position,
            // including the spin of the ship, and then adds muzzle speed along the projectile's up
            // axis.
            rigidbody2D.velocity = origin.Cluster.rigidbody2D.GetPointVelocity(origin.transform.position);
            rigidbody2D.velocity += (Vector2) transform.up * (velocity * velocityMultiplier);

            originIsPlayer = origin.IsPlayerShipUnit();
            if (originIsPlayer) {
                // Stored so that DealDamage can divide the crit and stun chances by the player
                // ship's launcher count.
                originLauncherCount = origin.Cluster.GetLauncherCount();
            }
        }

        // Renderers with a DoNotColor component keep their material; the rest take the shared unit
        // color material and are the ones tinted and faded.
        spriteRenderers = GetComponentsInChildren<SpriteRenderer>()
                .Where(item => item.GetComponent<DoNotColor>() == null)
                .ToList();
        foreach (SpriteRenderer spriteRenderer in spriteRenderers) {
            spriteRenderer.material = Global.Instance.unitColorMaterial;
        }
    }

    protected virtual void Update() {
        // For 0.1 s after a hit the sprites are set to transparent white, giving a flash, and to
        // white otherwise; this runs before the fade step, which then sets only the alpha.
        if (damageEffectTimer > 0) {
            damageEffectTimer -= Time.deltaTime;
            SetColor(new Color(1, 1, 1, 0));
        } else {
            SetColor(Color.white);
        }

        age += Time.deltaTime;

        float lifespan = GetLifespan();
        // Fade window: with lifespan 3 and fadeTime 0.25, ages 2.75 to 3 fade out; e.g. age 2.9
        // gives alpha 0.1 / 0.25 = 0.4.
        if (age < lifespan && age >= lifespan - fadeTime) {
            float alpha = Mathf.Min((lifespan - age) / fadeTime, 1);
            foreach (SpriteRenderer spriteRenderer in spriteRenderers) {
                spriteRenderer.material = defaultMaterial;
                spriteRenderer.color = new Color(spriteRenderer.color.r, spriteRenderer.color.g,
                        spriteRenderer.color.b, alpha);
            }

            foreach (ParticleSystem particleSystem in particleSystems) {
                // Particles are copied out, given the same alpha and written back; only the count
                // that GetParticles returns is written.
                ParticleSystem.Particle[] particles = new ParticleSystem.Particle[particleSystem.particleCount];

                int count = particleSystem.GetParticles(particles);
                for (int i = 0; i < count; i++) {
                    particles[i].color = new Color32(particles[i].color.r, particles[i].color.g,
                        particles[i].color.b, (byte) (alpha * 255));
                }
                particleSystem.SetParticles(particles, count);
            }
        } else if (age >= lifespan) {
            Discard();
        }
    }

    protected virtual void OnTriggerEnter2D(Collider2D collider) {
        DealDamage(collider);
    }

    protected virtual void DealDamage(Collider2D collider) {
        // Don't damage the thing that spawned us
        Projectile colliderProjectile = collider.GetComponent<Projectile>();
        // A hit on another projectile from the same cluster is ignored unless that projectile sets
        // canBeDamagedBySameShip.
        if (colliderProjectile && colliderProjectile.Origin && origin &&
                origin.Cluster == colliderProjectile.Origin.Cluster &&
                !colliderProjectile.canBeDamagedBySameShip) {
            return;
        }

        // If AI ship hits player (not environment).
        Unit unit = collider.GetComponent<Unit>();
        bool targetIsPlayer = unit && unit.IsPlayerShipUnit();

        bool evade = false;
        // Evade applies only to non-player shots hitting player units; Random.value lies in [0,
        // 1], so a missChance of 0.2 evades about one hit in five.
        if (!originIsPlayer && targetIsPlayer && BonusManager.Instance.missChance > 0 &&
            Random.value <= BonusManager.Instance.missChance
        ) {
            evade = true;
        }

        // Determine damage based on bonus
        float damage = this.damage;
        bool crit = false;
        if (originIsPlayer) {
            float critChance = BonusManager.Instance.critChance;
            if (originLauncherCount > 0) {
                // Example: critChance 0.3 on a ship with 3 launchers becomes 0.1 per hit.
                critChance /= originLauncherCount;
            }

            if (Random.value <= critChance) {
                damage *= BonusManager.Instance.critAmount;
                crit = true;
            }
        }

        bool destroyed = false;
        // An evaded hit skips damage but still shows the blip, spawns the impact and discards a
        // non-piercing shot.
        if (!evade) {
            IDestructible collideeDestructible
                    = collider.GetComponent(typeof(IDestructible)) as IDestructible;
            // A collider that is not IDestructible, or that refuses this origin, ends processing
            // with no impact, blip or discard, so the projectile flies on.
            if (collideeDestructible != null && collideeDestructible.IsDamageableBy(origin)) {
                destroyed = collideeDestructible.TakeDamage(damage, origin);
            } else {
                return;
            }
        }

        // Determine stun based on bonus
        bool stun = false;
        // A stun can follow only a destroying hit by a player shot on a non-Heart unit that is not
        // the player's, and only when that unit's cluster is an AIShip.
        if (destroyed && originIsPlayer && !targetIsPlayer && !(unit is Heart)) {
            float stunChance = BonusManager.Instance.stunChance;
            if (originLauncherCount > 0) {
                stunChance /= originLauncherCount;
            }

            if (Random.value <= stunChance && unit) {
                AIShip aiShip = unit.Cluster as AIShip;
                if (aiShip) {
                    aiShip.Stun(BonusManager.Instance.stunDuration);
                    stun = true;
                }
            }
        }

        // Notify with a blip
        if (evade || crit || stun) {
            Blip blip = Instantiate(Global.Instance.refs.blipPrefab) as Blip;
            blip.at = transform.position;
            blip.autoHide = true;
            blip.autoHideTime = 1;

            // Each blip gets one label, chosen in priority order: EVADE, then CRIT, then STUN.
            if (evade) {
                blip.label = "EVADE";
            } else if (crit) {
                blip.label = "CRIT";
            } else if (stun) {
                blip.label = "STUN";
            }
        }

        if (impactPrefab != null) {
            Instantiate(impactPrefab, transform.position, Quaternion.identity);
        }

        // Piercing projectiles survive the hit and keep colliding until their lifespan ends.
        if (!piercing) {
            Discard();
        }
    }

    /// <summary>
    /// Releases the object to the pool instead of destroying it; OnEnable reinitializes it when it
    /// is enabled again.
    /// </summary>
    protected virtual void Discard() {
        ObjectPoolManager.Instance.Release(gameObject);
    }

    protected void SetColor(Color color) {
        foreach (SpriteRenderer spriteRenderer in spriteRenderers) {
            spriteRenderer.color = color;
        }
    }

    /// <summary>
    /// Accepts damage from any unit, including units on its own ship.
    /// </summary>
    public bool IsDamageableBy(Unit culpritUnit) {
        return true;
    }

    /// <summary>
    /// Health starts at 1 and loses damage / DamageScale per hit; e.g. damage 0.1 at scale 0.25
    /// removes 0.4, so the third such hit destroys it. Returns true only for the destroying hit.
    /// </summary>
    public virtual bool TakeDamage(float damage, Unit culpritUnit) {
        if (DamageScale <= 0) {
            return false;
        }

        Health = Mathf.Max(0, Health - damage / DamageScale);
        damageEffectTimer = 0.1f;

        // Approximately also treats a tiny positive remainder left by float subtraction as
        // destroyed.
        bool destroyed = Health <= 0 || Mathf.Approximately(Health, 0);
        if (destroyed) {
            if (destroyedEffectPrefab) {
                Instantiate(destroyedEffectPrefab, transform.position, Quaternion.identity);
            }
            Discard();
        }

        return destroyed;
    }
}
