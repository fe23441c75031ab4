/*
 * Represents a ship or debris body built from units laid on an integer grid, with a Rigidbody2D
 * whose mass, centre of mass and inertia are rebuilt from those units. A unit can cover several
 * cells, so queries dedupe grid values. Grid writes keep a bounding box, and unit removal clears
 * cells, updates the body and may end the cluster. It also holds key state, mouse hover selection,
 * blueprint import and counts of weapons, launchers and upgrades. Clusters that drift beyond the
 * population despawn radius from the camera destroy themselves.
 */
using UnityEngine;
using System.Collections.Generic;

public class Cluster : MonoBehaviour
{
	[HideInInspector]
	public InvincibilityMode invincible = 0;

    public enum InvincibilityMode {
        None = 0,
        HeartOnly,
        All,
        Count
    };

	protected int minX;
	protected int minY;
	protected int maxX;
	protected int maxY;
	/// <summary>
	/// Capped above at Global.levelCount by the Level setter; no lower bound is applied.
	/// </summary>
	protected int level = 0;

	/// <summary>
	/// When set, UpdateMass leaves the body untouched.
	/// </summary>
	protected bool skipMassUpdate = false;

	public Dictionary<KeyCode, bool> keys = new Dictionary<KeyCode, bool>();

	/// <summary>
	/// Several keys may map to the same unit when it spans more than one cell.
	/// </summary>
	protected Dictionary<IntVector2, Unit> grid = new Dictionary<IntVector2, Unit>();

	public delegate void UnitDestroyedEvent(Unit unit, Cluster culprit);
    public event UnitDestroyedEvent OnUnitDestroyed;
	
	public virtual int Level { get { return level; } set { level = Mathf.Min(value, Global.Instance.levelCount); } }

	public int MinX { get { return minX; } }
	public int MinY { get { return minY; } }
	public int MaxX { get { return maxX; } }
	public int MaxY { get { return maxY; } }

	protected virtual void Awake() {
		ResetKeys();
	}

	protected virtual void Start() {
		UpdateMass();
	}

	protected virtual void Update() {
		float distFromCam = Vector2.Distance(transform.position, Camera.main.transform.position);
		if (distFromCam >= Global.Instance.population.aiDespawnRadius) {
			OnDistantFromCamera();
		}
	}

	/// <summary>
	/// With pooling on, each unit goes back to the pool before the cluster object is destroyed.
	/// </summary>
	public virtual void Discard() {
		if (Global.Instance.poolUnits) {
			List<Unit> units = GetUnits();
			if (units != null) {
				foreach (Unit unit in units) {
					ObjectPoolManager.Instance.Release(unit.gameObject);
				}
			}
		}
		Destroy(gameObject);
	}

	/// <summary>
	/// Clears every cell the unit covered, detaches it, and rebuilds the body. The cluster is
	/// destroyed once no child unit remains. Listeners are told last, after the cluster may already
	/// be discarded.
	/// </summary>
	public virtual void UnitDestroyed(Unit unit, Cluster culprit) {
		//Remove grid data
		IntVector2 coords;
		int x;
		int y;
		IntVector2[,] unitPoints = unit.GridPoints;
		int w = unitPoints.GetLength(0);
		int h = unitPoints.GetLength(1);
		for (x = 0; x < w; x++) {
			for (y = 0; y < h; y++) {
				coords = unitPoints[x, y];
				WriteGrid(coords, null);
			}
		}
		
		// Remove from hierarchy
		unit.transform.parent = null;
		
		// Update mass and center after removing section
		UpdateMass();
		
		// If this is the last unit in this cluster, delete the cluster
		if (GetRootUnit() == null) {
			DestroySelf(culprit);
		}

        if (OnUnitDestroyed != null) {
            OnUnitDestroyed(unit, culprit);
        }
	}

	protected virtual void DestroySelf(Cluster culprit) {
		Discard();
	}
	
	/// <summary>
	/// Returns the first Unit found under this transform, or null when it has no children.
	/// </summary>
	public Unit GetRootUnit() {
		if (transform.childCount <= 0) {
			return null;
		}
		return GetComponentInChildren<Unit>();
	} 
	
	public virtual bool CanDetachUnits() {
		return true;
	}
	
	public Unit ReadGrid(IntVector2 coords) {
		if (grid.ContainsKey(coords)) {
			return grid[coords];
		}
		return null;
	}

	/// <summary>
	/// Passing null removes the cell and recomputes the bounds from all remaining cells. Adding
	/// extends them. Bounds start at 0, so they always include the origin. Dictionary.Add throws if
	/// the cell is already taken.
	/// </summary>
	public void WriteGrid(IntVector2 coords, Unit unit) {
		if (unit == null) {
			grid.Remove(coords);
			minX = minY = maxX = maxY = 0;
			foreach (KeyValuePair<IntVector2, Unit> pair in grid)
			{
				if (pair.Key.x < minX) minX = pair.Key.x;
				if (pair.Key.x > maxX) maxX = pair.Key.x;
				if (pair.Key.y < minY) minY = pair.Key.y;
				if (pair.Key.y > maxY) maxY = pair.Key.y;
			}
			return;
		} else {
			grid.Add(coords, unit);
		}
		
		if (coords.x < minX) minX = coords.x;
		if (coords.x > maxX) maxX = coords.x;
		if (coords.y < minY) minY = coords.y;
		if (coords.y > maxY) maxY = coords.y;
	}

	public virtual void OnTakeDamage(float damage, Unit culpritUnit = null) { }
    public virtual void OnCollide(Cluster cluster) { }

	/// <summary>
	/// Builds mass, centre of mass and rotational inertia in this transform's local space from each
	/// unit's mass and its box collider outline.
	/// </summary>
	public void UpdateMass() {
		if (skipMassUpdate) {
			return;
		}

		float totalMass = 0.0f;
		float sumMassX = 0.0f;
		float sumMassY = 0.0f;
		float totalMoment = 0.0f;
		
		List<Unit> units = GetUnits();

		foreach (Unit unit in units) {
			//Update mass quantities
			totalMass += unit.mass;
			
			// Center of mass
			Vector2 relativePos = transform.InverseTransformPoint(unit.transform.position);
		    sumMassX += unit.mass * relativePos.x;
		    sumMassY += unit.mass * relativePos.y;


			float unitMoment = 0;
			float unitArea = 0;
			BoxCollider2D box = unit.BoxCollider2D;
			Vector2 boxCenter = box.center;
			float halfBoxSizeX = box.size.x/2;
			float halfBoxSizeY = box.size.y/2;

			// Box corners in the unit's space, then moved through world space into cluster space;
			// winding order is kept unless a transform mirrors.
			var corners = new Vector2[4];
			corners[0] = new Vector2(boxCenter.x - halfBoxSizeX, boxCenter.y - halfBoxSizeY);
			corners[1] = new Vector2(boxCenter.x + halfBoxSizeX, boxCenter.y - halfBoxSizeY);
			corners[2] = new Vector2(boxCenter.x + halfBoxSizeX, boxCenter.y + halfBoxSizeY);
			corners[3] = new Vector2(boxCenter.x - halfBoxSizeX, boxCenter.y + halfBoxSizeY);

			for (int i = 0; i < corners.Length; i++) {
				corners[i] = unit.transform.TransformPoint(corners[i]);
				corners[i] = transform.InverseTransformPoint(corners[i]);
			}

			// For each edge with the origin at 0, numerator is the cross product of the two
			// corners. The terms sum to (1/12)·cross·(x1²+x1x2+x2²+y1²+y1y2+y2²), the polygon's
			// area moment about the cluster origin. unitArea is the signed shoelace area, so a
			// mirrored box flips both signs and the ratio stays positive.
			float d = 1.0f/3.0f;
			float originX = 0;
			float originY = 0;

			for (int i = 0; i < corners.Length; i++) {
				Vector2 corner1 = corners[i];
				Vector2 corner2 = (i + 1) < corners.Length ? corners[i + 1] : corners[0];

				float d_x1 = corner1.x - originX;
				float d_y1 = corner1.y - originY;
				float d_x2 = corner2.x - originX;
				float d_y2 = corner2.y - originY;

				float numerator = (d_x1 * d_y2) - (d_y1 * d_x2);
				float momentTermX = d * (0.25f * (d_x1 * d_x1 + d_x2 * d_x1 + d_x2 * d_x2)
				       + (originX * d_x1 + originX * d_x2)) + 0.5f * originX * originX;
				float momentTermY = d * (0.25f * (d_y1 * d_y1 + d_y2 * d_y1 + d_y2 * d_y2)
				       + (originY * d_y1 + originY * d_y2)) + 0.5f * originY * originY;
				unitMoment += numerator * (momentTermX + momentTermY);
				unitArea += 0.5f * numerator;
			}
			// The moment is of the box's area, so the unit's mass is spread over that area.
			unitMoment *= unit.mass / unitArea;

			totalMoment += unitMoment;
		}
		
		// Calculate Center of Mass
		rigidbody2D.mass = totalMass;
		// With no units the mass becomes 0 and the previous centre of mass is left as is.
		if (totalMass > 0) {
			rigidbody2D.centerOfMass = new Vector2(sumMassX/totalMass, sumMassY/totalMass);
		}

		if (totalMoment > 0) {
			// Parallel-axis shift of the summed moment from the cluster origin to the centre of
			// mass: subtract mass times the squared distance.
			totalMoment -= totalMass * Vector2.Dot(rigidbody2D.centerOfMass, rigidbody2D.centerOfMass);
		}
		rigidbody2D.inertia = totalMoment;
	}
	
	public virtual void OnAttach(Unit unit) {
		UpdateMass();
	}
	
	public virtual void OnDetach(Unit unit) {
		UpdateMass();
	}

	protected virtual void OnDistantFromCamera() {
		DestroySelf(null);
	}
	
	/// <summary>
	/// Selects the first unit whose collider contains the mouse; if none does, the current
	/// selection is left as is.
	/// </summary>
	void OnMouseOver() {
		Vector3 mousePosition = Global.Instance.mousePosition;
		List<Unit> units = GetUnits();
		foreach (Unit unit in units) {
			if (unit.collider2D.OverlapPoint(mousePosition)) {
				Global.Instance.CurrentUnit = unit;
				break;
			}
		}
	}
	
	void OnMouseExit() {
		Global.Instance.CurrentUnit = null;
	}

	public virtual bool IsDebrisCluster() {
		return true;
	}

	/// <summary>
	/// Dedupes with Contains over the list, so cost grows with the square of the cell count.
	/// includeRoot false drops whichever unit GetRootUnit returns.
	/// </summary>
	public List<Unit> GetUnits(bool includeRoot = true) {
		List<Unit> returnValue = new List<Unit>();
		foreach (Unit unit in grid.Values) {
			if (!returnValue.Contains(unit)) {
                if (!includeRoot && unit == GetRootUnit())
					continue;			
                returnValue.Add(unit);
			}
		}
		return returnValue;
	}

	/// <summary>
	/// Cast characters map to the matching lowercase letter KeyCodes and to Space.
	/// </summary>
	public void ResetKeys() {
		keys[(KeyCode)'w'] = false;
		keys[(KeyCode)'s'] = false;
		keys[(KeyCode)'a'] = false;
		keys[(KeyCode)'d'] = false;
		keys[(KeyCode)'q'] = false;
		keys[(KeyCode)'e'] = false;
		keys[(KeyCode)' '] = false;
	}

	/// <summary>
	/// True only if every unit reports visible; a cluster with no units counts as visible.
	/// </summary>
	public bool IsVisible() {
		//
		//	THIS IS EXPENSIVE BECAUSE IT CALLS GETUNITS EVERYTIME
		//
		bool allVisible = true;
		List<Unit> units = GetUnits();
		if (units == null) {
			return false;
		}

		foreach (Unit unit in units) {
			if (!unit.IsVisible()) {
				allVisible = false;
				break;
			}
		}

		return allVisible;
	}

	/// <summary>
	/// Sums muzzles rather than units; Launchers and Hearts both contribute.
	/// </summary>
	public int GetLauncherCount() {
		int numLaunchers = 0;
		List<Unit> units = GetUnits();
		if (units != null) {
			foreach (Unit unit in units) {
				if (unit) {
                    if (unit is Launcher) {
                        Launcher launcherUnit = unit as Launcher;
                        if (launcherUnit) {
                            numLaunchers += launcherUnit.GetMuzzleCount();
                        }
                    } else if (unit is Heart) {
                        Heart heartUnit = unit as Heart;
                        if (heartUnit) {
                            numLaunchers += heartUnit.GetMuzzleCount();
                        }
                    }
                }
			}
		}

		return numLaunchers;
	}

	public int GetWeaponCount() {
		int weaponCount = 0;
		List<Unit> units = GetUnits();
		if (units != null) {
			foreach (Unit unit in units) {
				if (unit.HasWeapons()) {
					weaponCount++;
				}
			}
		}
		return weaponCount;
	}

	public int GetUnitCount() {
		return GetUnits().Count;
	}

	/// <summary>
	/// Returns 0 when no Thruster is present.
	/// </summary>
	public int GetHighestThrusterLevel() {
		int level = 0;
		List<Unit> units = GetUnits();
		if (units != null) {
			foreach (Unit unit in units) {
                if (unit is Thruster) {
					level = Mathf.Max(unit.Level, level);
				}
			}
		}
		return level;
	}

    public int GetHighestLaserLevel()
    {
        int level = 0;
        List<Unit> units = GetUnits();
        if (units != null) {
            foreach (Unit unit in units) {
                Launcher launcher = unit as Launcher;
                if (launcher) {
                    level = Mathf.Max(launcher.Level, level);
                }
            }
        }
        return level;
    }

	public List<GirderUpgrade> GetUpgradeGirders() {
		List<Unit> units = GetUnits();
		List<GirderUpgrade> girders = new List<GirderUpgrade>();
		if (units != null) {
			foreach (Unit unit in units) {
                if (unit is GirderUpgrade) {
                    girders.Add(unit as GirderUpgrade);
				}
			}
		}
		return girders;
	}

	/// <summary>
	/// Flips each renderer on its own, so renderers that were out of step stay out of step.
	/// </summary>
	public void ToggleVisible() {
		Renderer[] rs = GetComponentsInChildren<Renderer>();
		foreach (Renderer renderer in rs) {
			renderer.enabled = !renderer.enabled;
		}
	}

	public void SetInvincible(bool invincible) {
		this.invincible = invincible ? InvincibilityMode.All : InvincibilityMode.None;
	}

	public bool IsInvincible() {
		return invincible == InvincibilityMode.All;
    }

    /// <summary>
    /// Kills every unit attached to the root silently and resets the root's level to 0; the root
    /// itself stays.
    /// </summary>
    public void RemoveAllFromRoot() {
        Unit root = GetRootUnit();
        if (root) {
            List<Unit> units = root.GetAttachedUnits();
            foreach (Unit unit in units) {
                unit.Die(null, true);
            }
            root.Level = 0;
        }
    }

	/// <summary>
	/// Each non-heart entry attaches to the unit in the cell behind it (gridPosition minus
	/// gridDirection). A unit at (1,0) facing (1,0) attaches to (0,0). That parent must already be
	/// placed, so blueprint order decides what is built, and entries with an empty parent cell are
	/// skipped.
	/// </summary>
	public void ImportFromBlueprint(ShipBlueprint blueprint) {
		RemoveAllFromRoot();

		foreach (ShipBlueprintUnit unit in blueprint) {
			Unit unitPrefab = UnlockManager.Instance.UnitLookup[unit.unitLookupName];
			Heart heartPrefab = unitPrefab.GetComponent<Heart>();
			if (heartPrefab == null) {
				//Default Import
				IntVector2 attachGridPosition = unit.gridPosition - unit.gridDirection;
				Unit attachUnit = ReadGrid(attachGridPosition);
				if (attachUnit) {
					AttachPoint attachPoint = attachUnit.GetAttachPoint(attachGridPosition, unit.gridDirection);
					Unit unitInstance = unitPrefab.NewUnit(unit.level);
					unitInstance.Attach(attachPoint, false);
				}
			} else {
				//Heart Import
				ImportHeart(unit);
			}
		}
	}

	/// <summary>
	/// Places the heart at the cluster origin with no rotation before registering it there.
	/// </summary>
	protected virtual void ImportHeart(ShipBlueprintUnit unit) {
		Unit heartPrefab = UnlockManager.Instance.UnitLookup[unit.unitLookupName];
		Unit newUnit = heartPrefab.NewUnit(unit.level);
		newUnit.transform.parent = transform;
		newUnit.transform.localPosition = Vector3.zero;
		newUnit.transform.localRotation = Quaternion.identity;

		newUnit.AddAtOrigin(this);
	}
}
