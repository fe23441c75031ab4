using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A ship module. It sits on its cluster's grid: a width x length block of cells whose first row
/// (length index 0) touches the unit it hangs from, facing clusterDirection. Units form a tree:
/// the root sits at the cluster origin and every other unit hangs from one parent unit.
/// </summary>
public class Unit : MonoBehaviour, IDestructible
{
	public enum UnitType
	{
		Girder,
		Launcher,
		Thruster,
		Heart
	}

	[Tooltip("Stable name used by blueprints and the unit lookup")]
	public string serializedName;
	public string externalName;
	[Tooltip("Secondary units are not the first pick when enemies choose unit types")]
	public bool secondary;
	[Tooltip("Price of a unit at the current stage's level, used by chests and upgrades")]
	public float value = 1;
	[Tooltip("Cells across the attach direction")]
	public int width = 1;
	[Tooltip("Cells along the attach direction")]
	public int length = 1;
	public float mass = 1;
	public float cooldownTime = 1;
	public GameObject explosionPrefab;

	[HideInInspector]
	public bool warping;

	protected float damageScale = 1;
	protected float cooldown;
	protected bool resetCooldown;
	protected Animator animator;
	protected Cluster cluster;
	protected IntVector2[,] gridPoints;
	protected int anchorX;
	protected IntVector2 clusterDirection;

	private int level;
	private Unit parentUnit;
	private bool dying;
	private BoxCollider2D boxCollider;
	private UnitShake unitShake;
	private List<SpriteRenderer> spriteRenderers = new List<SpriteRenderer>();
	private bool colorMaterialSet;
	private float damageEffectTimer;
	private float invincibleTimer;
	private ParticleSystem healEffect;
	private float healEffectSize;
	private List<AttachPoint> attachPoints = new List<AttachPoint>();

	// The player's hands: the unit being dragged, the one whose description shows, and the
	// markers of the free attach points.
	private static Unit selectedUnit;
	private static Unit describedUnit;
	private static List<SpriteRenderer> pointSprites = new List<SpriteRenderer>();
	private static GameObject attractionEffect;

	/// <summary>
	/// Capped at 0..levelCount. Setting it reconfigures the unit and restores full health.
	/// </summary>
	public int Level
	{
		get { return level; }
		set
		{
			level = Mathf.Clamp(value, 0, Global.Instance.levelCount);
			ConfigureFromLevel();
			if (cluster)
			{
				cluster.UpdateMass();
			}
		}
	}

	/// <summary>
	/// Health runs from 1 (whole) to 0 (destroyed); damage is divided by DamageScale.
	/// </summary>
	public float Health { get; set; }
	public float DamageScale { get { return damageScale; } }
	public BoxCollider2D BoxCollider2D { get { return boxCollider; } }
	public Cluster Cluster { get { return cluster; } }
	public IntVector2[,] GridPoints { get { return gridPoints; } }
	protected Ship Ship { get { return cluster as Ship; } }

	protected virtual void Awake()
	{
		animator = GetComponent<Animator>();
		boxCollider = GetComponent<BoxCollider2D>();
		unitShake = GetComponent<UnitShake>();
		foreach (SpriteRenderer spriteRenderer in GetComponentsInChildren<SpriteRenderer>())
		{
			if (spriteRenderer.GetComponent<DoNotColor>() == null)
			{
				spriteRenderers.Add(spriteRenderer);
			}
		}
		Health = 1;
	}

	protected virtual void Start()
	{
	}

	/// <summary>
	/// Heart does not call this; it calls the three helpers itself.
	/// </summary>
	protected virtual void Update()
	{
		UpdateClickedUnit();
		UpdateColor();
		UpdateDamageEffect();

		// Missile launchers ask for the reload to count from the end of a launch or burst.
		if (resetCooldown)
		{
			cooldown = cooldownTime;
			resetCooldown = false;
		}
	}

	/// <summary>
	/// A dragged unit is pulled toward the mouse by a damped spring on its cluster.
	/// </summary>
	protected virtual void FixedUpdate()
	{
		if (selectedUnit != this || cluster == null)
		{
			return;
		}

		float totalMass = 0;
		foreach (Unit unit in cluster.GetUnits())
		{
			totalMass += unit.mass;
		}

		Rigidbody2D body = cluster.rigidbody2D;
		float force = Global.Instance.selectedUnitForce;
		Vector2 delta = (Vector2)(Global.Instance.mousePosition - transform.position);
		body.AddForce((delta * force - body.velocity * (2 * Mathf.Pow(force, 0.5f))) * totalMass);
		body.angularVelocity *= 0.9f;
	}

	protected virtual void OnDisable()
	{
		if (selectedUnit == this)
		{
			Release(false);
		}
	}

	void OnCollisionEnter2D(Collision2D collision)
	{
		Cluster other = collision.collider ? collision.collider.GetComponentInParent<Cluster>() : null;
		if (cluster && other && other != cluster)
		{
			cluster.OnCollide(other);
		}
	}


	#region Catalogue

	/// <summary>
	/// Sets (never scales) what subclasses build on: damage scale rises eightfold every three
	/// levels, like projectile damage, so a same-level unit takes the same number of hits.
	/// </summary>
	protected virtual void ConfigureFromLevel()
	{
		damageScale = Mathf.Pow(8, Level / 3);
		mass = Level + 1;
		Health = 1;
	}

	protected virtual bool IsColoredByLevel()
	{
		return false;
	}

	public virtual UnitType GetUnitType()
	{
		return UnitType.Heart;
	}

	public virtual string GetDescription()
	{
		return externalName + "\nLevel " + (Level + 1) + "\nHealth " + Mathf.CeilToInt(Health * 100) + "%";
	}

	public virtual bool HasWeapons()
	{
		return false;
	}

	public virtual float GetRange()
	{
		return 0;
	}

	public virtual bool IsPlayerUpgradable()
	{
		return true;
	}

	/// <summary>
	/// Price of going from level to level + 1; it doubles with each level.
	/// </summary>
	public int GetUpgradeCost(int level)
	{
		return Mathf.Max(1, Mathf.RoundToInt(value * Mathf.Pow(2, level + 1)));
	}

	public bool IsPlayerShipUnit()
	{
		return cluster != null && cluster == Global.Instance.playerShip;
	}

	public bool IsVisible()
	{
		foreach (SpriteRenderer spriteRenderer in spriteRenderers)
		{
			if (spriteRenderer && spriteRenderer.isVisible)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Polled while the fire key is held; true only when ready, and then the cooldown starts.
	/// The subclasses count the cooldown down.
	/// </summary>
	protected bool TryActivate()
	{
		if (cooldown > 0 || warping || cluster == null)
		{
			return false;
		}
		cooldown = cooldownTime;
		return true;
	}

	#endregion


	#region Creation and the grid

	/// <summary>
	/// Called on a prefab: a live copy at that level, taken from the pool when units are pooled.
	/// </summary>
	public Unit NewUnit(int level)
	{
		Unit unit;
		if (Global.Instance.poolUnits)
		{
			unit = ObjectPoolManager.Instance.GetObject(this);
			unit.gameObject.SetActive(true);
		}
		else
		{
			unit = Instantiate(this) as Unit;
		}

		// A pooled unit keeps the state of its last life.
		unit.cluster = null;
		unit.parentUnit = null;
		unit.dying = false;
		unit.warping = false;
		unit.cooldown = 0;
		unit.damageEffectTimer = 0;
		unit.invincibleTimer = 0;
		unit.Level = level;
		return unit;
	}

	/// <summary>
	/// Makes this unit the root of a new debris cluster, where it stands.
	/// </summary>
	public void NewDebris()
	{
		MoveTo(CreateDebris(), OriginAnchor(), IntVector2.up);
		parentUnit = null;
	}

	/// <summary>
	/// Seats this unit as the root of the cluster, centred on cell (0,0) and facing up.
	/// </summary>
	public void AddAtOrigin(Cluster target)
	{
		MoveTo(target, OriginAnchor(), IntVector2.up);
		parentUnit = null;
	}

	/// <summary>
	/// Attaches this unit, and what hangs from it, at the point. A debris cluster left empty is
	/// removed. Manual attaches are the player's: they are reported and felt.
	/// </summary>
	public void Attach(AttachPoint point, bool manual)
	{
		if (point == null || point.unit == null || point.unit.Cluster == null || !Fits(point))
		{
			// Nothing to attach to, e.g. a blueprint cell that could not be rebuilt.
			if (cluster == null)
			{
				NewDebris();
			}
			return;
		}

		Cluster old = cluster;
		Cluster target = point.unit.Cluster;
		MoveTo(target, point.gridPosition + point.direction, point.direction);
		parentUnit = point.unit;

		if (old && old != target && old.GetUnitCount() == 0)
		{
			Destroy(old.gameObject);
		}

		if (manual)
		{
			Global.Instance.OnManualUnitAttach(this);
			if (Global.Instance.refs.unitAttachedEffectPrefab)
			{
				Instantiate(Global.Instance.refs.unitAttachedEffectPrefab, transform.position, transform.rotation);
			}
			Global.Instance.ShakeCamera(Global.Instance.attachShakeAmount, Global.Instance.attachShakeTime);
		}
	}

	/// <summary>
	/// Breaks this unit, with what hangs from it, off its cluster as a new debris cluster that
	/// drifts away. A unit without a cluster gets one; a root stays where it is.
	/// </summary>
	public void Detach(bool silent)
	{
		if (cluster == null)
		{
			NewDebris();
			return;
		}
		if (parentUnit == null)
		{
			return;
		}

		Cluster old = cluster;
		Vector2 velocity = old.rigidbody2D.GetPointVelocity(transform.position);
		Vector2 away = transform.position - old.transform.position;
		away.Normalize();

		Cluster debris = CreateDebris();
		MoveTo(debris, OriginAnchor(), IntVector2.up);
		parentUnit = null;
		debris.rigidbody2D.velocity = velocity + away * Global.Instance.detachSpeed;

		if (!silent)
		{
			if (Global.Instance.refs.unitDetachedEffectPrefab)
			{
				Instantiate(Global.Instance.refs.unitDetachedEffectPrefab, transform.position, transform.rotation);
			}
			Global.Instance.ShakeCamera(Global.Instance.detachShakeAmount, Global.Instance.detachShakeTime);
		}
	}

	/// <summary>
	/// The side of this unit's cell facing direction, when another unit can hang there. Launchers
	/// and thrusters carry nothing.
	/// </summary>
	public AttachPoint GetAttachPoint(IntVector2 gridPosition, IntVector2 direction)
	{
		UnitType type = GetUnitType();
		if (cluster == null || gridPosition == null || direction == null ||
			type == UnitType.Launcher || type == UnitType.Thruster ||
			!Covers(gridPosition) || Covers(gridPosition + direction))
		{
			return null;
		}

		foreach (AttachPoint existing in attachPoints)
		{
			if (existing && existing.gridPosition == gridPosition && existing.direction == direction)
			{
				return existing;
			}
		}

		AttachPoint point = new GameObject("AttachPoint").AddComponent<AttachPoint>();
		point.unit = this;
		point.gridPosition = gridPosition;
		point.direction = direction;
		point.transform.parent = transform;
		point.transform.position = cluster.transform.TransformPoint(gridPosition.x + direction.x * 0.5f,
		                                                            gridPosition.y + direction.y * 0.5f, 0);
		point.transform.rotation = cluster.transform.rotation * Quaternion.Euler(0, 0, Angle(direction));
		attachPoints.Add(point);
		return point;
	}

	/// <summary>
	/// Everything that hangs from this unit, directly or not, parents before children.
	/// </summary>
	public List<Unit> GetAttachedUnits()
	{
		List<Unit> units = new List<Unit>();
		if (cluster)
		{
			CollectChildren(cluster.GetUnits(), units);
		}
		return units;
	}

	/// <summary>
	/// Writes this unit and then, depth first, what hangs from it, so that every unit comes after
	/// the one it is attached to, as Cluster.ImportFromBlueprint needs.
	/// </summary>
	public void Export(ShipBlueprint blueprint)
	{
		IntVector2 anchor = gridPoints[anchorX, 0];
		blueprint.AddUnit(serializedName, Level, new IntVector2(anchor.x, anchor.y),
		                  new IntVector2(clusterDirection.x, clusterDirection.y));
		foreach (Unit child in GetChildUnits())
		{
			child.Export(blueprint);
		}
	}

	/// <summary>
	/// Whether this unit, with what hangs from it, would find free cells at the point.
	/// </summary>
	internal bool Fits(AttachPoint point)
	{
		Cluster target = point.unit.Cluster;
		foreach (Unit unit in GetMovingUnits())
		{
			IntVector2 anchor;
			IntVector2 direction;
			Remap(unit, point.gridPosition + point.direction, point.direction, out anchor, out direction);
			IntVector2 side = Side(direction);
			int unitAnchorX = (unit.width - 1) / 2;
			for (int x = 0; x < unit.width; x++)
			{
				for (int l = 0; l < unit.length; l++)
				{
					if (target.ReadGrid(anchor + direction * l + side * (x - unitAnchorX)) != null)
					{
						return false;
					}
				}
			}
		}
		return true;
	}

	protected virtual void OnAttach()
	{
	}

	protected virtual void OnDetach()
	{
	}

	void CollectChildren(List<Unit> clusterUnits, List<Unit> into)
	{
		foreach (Unit unit in clusterUnits)
		{
			if (unit.parentUnit == this)
			{
				into.Add(unit);
				unit.CollectChildren(clusterUnits, into);
			}
		}
	}

	List<Unit> GetChildUnits()
	{
		List<Unit> children = new List<Unit>();
		if (cluster)
		{
			foreach (Unit unit in cluster.GetUnits())
			{
				if (unit.parentUnit == this)
				{
					children.Add(unit);
				}
			}
		}
		return children;
	}

	List<Unit> GetMovingUnits()
	{
		List<Unit> units = cluster ? GetAttachedUnits() : new List<Unit>();
		units.Insert(0, this);
		return units;
	}

	/// <summary>
	/// Moves this unit and its subtree into target with this unit's first cell at anchor facing
	/// direction; the subtree keeps its shape around it. Each unit leaves its old cluster
	/// (OnDetach) and joins the new one (OnAttach).
	/// </summary>
	void MoveTo(Cluster target, IntVector2 anchor, IntVector2 direction)
	{
		List<Unit> units = GetMovingUnits();
		IntVector2[] anchors = new IntVector2[units.Count];
		IntVector2[] directions = new IntVector2[units.Count];
		for (int i = 0; i < units.Count; i++)
		{
			Remap(units[i], anchor, direction, out anchors[i], out directions[i]);
		}

		foreach (Unit unit in units)
		{
			unit.Leave();
		}

		for (int i = 0; i < units.Count; i++)
		{
			units[i].Place(target, anchors[i], directions[i]);
			target.OnAttach(units[i]);
			units[i].OnAttach();
		}
	}

	/// <summary>
	/// Where a unit of this subtree goes when this unit moves to anchor and direction: the subtree
	/// is turned by the same quarter turns as this unit.
	/// </summary>
	void Remap(Unit unit, IntVector2 anchor, IntVector2 direction, out IntVector2 unitAnchor, out IntVector2 unitDirection)
	{
		if (unit == this)
		{
			unitAnchor = anchor;
			unitDirection = direction;
			return;
		}
		IntVector2 offset = unit.gridPoints[unit.anchorX, 0] - gridPoints[anchorX, 0];
		unitAnchor = anchor + Turn(offset, clusterDirection, direction);
		unitDirection = Turn(unit.clusterDirection, clusterDirection, direction);
	}

	void Leave()
	{
		if (cluster == null)
		{
			return;
		}

		OnDetach();
		foreach (IntVector2 cell in gridPoints)
		{
			cluster.WriteGrid(cell, null);
		}
		cluster.OnDetach(this);
	}

	void Place(Cluster target, IntVector2 anchor, IntVector2 direction)
	{
		cluster = target;
		clusterDirection = direction;
		anchorX = (width - 1) / 2;
		gridPoints = new IntVector2[width, length];
		IntVector2 side = Side(direction);
		for (int x = 0; x < width; x++)
		{
			for (int l = 0; l < length; l++)
			{
				gridPoints[x, l] = anchor + direction * l + side * (x - anchorX);
				target.WriteGrid(gridPoints[x, l], this);
			}
		}

		foreach (AttachPoint point in attachPoints)
		{
			if (point)
			{
				Destroy(point.gameObject);
			}
		}
		attachPoints.Clear();

		transform.parent = target.transform;
		transform.localPosition = LocalCenter(anchor, direction);
		transform.localRotation = Quaternion.Euler(0, 0, Angle(direction));
	}

	bool Covers(IntVector2 cell)
	{
		foreach (IntVector2 point in gridPoints)
		{
			if (point == cell)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// A new debris cluster placed so that this unit keeps its pose when seated at its origin.
	/// </summary>
	Cluster CreateDebris()
	{
		Vector3 center = LocalCenter(OriginAnchor(), IntVector2.up);
		Vector3 position = transform.TransformPoint(-center.x, -center.y, 0);
		Cluster debris = Instantiate(Global.Instance.refs.debrisPrefab, position, transform.rotation) as Cluster;
		debris.transform.parent = Global.Instance.GameplayEntities.transform;
		return debris;
	}

	/// <summary>
	/// The first cell of a root unit, chosen so an odd-sized unit is centred on cell (0,0).
	/// </summary>
	IntVector2 OriginAnchor()
	{
		return new IntVector2(0, -((length - 1) / 2));
	}

	/// <summary>
	/// Cluster-space centre of this unit when its first cell is anchor; cells are one unit wide.
	/// </summary>
	Vector3 LocalCenter(IntVector2 anchor, IntVector2 direction)
	{
		IntVector2 side = Side(direction);
		float along = (length - 1) / 2f;
		float across = (width - 1) / 2f - (width - 1) / 2;
		return new Vector3(anchor.x + direction.x * along + side.x * across,
		                   anchor.y + direction.y * along + side.y * across, 0);
	}

	/// <summary>
	/// The grid direction of a unit's local right when its local up is direction.
	/// </summary>
	static IntVector2 Side(IntVector2 direction)
	{
		return new IntVector2(direction.y, -direction.x);
	}

	static float Angle(IntVector2 direction)
	{
		return direction.x != 0 ? -90f * direction.x : (direction.y > 0 ? 0f : 180f);
	}

	static IntVector2 Turn(IntVector2 v, IntVector2 from, IntVector2 to)
	{
		IntVector2 fromSide = Side(from);
		return to * (v.x * from.x + v.y * from.y) + Side(to) * (v.x * fromSide.x + v.y * fromSide.y);
	}

	#endregion


	#region Combat

	public bool IsDamageableBy(Unit culpritUnit)
	{
		return culpritUnit == null || culpritUnit.Cluster != cluster;
	}

	/// <summary>
	/// Returns whether the unit died. Nothing is taken while the cluster is invincible (all units,
	/// or only its heart), while SetInvincible runs, or while warping.
	/// </summary>
	public bool TakeDamage(float damage, Unit culpritUnit = null)
	{
		if (cluster == null || dying || warping || invincibleTimer > 0 ||
			cluster.invincible == Cluster.InvincibilityMode.All ||
			(cluster.invincible == Cluster.InvincibilityMode.HeartOnly && this is Heart))
		{
			return false;
		}

		Health = Mathf.Max(0, Health - damage / DamageScale);
		damageEffectTimer = 0.1f;
		cluster.OnTakeDamage(damage, culpritUnit);

		if (Health > 0 && !Mathf.Approximately(Health, 0))
		{
			if (unitShake)
			{
				unitShake.DamagedShake();
			}
			return false;
		}

		Die(culpritUnit ? culpritUnit.Cluster : null);
		return true;
	}

	public void SetInvincible(float duration)
	{
		invincibleTimer = Mathf.Max(invincibleTimer, duration);
	}

	/// <summary>
	/// What hung from the unit breaks off as debris; then the cluster forgets the unit and it goes
	/// back to the pool or is destroyed. Silent deaths show and play nothing.
	/// </summary>
	public virtual void Die(Cluster culprit, bool silent = false)
	{
		if (dying)
		{
			return;
		}
		dying = true;

		foreach (Unit child in GetChildUnits())
		{
			child.Detach(true);
		}

		if (selectedUnit == this)
		{
			Release(false);
		}
		if (describedUnit == this)
		{
			describedUnit = null;
			Global.Instance.ShowUnitDescription(false);
		}
		if (GetComponentInChildren<ModuleCursor>())
		{
			Global.Instance.CurrentUnit = null;
		}
		StopHealEffect();

		if (!silent)
		{
			if (explosionPrefab)
			{
				Instantiate(explosionPrefab, transform.position, transform.rotation);
			}
			MasterAudio.PlaySound3DAtTransformAndForget("ModuleDestroyed", transform);
			if (unitShake)
			{
				unitShake.DestroyedShake();
			}
		}

		if (cluster)
		{
			OnDetach();
			cluster.UnitDestroyed(this, culprit);
		}
		cluster = null;
		parentUnit = null;

		// Switched off at once, so a dead unit gets no more updates before it goes.
		if (Global.Instance.poolUnits)
		{
			ObjectPoolManager.Instance.Release(gameObject);
		}
		else
		{
			gameObject.SetActive(false);
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Calls while already playing only change the looping, so a healer can call every frame.
	/// </summary>
	public void PlayHealEffect(bool loop = false, bool light = false)
	{
		ParticleSystem prefab = Global.Instance.refs.healEffectPrefab;
		if (prefab == null)
		{
			return;
		}

		if (healEffect == null)
		{
			healEffect = Instantiate(prefab, transform.position, transform.rotation) as ParticleSystem;
			healEffect.transform.parent = transform;
			healEffectSize = healEffect.startSize;
		}
		else if (!healEffect.isPlaying)
		{
			healEffect.Play();
		}

		healEffect.loop = loop;
		healEffect.startSize = light ? healEffectSize * 0.5f : healEffectSize;
	}

	/// <summary>
	/// Lets the effect run out instead of cutting it.
	/// </summary>
	public void StopHealEffect()
	{
		if (healEffect)
		{
			healEffect.loop = false;
		}
	}

	#endregion


	#region Looks

	/// <summary>
	/// Level colour where IsColoredByLevel, white otherwise, dimmed by debrisDim on debris.
	/// </summary>
	protected void UpdateColor()
	{
		Global global = Global.Instance;
		if (!colorMaterialSet && global.unitColorMaterial)
		{
			foreach (SpriteRenderer spriteRenderer in spriteRenderers)
			{
				spriteRenderer.material = global.unitColorMaterial;
			}
			colorMaterialSet = true;
		}

		Color color = Color.white;
		if (IsColoredByLevel() && global.levelColors != null && Level < global.levelColors.Length)
		{
			color = global.levelColors[Level];
		}
		if (cluster == null || cluster.IsDebrisCluster())
		{
			float dim = 1 - global.debrisDim;
			color = new Color(color.r * dim, color.g * dim, color.b * dim, color.a);
		}
		SetColor(color);
	}

	/// <summary>
	/// Flashes the unit for a moment after a hit, and counts down the invincibility.
	/// </summary>
	protected void UpdateDamageEffect()
	{
		if (invincibleTimer > 0)
		{
			invincibleTimer -= Time.deltaTime;
		}
		if (damageEffectTimer > 0)
		{
			damageEffectTimer -= Time.deltaTime;
			SetColor(new Color(1, 1, 1, 0));
		}
	}

	void SetColor(Color color)
	{
		foreach (SpriteRenderer spriteRenderer in spriteRenderers)
		{
			if (spriteRenderer)
			{
				spriteRenderer.color = color;
			}
		}
	}

	#endregion


	#region The player's hands

	/// <summary>
	/// Hovering shows the unit's description. While building, the mouse button grabs a debris
	/// unit or breaks a unit off a cluster that allows it, drags it, shows the free attach points
	/// of the player ship and attaches it on release near one. In the upgrade screen a click
	/// buys a level.
	/// </summary>
	protected void UpdateClickedUnit()
	{
		Global global = Global.Instance;
		if (global == null || cluster == null || warping || collider2D == null)
		{
			return;
		}

		bool over = collider2D.OverlapPoint(global.mousePosition);
		if (over && describedUnit != this)
		{
			describedUnit = this;
			global.ShowUnitDescription(true, this);
		}
		else if (!over && describedUnit == this)
		{
			describedUnit = null;
			global.ShowUnitDescription(false);
		}

		if (global.GetState() == Global.State.Upgrade)
		{
			if (over && Input.GetMouseButtonDown(0))
			{
				BuyUpgrade();
			}
			return;
		}

		if (selectedUnit == this)
		{
			if (global.ShipConstructionAllowed && Input.GetKey(KeyCode.Mouse0))
			{
				AttachPoint nearest;
				ShowAttachPoints(GetFreeAttachPoints(out nearest), nearest);
			}
			else
			{
				Release(global.ShipConstructionAllowed);
			}
		}
		else if (over && selectedUnit == null && global.ShipConstructionAllowed && Input.GetMouseButtonDown(0))
		{
			if (parentUnit != null)
			{
				if (!cluster.CanDetachUnits())
				{
					return;
				}
				Detach(false);
			}
			else if (!cluster.IsDebrisCluster())
			{
				return;
			}
			selectedUnit = this;
		}
	}

	void Release(bool attach)
	{
		AttachPoint nearest = null;
		if (attach)
		{
			GetFreeAttachPoints(out nearest);
		}
		ShowAttachPoints(new List<AttachPoint>(), null);
		selectedUnit = null;

		if (nearest)
		{
			Attach(nearest, true);
		}
	}

	/// <summary>
	/// The player ship's attach points where this unit and its subtree fit; nearest is the one
	/// whose seat is closest to this unit, within unitAttachDistance.
	/// </summary>
	List<AttachPoint> GetFreeAttachPoints(out AttachPoint nearest)
	{
		List<AttachPoint> points = new List<AttachPoint>();
		nearest = null;
		PlayerShip ship = Global.Instance.playerShip;
		if (ship == null || ship == cluster)
		{
			return points;
		}

		float best = Global.Instance.unitAttachDistance;
		IntVector2[] directions = { IntVector2.up, IntVector2.down, IntVector2.left, IntVector2.right };
		foreach (Unit unit in ship.GetUnits())
		{
			foreach (IntVector2 cell in unit.gridPoints)
			{
				foreach (IntVector2 direction in directions)
				{
					AttachPoint point = unit.GetAttachPoint(cell, direction);
					if (point == null || !Fits(point))
					{
						continue;
					}
					points.Add(point);

					Vector3 seat = ship.transform.TransformPoint(LocalCenter(cell + direction, direction));
					float distance = Vector2.Distance(seat, transform.position);
					if (distance <= best)
					{
						best = distance;
						nearest = point;
					}
				}
			}
		}
		return points;
	}

	/// <summary>
	/// One marker per point (the nearest one brighter), and the attraction effect on this unit
	/// while a point is in reach. An empty list hides them.
	/// </summary>
	void ShowAttachPoints(List<AttachPoint> points, AttachPoint nearest)
	{
		pointSprites.RemoveAll(sprite => sprite == null);
		for (int i = 0; i < points.Count || i < pointSprites.Count; i++)
		{
			if (i >= pointSprites.Count)
			{
				SpriteRenderer prefab = Global.Instance.refs.unitAttachPointSprite;
				if (prefab == null)
				{
					break;
				}
				pointSprites.Add(Instantiate(prefab) as SpriteRenderer);
			}

			SpriteRenderer sprite = pointSprites[i];
			bool shown = i < points.Count;
			sprite.gameObject.SetActive(shown);
			if (shown)
			{
				sprite.transform.position = points[i].transform.position;
				sprite.transform.rotation = points[i].transform.rotation;
				sprite.color = points[i] == nearest ? Color.white : new Color(1, 1, 1, 0.5f);
			}
		}

		if (nearest && attractionEffect == null && Global.Instance.refs.unitAttractionEffectPrefab)
		{
			attractionEffect = Instantiate(Global.Instance.refs.unitAttractionEffectPrefab) as GameObject;
		}
		if (attractionEffect)
		{
			attractionEffect.SetActive(nearest != null);
			attractionEffect.transform.position = transform.position;
		}
	}

	/// <summary>
	/// One level for GetUpgradeCost(Level), paid from the saved currency when there is enough.
	/// </summary>
	void BuyUpgrade()
	{
		if (!IsPlayerShipUnit() || !IsPlayerUpgradable() || Level >= Global.Instance.levelCount - 1)
		{
			return;
		}

		int cost = GetUpgradeCost(Level);
		if (PersistentState.Instance.MetagameCurrency < cost)
		{
			return;
		}

		PersistentState.Instance.MetagameCurrency -= cost;
		Level = Level + 1;
		MasterAudio.PlaySound("LevelUp");
	}

	#endregion
}
