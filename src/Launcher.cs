/*
 * Fires pooled projectiles from one or more muzzles whenever the owning cluster holds Space and
 * TryActivate succeeds, and counts the cooldown back down each frame. Start asks CreateMuzzles for
 * the muzzle and sight arrays, and subclasses override it to change the muzzle count. Start then
 * fills every sight slot with a hidden weapon-sight object under its muzzle. Sight length follows
 * GetRange, so level configuration refreshes it. Sights are shown only on player ships that hold
 * the laser-sight bonus. Subclasses hook in through Launch, PlayLaunchAnim, PlayLaunchSound and
 * OnCooldown.
 */
using UnityEngine;

public class Launcher : Unit
{
    public Projectile projectilePrefab;
    /// <summary>
    /// Total spread in degrees. Each shot is turned by a random angle inside it, centred on the
    /// muzzle direction; zero means no spread.
    /// </summary>
    public float projectileAccuracyArc;

    /// <summary>
    /// Seconds an AI ship is kept from moving after this launcher fires; zero or less adds no hold.
    /// </summary>
    public float shipMovementDelay;
    
    protected Transform[] muzzles;
    protected GameObject[] sights;

    protected float projectileSpeedMultiplier = 1;
    [HideInInspector]
    public float projectileLifespanMultiplier = 1;

    /// <summary>
    /// When false, EnableSight, Start and ConfigureFromLevel leave the sights alone.
    /// </summary>
    protected bool sightAllowed = true;


    #region Unit implementation

    public override UnitType GetUnitType()
    {
        return UnitType.Launcher;
    }

    #endregion


    public void EnableSight(bool enable)
    {
        if (sightAllowed)
        {
            if (sights != null)
                foreach (GameObject sight in sights)
                    sight.SetActive(enable);
        }
    }

    protected override void Start()
    {
        base.Start();

        CreateMuzzles();

        if (sightAllowed)
        {
            for (int i = 0; i < muzzles.Length; i++ )
            {
                Transform muzzle = muzzles[i];

                GameObject newChild = Instantiate(Global.Instance.refs.weaponSightPrefab) as GameObject;
                newChild.transform.parent = muzzle;
                newChild.transform.localPosition = Vector3.zero;
                newChild.transform.localRotation = Quaternion.identity;
                newChild.SetActive(false);

                // Relies on CreateMuzzles sizing sights to the same length as muzzles.
                sights[i] = newChild;
            }

            RefreshSightLength();
        }
    }

    /// <summary>
    /// Overrides must allocate sights with one slot per muzzle, because Start indexes both arrays
    /// with the same loop counter.
    /// </summary>
    protected virtual void CreateMuzzles()
    {
        muzzles = new Transform[1];
        muzzles[0] = transform.FindChild("Muzzle0");

        sights = new GameObject[1];
    }

    protected override void Update()
    {
        base.Update();

        if (cluster == null)
            return;

        if (cooldown > 0)
        {
            cooldown -= Time.deltaTime;

            // The cooldown is clamped to zero, and OnCooldown runs once, on the frame the
            // countdown crosses zero.
            if (cooldown <= 0)
            {
                cooldown = 0;
                OnCooldown();
            }
        }

        // TryActivate is evaluated only while Space is held, because && short-circuits.
        if (cluster.keys[KeyCode.Space] && TryActivate())
            Launch();
    }

    protected virtual void Launch()
    {
        foreach (Transform muzzle in muzzles)
        {
            Quaternion muzzleRotation = muzzle.rotation;

            if (projectileAccuracyArc != 0)
            {
                // Example: an arc of 10 gives arcDegree = -5 + Random.value * 10, so the turn is
                // anywhere from -5 to 5 degrees about the local z axis.
                float arcDegree = -projectileAccuracyArc / 2 + Random.value * projectileAccuracyArc;
                muzzleRotation *= Quaternion.Euler(0, 0, arcDegree);
            }


            // Each muzzle gets its own projectile and its own random spread. The launch sound also
            // plays once per muzzle, while the animation and the movement delay below run once per
            // shot.
            Projectile projectile = ObjectPoolManager.Instance.GetObject<Projectile>(projectilePrefab, muzzle.position, muzzleRotation);
            projectile.Origin = this;
            projectile.Level = Level;
            projectile.velocityMultiplier = projectileSpeedMultiplier;
            projectile.lifespanMultiplier = projectileLifespanMultiplier;
            projectile.gameObject.SetActive(true);

            PlayLaunchSound();
        }

        PlayLaunchAnim();

        DelayShipMovement();
    }

    protected virtual void PlayLaunchAnim()
    {
        if (animator)
            animator.SetTrigger("Recoil");
    }

    protected virtual void PlayLaunchSound()
    {
        if (Ship)
            Ship.PlayLaserSound(Level);
    }

    protected void DelayShipMovement()
    {
        if (shipMovementDelay > 0)
        {
            AIShip aiShip = Cluster as AIShip;
            // Only AI-driven clusters are held. Max keeps any longer hold already in place, so an
            // existing 0.5 s delay is not cut to 0.3 s.
            if (aiShip)
                aiShip.movementDelay = Mathf.Max(aiShip.movementDelay, shipMovementDelay);
        }
    }

    /// <summary>
    /// Hook for subclasses, called from Update once the cooldown reaches zero.
    /// </summary>
    protected virtual void OnCooldown()
    {

    }


    protected override void ConfigureFromLevel()
    {
        base.ConfigureFromLevel();

        if (sightAllowed)
            RefreshSightLength();
    }

    public override string GetDescription()
    {
        return base.GetDescription() + "\nDamage " + projectilePrefab.GetDamage(Level) +
            "\nCooldown " + cooldownTime;
    }

    #region Weapon Sight

    protected override void OnAttach()
    {
        base.OnAttach();

        // Sights appear only for player ship units while the laser-sight bonus is active.
        if (IsPlayerShipUnit() && sightAllowed && BonusManager.Instance.laserSights)
            EnableSight(true);
    }

    protected override void OnDetach()
    {
        base.OnDetach();

        if (IsPlayerShipUnit() && sightAllowed && BonusManager.Instance.laserSights)
            EnableSight(false);
    }

    protected virtual void RefreshSightLength()
    {
        if (sights != null)
            foreach (GameObject sight in sights)
            {
                SpriteRenderer sprite = sight.GetComponent<SpriteRenderer>();
                // Scales each sight along y so its sprite height matches the range: a 4-unit
                // sprite with range 40 gets a y scale of 10. The x and z scales copy this
                // launcher's own local scale.
                float laserLength = sprite.sprite.bounds.size.y;
                float range = GetRange();
                float newYScale = range / laserLength;
                sight.transform.localScale = new Vector3(transform.localScale.x,
                                                          newYScale,
                                                          transform.localScale.z);
            }
    }

    public override float GetRange()
    {
        // Range is the distance covered over the projectile's life. A lifespan of 2 and a velocity
        // of 10 with a speed multiplier of 2 give 40 units.
        float lifespan = projectilePrefab.GetLifespan(Level) * projectileLifespanMultiplier;
        float speed = projectilePrefab.velocity * projectileSpeedMultiplier;
        float range = speed * lifespan;
        return range;
    }

    #endregion


    public override bool HasWeapons()
    {
        return true;
    }

    public int GetMuzzleCount()
    {
        // Valid only after Start has run CreateMuzzles.
        return muzzles.Length;
    }
}
