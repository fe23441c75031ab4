/*
 * Drives a single steerable thruster. OnAttach maps six keys to target angles and rotates them by
 * the attach direction. Update averages the angles of held keys that lie within ±maxRotate·π,
 * turns the pivot gradually toward that average, and toggles effects and animator triggers.
 * FixedUpdate pushes the cluster's rigidbody along the pivot's down direction at this unit's
 * position while firing.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThrusterUni : Unit
{
	public Transform pivot;
	public Transform effectPosition;
	public GameObject thrusterEffectPrefab;

	public float baseForce = 20.0f;
	public float incrementalForce = 5.0f;
	public float rotateSpeed = 5.0f;
	/// <summary>
	/// With 0.75, only key angles strictly between -0.75π and 0.75π can fire.
	/// </summary>
	public float maxRotate = 0.75f; // % of PI
	
	float force;
	
	bool fire;

	ParticleSystem[] particleSystems;
	TrailRenderer trailRenderer;

	/// <summary>
	/// Current pivot angle in radians, where 0 means (sin 0, cos 0) = (0, 1), the local up.
	/// </summary>
	float angle;

	List<KeyCode> binds = new List<KeyCode>();
	/// <summary>
	/// Parallel to binds by index: angles[i] is the target for binds[i].
	/// </summary>
	List<float> angles = new List<float>();

	public override Unit.UnitType GetUnitType()
	{
		return Unit.UnitType.Thruster;
	}

	protected override void Awake()
	{
		base.Awake();

		GameObject effectInstance = Instantiate(thrusterEffectPrefab) as GameObject;
		effectInstance.transform.parent = effectPosition;
		effectInstance.transform.localPosition = Vector3.zero;
		effectInstance.transform.localRotation = Quaternion.identity;

		particleSystems = effectPosition.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem system in particleSystems)
		{
			system.enableEmission = false;
		}
		trailRenderer = effectPosition.GetComponentInChildren<TrailRenderer>();
	}

	protected override void Update()
	{
		base.Update();

		if (cluster == null)
		{
			return;
		}

		int intersectCount = 0;
		float newAngle = 0.0f;
		
		for (int i = 0; i < binds.Count; ++i)
		{
			var bind = binds[i];
			// Out-of-range keys are ignored; facing up, W maps to π and never fires with maxRotate
			// 0.75.
			var intersects = angles[i] > -Mathf.PI * maxRotate && angles[i] < Mathf.PI * maxRotate;
			if (cluster.keys[bind] && intersects )
			{
				intersectCount++;
				newAngle += angles[i];
			}
		}

		var oldFire = fire;
		
		if (intersectCount > 0)
		{
			// Held angles are averaged: facing up, S (0) plus Q (π/2) gives π/4.
			newAngle /= (float)intersectCount;
			fire = true;
		}
		else
		{
			// With no valid key, newAngle stays 0, so the pivot eases back to its rest angle.
			fire = false;
		}

		if (oldFire != fire)
		{
			if (fire)
			{
				animator.ResetTrigger("CloseWings");
				animator.SetTrigger("OpenWings");
			}
			else
			{
				animator.ResetTrigger("OpenWings");
				animator.SetTrigger("CloseWings");
			}
		}

		// Steps by rotateSpeed·deltaTime, clamped so it never overshoots; 5 × 0.02 gives 0.1 rad
		// per frame.
		if (angle < newAngle)
		{
			angle = Mathf.Min(angle + Time.deltaTime * rotateSpeed, newAngle);
		}
		else
		{
			angle = Mathf.Max(angle - Time.deltaTime * rotateSpeed, newAngle);
		}

		float x = Mathf.Sin(angle);
		float y = Mathf.Cos(angle);
		var forceVector = new Vector2(x, y);
		
		// Rotates the pivot in the XY plane so that its up axis points along forceVector.
		pivot.localRotation = Quaternion.LookRotation(Vector3.forward, forceVector);
		
		foreach (ParticleSystem system in particleSystems)
		{
			system.enableEmission = fire;
		}
		if (trailRenderer)
		{
			trailRenderer.enabled = fire;
		}
	}
	
	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		if (fire)
		{
			if (cluster != null)
			{
				var rb = cluster.rigidbody2D;
				var point = (Vector2)transform.position;
				// Pushes opposite the pivot's up, with magnitude force.
				var forceVector = (Vector2)(-pivot.transform.up * force);
				rb.AddForceAtPosition(forceVector, point);
			}
		}
	}
	
	protected override void OnAttach()
	{
		IntVector2 anchor = gridPoints[anchorX, 0];

		binds.Clear();
		binds.Add(KeyCode.W);
		binds.Add(KeyCode.S);
		binds.Add(KeyCode.A);
		binds.Add(KeyCode.D);
		binds.Add(KeyCode.Q);
		binds.Add(KeyCode.E);

		angles.Clear();
		angles.Add(Mathf.PI);
		angles.Add(0.0f);
		// Atan2(x, y) measures from +y toward +x, matching the (sin, cos) convention in Update. A
		// and D sit a quarter turn on either side of it: anchor (1, 0) gives π/2, so A is π and D
		// is 0.
		var anchorAngle = Mathf.Atan2((float)anchor.x, (float)anchor.y);
		angles.Add(anchorAngle + Mathf.PI / 2.0f);
		angles.Add(anchorAngle - Mathf.PI / 2.0f);
		angles.Add(Mathf.PI / 2.0f);
		angles.Add(-Mathf.PI / 2.0f);

		// This local variable shadows the angle field and holds only the attach-direction offset.
		float angle = 0.0f;
		if (clusterDirection == IntVector2.up)
		{
			angle = 0.0f;
		}
		else if (clusterDirection == IntVector2.down)
		{
			angle = Mathf.PI;
		}
		else if (clusterDirection == IntVector2.left)
		{
			angle = Mathf.PI / 2.0f;
		}
		else if (clusterDirection == IntVector2.right)
		{
			angle = -Mathf.PI / 2.0f;
		}
		for (int i = 0; i < angles.Count; ++i)
		{
			// the unit is attached with a direction
			// so we shift all of its input possibilities by that 
			// and then wrap them to within 360 degrees (2pi rads)
			angles[i] += angle;
			// Wraps into [-π, π]; for example π/2 + π = 3π/2 becomes -π/2.
			while (angles[i] > Mathf.PI)
			{
				angles[i] -= Mathf.PI * 2.0f;
			}
			while (angles[i] < -Mathf.PI)
			{
				angles[i] += Mathf.PI * 2.0f;
			}
		}
	}

	protected override void ConfigureFromLevel()
	{
		base.ConfigureFromLevel();
		
		force = baseForce + Level * incrementalForce;
		// Mass is Level + 1, the same as the twin thruster.
		mass = (float)Level + 1;
	}
}
