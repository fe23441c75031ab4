using UnityEngine;

/// <summary>
/// A free-floating obstacle that weapons can destroy. Its health runs from 1 to 0, and damage is
/// divided by damageScale.
/// </summary>
public class Asteroid : MonoBehaviour, IDestructible
{
	public GameObject explosionPrefab;
	[Tooltip("Damage that destroys it; 0 or less makes it indestructible")]
	public float damageScale = 10f;

	private float health = 1f;
	private UnitShake unitShake;

	protected virtual void Awake()
	{
		// Grouped with the gameplay entities so a stage change clears it.
		if (Global.Instance && Global.Instance.GameplayEntities)
		{
			transform.parent = Global.Instance.GameplayEntities.transform;
		}
		unitShake = GetComponent<UnitShake>();
	}

	public bool IsDamageableBy(Unit culpritUnit)
	{
		return true;
	}

	public bool TakeDamage(float damage, Unit culpritUnit)
	{
		if (damageScale <= 0 || health <= 0)
		{
			return false;
		}

		health -= damage / damageScale;
		if (health > 0)
		{
			return false;
		}

		Die(culpritUnit ? culpritUnit.Cluster : null, false);
		if (unitShake)
		{
			unitShake.DestroyedShake();
		}
		return true;
	}

	public virtual void Die(Cluster culprit, bool silent = true)
	{
		if (!silent)
		{
			if (explosionPrefab)
			{
				Instantiate(explosionPrefab, transform.position, transform.rotation);
			}
			MasterAudio.PlaySound3DAtTransformAndForget("ModuleDestroyed", transform);
		}

		Destroy(gameObject);
	}
}
