/*
 * Drives a two-nozzle thruster unit that pushes the cluster it is attached to. OnAttach builds a
 * key list for each nozzle. Update reads the cluster's key state through those lists, sets each
 * nozzle's effects to match, and sends animator triggers only when a nozzle starts or stops
 * firing. FixedUpdate then applies each firing nozzle's force, which ConfigureFromLevel derives
 * from Level, to the cluster's rigidbody at this unit's position. Awake must run before Update,
 * because it creates and caches the effect components that Update toggles.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThrusterTwin : Unit
{
	public Transform effectPositionLeft;
	public Transform effectPositionRight;
	public GameObject thrusterEffectPrefab;

	public float baseForce = 20.0f;
	public float incrementalForce = 5.0f;

	/// <summary>
	/// Set only in ConfigureFromLevel and stays 0 until then, so firing adds no force; with
	/// baseForce 20, incrementalForce 5 and Level 2 it becomes 30.
	/// </summary>
	float force;
	
	/// <summary>
	/// Written in Update and read in FixedUpdate, so the physics step uses the latest frame's
	/// input.
	/// </summary>
	bool fireLeft;
	bool fireRight;

	ParticleSystem[] particleSystemsLeft;
	ParticleSystem[] particleSystemsRight;
	TrailRenderer trailRendererLeft;
	TrailRenderer trailRendererRight;

	/// <summary>
	/// Rebuilt on each OnAttach; holding any one key in a list fires that side.
	/// </summary>
	List<KeyCode> bindsLeft = new List<KeyCode>();
	List<KeyCode> bindsRight = new List<KeyCode>();

	public override Unit.UnitType GetUnitType()
	{
		return Unit.UnitType.Thruster;
	}

	protected override void Awake()
	{
		base.Awake();

		// Parenting with zeroed local position and rotation puts each effect exactly on its
		// nozzle, so it follows the nozzle as it moves.
		GameObject effectInstanceLeft = Instantiate(thrusterEffectPrefab) as GameObject;
		effectInstanceLeft.transform.parent = effectPositionLeft;
		effectInstanceLeft.transform.localPosition = Vector3.zero;
		effectInstanceLeft.transform.localRotation = Quaternion.identity;

		GameObject effectInstanceRight = Instantiate(thrusterEffectPrefab) as GameObject;
		effectInstanceRight.transform.parent = effectPositionRight;
		effectInstanceRight.transform.localPosition = Vector3.zero;
		effectInstanceRight.transform.localRotation = Quaternion.identity;

		// Collects every particle system under the effect position, including the new instance;
		// emission starts off so the nozzles begin idle.
		particleSystemsLeft = effectPositionLeft.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem system in particleSystemsLeft)
		{
			system.enableEmission = false;
		}
		trailRendererLeft = effectPositionLeft.GetComponentInChildren<TrailRenderer>();
		
		particleSystemsRight = effectPositionRight.GetComponentsInChildren<ParticleSystem>();
		foreach (ParticleSystem system in particleSystemsRight)
		{
			system.enableEmission = false;
		}
		trailRendererRight = effectPositionRight.GetComponentInChildren<TrailRenderer>();
	}

	protected override void Update()
	{
		base.Update();

		// Without a cluster there are no keys to read, so firing state and effects keep their last
		// values.
		if (cluster == null)
		{
			return;
		}

		// The previous states let the animator triggers fire only on a change, not every frame.
		var oldFireLeft = fireLeft;
		var oldFireRight = fireRight;

		// Each side is cleared and then set if any of its bound keys is down.
		fireLeft = false;
		fireRight = false;
		foreach (KeyCode key in bindsLeft)
		{
			if (cluster.keys[key])
			{
				fireLeft = true;
			}
		}
		foreach (KeyCode key in bindsRight)
		{
			if (cluster.keys[key])
			{
				fireRight = true;
			}
		}

		UpdateThrusterEffect(true, fireLeft);
		UpdateThrusterEffect(false, fireRight);

		if (oldFireLeft != fireLeft)
		{
			if (fireLeft)
			{
				// Resetting the opposite trigger first keeps a still-pending trigger from a quick
				// toggle from playing after the new one.
				animator.ResetTrigger("CloseWingsLeft");
				animator.SetTrigger("OpenWingsLeft");
			}
			else
			{
				animator.ResetTrigger("OpenWingsLeft");
				animator.SetTrigger("CloseWingsLeft");
			}
		}

		if (oldFireRight != fireRight)
		{
			if (fireRight)
			{
				animator.ResetTrigger("CloseWingsRight");
				animator.SetTrigger("OpenWingsRight");
			}
			else
			{
				animator.ResetTrigger("OpenWingsRight");
				animator.SetTrigger("CloseWingsRight");
			}
		}
	}

	void UpdateThrusterEffect(bool left, bool enable)
	{
		ParticleSystem[] systems;
		TrailRenderer renderer;
		if (left)
		{
			systems = particleSystemsLeft;
			renderer = trailRendererLeft;
		}
		else
		{
			systems = particleSystemsRight;
			renderer = trailRendererRight;
		}

		foreach (ParticleSystem system in systems)
		{
			system.enableEmission = enable;
		}
		if (renderer)
		{
			renderer.enabled = enable;
		}
	}

	protected override void FixedUpdate()
	{
		base.FixedUpdate();

		// The left nozzle pushes along the unit's local right and the right nozzle along its local
		// left; applying force at the unit's position lets an off-centre unit turn the cluster.
		FireThruster(fireLeft, transform.right);
		FireThruster(fireRight, -transform.right);
	}

	void FireThruster(bool enable, Vector2 forceVector)
	{
		if (enable)
		{
			if (cluster != null)
			{
				var rb = cluster.rigidbody2D;
				var point = (Vector2)transform.position;
				// transform.right has unit length, so the applied magnitude equals force.
				forceVector *= force;
				rb.AddForceAtPosition(forceVector, point);
			}
		}
	}

	protected override void OnAttach()
	{
		// The sign of the anchor along the attach axis decides which turning key, if any, is added
		// to each side.
		IntVector2 anchor = gridPoints[anchorX, 0];

		bindsLeft.Clear();
		bindsRight.Clear();
		// Example: facing up with anchor.y = -1 gives left {E, A} and right {Q, D}; with anchor.y
		// = 0 each side gets only Q or E. A direction matching none of the four branches leaves
		// both lists empty, so the unit never fires.
		if (clusterDirection == IntVector2.up)
		{
			bindsLeft.Add(KeyCode.E);
			if (anchor.y < 0)
			{
				bindsLeft.Add(KeyCode.A);
			}
			else if (anchor.y > 0)
			{
				bindsLeft.Add(KeyCode.D);
			}
			bindsRight.Add(KeyCode.Q);
			if (anchor.y < 0)
			{
				bindsRight.Add(KeyCode.D);
			}
			else if (anchor.y > 0)
			{
				bindsRight.Add(KeyCode.A);
			}
		}
		else if (clusterDirection == IntVector2.down)
		{
			bindsLeft.Add(KeyCode.Q);
			if (anchor.y < 0)
			{
				bindsLeft.Add(KeyCode.D);
			}
			else if (anchor.y > 0)
			{
				bindsLeft.Add(KeyCode.A);
			}
			bindsRight.Add(KeyCode.E);
			if (anchor.y < 0)
			{
				bindsRight.Add(KeyCode.A);
			}
			else if (anchor.y > 0)
			{
				bindsRight.Add(KeyCode.D);
			}
		}
		else if (clusterDirection == IntVector2.right)
		{
			// Horizontal attach directions test anchor.x instead of anchor.y.
			bindsLeft.Add(KeyCode.S);
			if (anchor.x < 0)
			{
				bindsLeft.Add(KeyCode.A);
			}
			else if (anchor.x > 0)
			{
				bindsLeft.Add(KeyCode.D);
			}
			bindsRight.Add(KeyCode.W);
			if (anchor.x < 0)
			{
				bindsRight.Add(KeyCode.D);
			}
			else if (anchor.x > 0)
			{
				bindsRight.Add(KeyCode.A);
			}
		}
		else if (clusterDirection == IntVector2.left)
		{
			bindsLeft.Add(KeyCode.W);
			if (anchor.x < 0)
			{
				bindsLeft.Add(KeyCode.D);
			}
			else if (anchor.x > 0)
			{
				bindsLeft.Add(KeyCode.A);
			}
			bindsRight.Add(KeyCode.S);
			if (anchor.x < 0)
			{
				bindsRight.Add(KeyCode.A);
			}
			else if (anchor.x > 0)
			{
				bindsRight.Add(KeyCode.D);
			}
		}
	}

	protected override void ConfigureFromLevel()
	{
		base.ConfigureFromLevel();
		
		force = baseForce + Level * incrementalForce;
		// Mass grows with level: Level 0 gives 1, Level 2 gives 3.
		mass = (float)Level + 1;
	}
}
