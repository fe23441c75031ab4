using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Holds the player's bonus totals that Bonus.Grant and Bonus.Rescind change, and lists the
/// granted bonuses in the player bonus panel. A new one comes with each game scene.
/// </summary>
public class BonusManager : MonoBehaviour
{
	public static BonusManager Instance { get; private set; }

	[Tooltip("Every bonus, so GetBonus can find those the player does not have")]
	public List<Bonus> bonuses = new List<Bonus>();
	public UiPlayerBonusCaption playerBonusCaptionPrefab;

	public float repairDebrisChance;
	public bool laserSights;
	public float missChance;
	public float critChance;
	[Tooltip("Damage multiplier of a critical hit")]
	public float critAmount = 2f;
	public float stunChance;
	public float stunDuration = 2f;

	private List<Bonus> granted = new List<Bonus>();
	private List<UiPlayerBonusCaption> captions = new List<UiPlayerBonusCaption>();

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Looks in the list, then in what was granted, then in the upgrade girders enemies can carry.
	/// </summary>
	public Bonus GetBonus(string bonusName)
	{
		foreach (Bonus bonus in bonuses)
		{
			if (bonus && bonus.name == bonusName)
			{
				return bonus;
			}
		}
		foreach (Bonus bonus in granted)
		{
			if (bonus.name == bonusName)
			{
				return bonus;
			}
		}
		GirderUpgrade[] girders = Global.Instance.refs.upgradeGirderPrefabs;
		for (int i = 0; girders != null && i < girders.Length; i++)
		{
			if (girders[i] && girders[i].bonus && girders[i].bonus.name == bonusName)
			{
				return girders[i].bonus;
			}
		}
		return null;
	}

	public int Count(Bonus.Effect effect)
	{
		int count = 0;
		foreach (Bonus bonus in granted)
		{
			if (bonus.effect == effect)
			{
				count++;
			}
		}
		return count;
	}

	public void Track(Bonus bonus, int sign)
	{
		if (sign > 0)
		{
			granted.Add(bonus);
		}
		else
		{
			granted.Remove(bonus);
		}
		RefreshCaptions();
	}

	/// <summary>
	/// One caption per bonus name, with the number of girders granting it.
	/// </summary>
	void RefreshCaptions()
	{
		foreach (UiPlayerBonusCaption caption in captions)
		{
			if (caption)
			{
				Destroy(caption.gameObject);
			}
		}
		captions.Clear();

		if (playerBonusCaptionPrefab == null || SceneReferences.Instance == null || SceneReferences.Instance.playerBonuses == null)
		{
			return;
		}

		List<string> names = new List<string>();
		foreach (Bonus bonus in granted)
		{
			if (names.Contains(bonus.name))
			{
				continue;
			}
			names.Add(bonus.name);

			int count = 0;
			foreach (Bonus other in granted)
			{
				if (other.name == bonus.name)
				{
					count++;
				}
			}

			UiPlayerBonusCaption caption = Instantiate(playerBonusCaptionPrefab) as UiPlayerBonusCaption;
			caption.transform.SetParent(SceneReferences.Instance.playerBonuses.transform, false);
			caption.nickname.text = bonus.nickname;
			caption.count.text = "x" + count;
			caption.description.text = bonus.description;
			captions.Add(caption);
		}
	}
}
