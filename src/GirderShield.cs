/*
 * A girder that carries a child Shield, sizes its collider and particles by level, turns it on
 * when attached to a non-debris cluster and turns it off on any detach.
 */
using UnityEngine;

public class GirderShield : Girder
{
	Shield shield;

	public float baseRadius = 1.5f;
	public float incrementalRadius = 0.5f;

	protected override void Awake()
	{
		shield = GetComponentInChildren<Shield>();
		base.Awake();
	}

	protected override void ConfigureFromLevel()
	{
		base.ConfigureFromLevel();

		mass = 5 + Level * 5;

		// For example, Level 2 gives radius 1.5 + 2 * 0.5 = 2.5 and a particle start size of 2.5 *
		// 2 * 1.5 = 7.5.
		float radius = baseRadius + Level * incrementalRadius;
		shield.GetComponent<CircleCollider2D>().radius = radius;
		shield.particleSystem.startSize = radius * 2 * 1.5f;
	}

	public override string GetDescription()
	{
		// Appends the shield's own description to the girder's.
		return base.GetDescription() + "\n" + shield.GetDescription();
	}

	protected override void OnAttach()
	{
		base.OnAttach();
		if (!Cluster.IsDebrisCluster())
		{
			shield.EnableShield(true);
		}
	}

	protected override void OnDetach()
	{
		base.OnDetach();
		shield.EnableShield(false);
	}
}
