using UnityEngine;

/// <summary>
/// Prefab for a ship upgrade girder; places a temporary text UI to notify the
/// player that they have attached or detached the upgrade.
/// </summary>
public class GirderUpgrade : Girder
{
	public Bonus bonus;

	/// <summary>
	/// This flag stops the bonus being granted twice, or rescinded twice when both OnDetach and Die
	/// run.
	/// </summary>
	bool attached;
	Blip text;

	protected override void OnAttach()
	{
		base.OnAttach();

		// Only girders on the player ship grant a bonus; a failed Grant still sets attached, so
		// Downgrade will later call Rescind.
		if (IsPlayerShipUnit() && !attached)
		{
			attached = true;
			bool success = bonus.Grant();
			if (success)
			{
				// Removes the previous blip so an attach and detach in quick succession do not
				// stack captions.
				if (text)
				{
					Destroy(text.gameObject);
				}

				text = Instantiate(Global.Instance.refs.blipPrefab) as Blip;
				text.follow = transform;
				text.autoHide = true;
				text.autoHideTime = 2;
				text.label = bonus.nickname + " " + bonus.GetUpgradeString();
			}
		}
	}

	protected override void OnDetach()
	{
		base.OnDetach();
		Downgrade();
	}

	public override void Die(Cluster culprit, bool silent = false)
	{
		base.Die(culprit, silent);
		Downgrade();
	}

	void Downgrade()
	{
		if (attached)
		{
			attached = false;
			bool success = bonus.Rescind();
			if (success)
			{
				if (text)
				{
					Destroy(text.gameObject);
				}

				text = Instantiate(Global.Instance.refs.blipPrefab) as Blip;
				text.follow = transform;
				text.autoHide = true;
				text.autoHideTime = 2;
				text.label = bonus.nickname + " " + bonus.GetDowngradeString();
			}
		}
	}
}
