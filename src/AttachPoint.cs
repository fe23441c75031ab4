using UnityEngine;

/// <summary>
/// A free side of one cell of a unit, where another unit can be attached. Units make these on
/// demand (Unit.GetAttachPoint) as children placed on that side; a unit attached here has its first
/// cell at gridPosition + direction and faces direction.
/// </summary>
public class AttachPoint : MonoBehaviour
{
	[HideInInspector]
	public Unit unit;
	[HideInInspector]
	public IntVector2 gridPosition;
	[HideInInspector]
	public IntVector2 direction;

	/// <summary>
	/// Whether the prefab's width x length footprint, centred on this side, fits in free cells.
	/// </summary>
	public bool IsAttachmentPossible(Unit prefab)
	{
		return unit && unit.Cluster && prefab && prefab.Fits(this);
	}
}
