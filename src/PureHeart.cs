/*
 * A heart unit tuned so that same-level projectiles destroy it in a set number of hits. The count
 * moves from hitsStart at the first level group to hitsEnd at the last, with levels grouped in
 * threes. ConfigureFromLevel sets damageScale from that hit count and resets Health to 1.
 * EnableSight creates or destroys an optional weapon sight, which each frame is shown only while
 * CanLauncherFire allows the single muzzle.
 */
using UnityEngine;

public class PureHeart : Heart
{
    [Tooltip("Number of same-level projectile hits to destroy this unit at levels in the first level group")]
    public int hitsStart = 5;
    [Tooltip("Number of same-level projectile hits to destroy this unit at levels in the last level group")]
    public int hitsEnd = 2;

    private GameObject sight;

    #region Heart override

    protected override void CreateMuzzles()
    {
        base.CreateMuzzles();

        // Replaces whatever muzzles the base created with the single Muzzle0 that the sight and
        // the visibility check use.
        muzzles = new Transform[1];
        muzzles[0] = transform.FindChild("Muzzle0");
    }

    protected override void Update()
    {
        base.Update();

        RefreshSightVisibility();
    }

    protected override void ConfigureFromLevel()
    {
        base.ConfigureFromLevel();

        int levelGroup = Level / 3;
        int levelGroupMax = (Global.Instance.levelCount - 1) / 3;
        float levelGroupFraction = (float)levelGroup / levelGroupMax;

        float hitDiff = levelGroupFraction * Mathf.Abs(hitsStart - hitsEnd);
        // Example with levelCount 10, Level 6 and hits going from 5 to 2: group 2 of a maximum 3
        // gives a fraction of 0.67, a hitDiff of 2 and 3 required hits.
        int requiredHits = hitsStart > hitsEnd ? hitsStart - Mathf.RoundToInt(hitDiff) : hitsStart + Mathf.RoundToInt(hitDiff);

        // Level / 3 is integer division, so Level 6 gives 8^2 * 0.5 = 32, and damageScale becomes
        // 32 * 3 = 96.
        float dmgBase = Mathf.Pow(8, Level / 3) * 0.5f;
        damageScale = dmgBase * requiredHits;

        Health = 1f;

        RefreshSightLength();
    }

    #endregion


    #region Weapon Sight

    public void EnableSight(bool enable)
    {
        // Creating a sight only when none exists keeps repeated enables from stacking sights.
        if (enable && sight == null)
        {
            sight = Instantiate(Global.Instance.refs.weaponSightPrefab) as GameObject;
            sight.transform.parent = muzzles[0];
            sight.transform.localPosition = Vector3.zero;
            sight.transform.localRotation = Quaternion.identity;
            RefreshSightLength();
            RefreshSightVisibility();
        }

        if (!enable && sight != null)
        {
            Destroy(sight);
            sight = null;
        }
    }

    private void RefreshSightLength()
    {
        if (sight != null)
        {
            SpriteRenderer spriteRenderer = sight.GetComponent<SpriteRenderer>();
            float laserLength = spriteRenderer.sprite.bounds.size.y;
            // Range here uses the prefab's plain lifespan and velocity, with no multipliers.
            float lifespan = projectilePrefab.GetLifespan(Level);
            float speed = projectilePrefab.velocity;
            float range = speed * lifespan;
            float newYScale = range / laserLength;
            sight.transform.localScale = new Vector3(transform.localScale.x,
                                                      newYScale,
                                                      transform.localScale.z);
        }
    }

    private void RefreshSightVisibility()
    {
        if (sight != null)
        {
            sight.SetActive(CanLauncherFire(muzzles[0]));
        }
    }

    #endregion


    public override bool HasWeapons()
    {
        return true;
    }
}
