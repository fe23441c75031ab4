using UnityEngine;

/// <summary>
/// One upgrade effect, carried by upgrade girders. Grant applies it to the totals of BonusManager
/// (or of Global and the player ship) and Rescind takes it back, so effects stack per girder.
/// </summary>
public class Bonus : MonoBehaviour
{
	public enum Effect
	{
		RepairDebris,
		LaserSights,
		Evade,
		Crit,
		Stun,
		HealOnKill,
		ExtraBuildTime
	}

	public string nickname;
	public string description;
	public Sprite uiIcon;
	public Effect effect;
	[Tooltip("Added to the effect's chance (0..1)")]
	public float chance;
	[Tooltip("Added to the effect's amount: crit multiplier, stun seconds, heal, or build seconds")]
	public float amount;

	public bool Grant()
	{
		return Apply(1);
	}

	public bool Rescind()
	{
		return Apply(-1);
	}

	public string GetUpgradeString()
	{
		return "+" + GetAmounts();
	}

	public string GetDowngradeString()
	{
		return "-" + GetAmounts();
	}

	string GetAmounts()
	{
		string amounts = string.Empty;
		if (chance != 0)
		{
			amounts += Mathf.RoundToInt(chance * 100) + "%";
		}
		if (amount != 0)
		{
			amounts += (amounts.Length > 0 ? " " : string.Empty) + amount;
		}
		return amounts;
	}

	/// <summary>
	/// Returns false only when nothing visible changed: a second laser sight bonus, or the last of
	/// two being taken back.
	/// </summary>
	bool Apply(int sign)
	{
		BonusManager manager = BonusManager.Instance;
		manager.Track(this, sign);

		switch (effect)
		{
			case Effect.RepairDebris:
				manager.repairDebrisChance += sign * chance;
				break;
			case Effect.LaserSights:
				bool sights = manager.Count(effect) > 0;
				if (sights == manager.laserSights)
				{
					return false;
				}
				manager.laserSights = sights;
				if (Global.Instance.playerShip)
				{
					Global.Instance.playerShip.EnableSights(sights);
				}
				break;
			case Effect.Evade:
				manager.missChance += sign * chance;
				break;
			case Effect.Crit:
				manager.critChance += sign * chance;
				manager.critAmount += sign * amount;
				break;
			case Effect.Stun:
				manager.stunChance += sign * chance;
				manager.stunDuration += sign * amount;
				break;
			case Effect.HealOnKill:
				Global.Instance.HealOnKillChance += sign * chance;
				Global.Instance.HealOnKillAmount += sign * amount;
				break;
			case Effect.ExtraBuildTime:
				Global.Instance.ExtraBuildTime += sign * amount;
				break;
		}
		return true;
	}
}
