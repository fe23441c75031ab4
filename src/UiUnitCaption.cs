/*
 * A caption that follows a unit, refreshing its description text each frame and showing bonus
 * details only when the unit is an upgrade girder.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiUnitCaption : Blip
{
	public Image bonusIcon;
	public Text bonusName;
	public Text bonusDescription;

	[HideInInspector]
	public Unit unit;
	
	protected override void Update()
	{
		// The label is set before base.Update so the caption shows this frame's description.
		label = unit.GetDescription();

		bool isGirderUpgrade = unit is GirderUpgrade;
		if (isGirderUpgrade)
		{
			var girderUpgrade = unit as GirderUpgrade;
			bonusIcon.sprite = girderUpgrade.bonus.uiIcon;
			bonusName.text = girderUpgrade.bonus.nickname;
			bonusDescription.text = girderUpgrade.bonus.description;
		}

		// The bonus widgets are hidden for any unit that is not an upgrade girder.
		bonusIcon.gameObject.SetActive(isGirderUpgrade);
		bonusName.gameObject.SetActive(isGirderUpgrade);
		bonusDescription.gameObject.SetActive(isGirderUpgrade);

		base.Update();
	}
}
