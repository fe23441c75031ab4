using UnityEngine;

public class ShipType : MonoBehaviour
{
	[Tooltip("For enemy construction: minimum unit level, relative to the ship's level")]
	public int unitLevelMin = -2;

	[Tooltip("For enemy construction: maximum unit level, relative to the ship's level")]
	public int unitLevelMax = 0;

	[Tooltip("For enemy construction: the unit level will bias towards this point within the min/max range, expressed as a percentage of the range")]
	public float unitLevelBias = 1f;

	[Tooltip("For enemy construction: minimum unit level (absolute)")]
	public int unitLevelAbsMin = 0;

	[Tooltip("For enemy construction: maximum unit level (absolute)")]
	public int unitLevelAbsMax = 9;

	protected Cluster cluster;

	protected virtual void Awake()
	{
		cluster = GetComponent<Cluster>();
	}

	public virtual void Build()
	{

	}

	/// <summary>
	/// Returns true only when a new unit was created and attached; callers here ignore the result,
	/// so a failed drop just leaves the slot empty.
	/// </summary>
	protected bool AddUnitDrop(Unit prefab, int level, IntVector2 direction, int pos)
	{
		// determine borders from cluster
		// (can work from irregularly shaped clusters too)
		// determine the borders we're going to search from based on drop direction
		int minX = cluster.MinX;
		int minY = cluster.MinY;
		int maxX = cluster.MaxX;
		int maxY = cluster.MaxY;

		// for each position along the border,
		// try to find a place to attach
		int startX = 0;
		int startY = 0;
		int length = 0;
		// Any direction other than the four unit axes leaves length at zero, so nothing is
		// attached and the drop returns false.
		if(direction == IntVector2.right)
		{
			startX = maxX;
			startY = pos;
			length = (maxX - minX) + 1;
		}
		else if(direction == IntVector2.left)
		{
			startX = minX;
			startY = pos;
			length = (maxX - minX) + 1;
		}
		else if(direction == IntVector2.up)
		{
			startX = pos;
			startY = maxY;
			length = (maxY - minY) + 1;
		}
		else if(direction == IntVector2.down)
		{
			startX = pos;
			startY = minY;
			length = (maxY - minY) + 1;
		}

		for(int n = 0; n < length; ++n)
		{
			// Walks inward from the far edge against the drop direction, so the first occupied
			// cell hit is the outermost unit on that row or column.
			int i = startX - (direction.x * n);
			int j = startY - (direction.y * n);
			IntVector2 gridPos = new IntVector2(i, j);

			Unit gridUnit = cluster.ReadGrid(gridPos);
			if(gridUnit != null)
			{
				AttachPoint attachPoint = gridUnit.GetAttachPoint(gridPos, direction);
				if(attachPoint && attachPoint.IsAttachmentPossible(prefab))
				{
					Unit newUnit = prefab.NewUnit(level);
					// attach it to the unit picked, if possible
					newUnit.Attach(attachPoint, false);
					return true;
				}
				// Only the outermost occupied cell is tried; if it can't take the prefab the drop
				// fails rather than searching deeper.
				return false;
			}
		}

		return false;
	}

	protected int PickLevel()
	{
		// clamp level based on player level as well as global level ranges
		int min = Mathf.Clamp(cluster.Level + unitLevelMin, 0, Global.Instance.levelCount);
		int max = Mathf.Clamp(cluster.Level + unitLevelMax, 0, Global.Instance.levelCount);

		int level;

		// pick a level nearby in case statistics are rolled odds for a random unit
		level = PickNumberInRange(min, max, unitLevelBias);

		// also clamp the level to absolute ranges
		level = Mathf.Clamp(level, unitLevelAbsMin, unitLevelAbsMax);

		return level;
	}

	protected int PickNumberInRange(int min, int max, float bias)
	{
		// constants for computing exponent
		const float EXP_MAX = 3f;
		const float EXP_MIN = 0.25f;
		// Bias 0 gives exponent 3, pulling results toward min; bias 1 gives 0.25, pushing them
		// toward max. Example: bias 0.5 gives 3 - 0.5 * 2.75 = 1.625.
		float exp = EXP_MAX - (Mathf.Clamp(bias, 0f, 1f) * (EXP_MAX - EXP_MIN));

		// take into account half a number to pad in each direction
		float range = (max - min) + 0.5f;

		// use exponential random number in [0, 1]
		// with a better bias curve
		float factor = Mathf.Pow(Random.value, exp);

		// finally pick the number
		return min + (int)(range * factor);
	}
}
