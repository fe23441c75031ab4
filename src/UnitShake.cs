/*
 * Shakes the camera by a destroyed or damaged amount, but only while one of this object's child
 * sprites is on screen.
 */
using UnityEngine;

public class UnitShake : MonoBehaviour
{
	public Vector3 destroyedShakeAmount;
	public float destroyedShakeTime;
	public Vector3 damagedShakeAmount;
	public float damagedShakeTime;

	SpriteRenderer[] spriteRenderers;

	void Awake()
	{
		// The renderers are cached once in Awake; renderers added later are not checked.
		spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
	}

	public void DestroyedShake()
	{
		if (IsVisible())
		{
			Global.Instance.ShakeCamera(destroyedShakeAmount, destroyedShakeTime);
		}
	}

	public void DamagedShake()
	{
		if (IsVisible())
		{
			Global.Instance.ShakeCamera(damagedShakeAmount, damagedShakeTime);
		}
	}

	/// <summary>
	/// Returns true if any cached sprite renderer is visible to some camera, and false when there
	/// are none.
	/// </summary>
	public bool IsVisible()
	{
		foreach (var renderer in spriteRenderers)
		{
			if (renderer.isVisible)
			{
				return true;
			}
		}
		return false;
	}
}
