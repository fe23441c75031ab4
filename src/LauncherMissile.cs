/*
 * Fires missiles that are given a target at launch. A player ship's launcher asks Global for an
 * enemy within range; any other launcher aims at the player ship when Global says it is a valid
 * target. Awake fetches the ready and fired particle systems from named children, and OnCooldown
 * plays the ready effect. As in the mine launcher, the Loading animator flag is raised near the
 * end of each cooldown. Effects and the launch sound run only while the renderer is visible.
 */
using UnityEngine;

public class LauncherMissile : Launcher
{
    public AnimationClip loadAnimation;

    public float range = 14400;

    private ParticleSystem readyEffect;
	private ParticleSystem firedEffect;


    #region MonoBehaviour

	protected override void Awake()
	{
		base.Awake();

		// Requires child objects named MissileReady and MissileFired that carry particle systems.
		readyEffect = transform.FindChild("MissileReady").GetComponent<ParticleSystem>();
		firedEffect = transform.FindChild("MissileFired").GetComponent<ParticleSystem>();
	}

    protected override void Start()
    {
        base.Start();

        sightAllowed = false;
    }

	#endregion


    #region Unit implementation

    protected override void OnCooldown()
    {
        base.OnCooldown();

        if (renderer.isVisible)
            readyEffect.Play();
    }

    protected override void OnAttach()
    {
        base.OnAttach();

        if (IsPlayerShipUnit() && animator)
            animator.SetBool("Loading", true);
    }

    protected override void Update()
    {
        base.Update();

        if (animator && cooldown > 0 && cooldown <= loadAnimation.length && !animator.GetBool("Loading"))
            animator.SetBool("Loading", true);
    }

     #endregion

     #region Launcher implementation

    protected override void Launch()
    {
        // Each muzzle's rotation is used as is, with no accuracy spread.
        foreach (Transform muzzle in muzzles)
        {
            ProjectileMissile projectile = ObjectPoolManager.Instance.GetObject<ProjectileMissile>(projectilePrefab as ProjectileMissile,
                                                                                                   muzzle.position,
                                                                                                   muzzle.rotation);
            projectile.Origin = this;
            projectile.Level = Level;
            projectile.velocityMultiplier = projectileSpeedMultiplier;
            // Cleared before targeting, so a shot that finds no cluster flies without a target.
            projectile.target = null;

            projectile.gameObject.SetActive(true);

            if (renderer.isVisible)
            {
                firedEffect.Play();
                PlayLaunchSound();
            }

            Cluster trackedCluster = null;
            if (IsPlayerShipUnit())
                trackedCluster = Global.Instance.GetTargetEnemy(range, transform);
            else
			{
				Ship playerShip = Global.Instance.playerShip;
				if (playerShip && Global.Instance.IsValidTarget(range, transform, playerShip.transform))
					trackedCluster = playerShip;
			}

            if (trackedCluster)
                projectile.target = trackedCluster.gameObject;

            if (animator)
            {
                animator.SetTrigger("Fire");
                animator.SetBool("Loading", false);
            }
        }

        // Sets resetCooldown for the Unit base once all muzzles have fired; the burst launcher
        // clears it again between shots.
        resetCooldown = true;

        DelayShipMovement();
    }

    protected override void PlayLaunchSound()
    {
        if (Ship)
            Ship.PlayMissileSound(Level);
    }

    #endregion
}
