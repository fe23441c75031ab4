using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The continuous beam of a LauncherBeam, active while its fire key is held. Its trigger collider
/// marks what the beam touches; every frame each touched IDestructible takes damage per second,
/// and the ship is asked for the beam sounds, which it plays only while asked.
/// </summary>
public class Beam : MonoBehaviour
{
	[Tooltip("Damage per second in the first level group; it grows eightfold every three levels")]
	public float damageFactor = 1f;
	[Tooltip("Optional effect shown while the beam touches something")]
	public GameObject contactEffect;

	private List<Collider2D> touching = new List<Collider2D>();

	public Unit Origin { get; set; }

	public float GetDamage(int level)
	{
		return Mathf.Pow(8, level / 3) * damageFactor;
	}

	void OnDisable()
	{
		touching.Clear();
		if (contactEffect)
		{
			contactEffect.SetActive(false);
		}
	}

	void OnTriggerEnter2D(Collider2D other)
	{
		if (!touching.Contains(other))
		{
			touching.Add(other);
		}
	}

	void OnTriggerExit2D(Collider2D other)
	{
		touching.Remove(other);
	}

	void Update()
	{
		if (Origin == null || Origin.Cluster == null)
		{
			return;
		}

		bool contact = false;
		// Destroyed or switched-off colliders send no exit, so they are dropped here.
		touching.RemoveAll(other => other == null || !other.enabled || !other.gameObject.activeInHierarchy);
		foreach (Collider2D other in touching.ToArray())
		{
			// Missiles and mines of the same ship are not shot down by its own beam.
			Projectile projectile = other.GetComponent<Projectile>();
			if (projectile && projectile.Origin && projectile.Origin.Cluster == Origin.Cluster)
			{
				continue;
			}

			IDestructible destructible = other.GetComponent(typeof(IDestructible)) as IDestructible;
			if (destructible != null && destructible.IsDamageableBy(Origin))
			{
				destructible.TakeDamage(GetDamage(Origin.Level) * Time.deltaTime, Origin);
				contact = true;
			}
		}

		if (contactEffect)
		{
			contactEffect.SetActive(contact);
		}

		Ship ship = Origin.Cluster as Ship;
		if (ship)
		{
			ship.PlayBeamSound(Origin.Level);
			if (contact)
			{
				ship.PlayBeamContactSound(Origin.Level);
			}
		}
	}
}
