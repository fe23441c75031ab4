/*
 * A kit selection entry that shows a kit's name and its locked or new status each frame, and on
 * click makes that kit current and resets the player ship to face up at rest in the build camera.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiStarterKit : MonoBehaviour
{
	public Button button;
	public Text buttonLabel;
	public Text status;

	[HideInInspector]
	public StarterKit kit;

	[HideInInspector]
	public int kitIndex;

	[HideInInspector]
	public UiKitSelect uiKitSelect;

	void Awake()
	{
		// The listener is added in code, not in the Inspector.
		button.onClick.AddListener(() => Click());
	}

	void Update()
	{
		// Nothing is shown until a kit is assigned.
		if (kit != null)
		{
			buttonLabel.text = kit.externalName;

			status.color = Color.white;
			// Locked takes precedence over the NEW flag; status is white unless the kit is new.
			if (!kit.unlocked)
			{
				status.text = "Locked";
			}
			else if (kit.newFlag)
			{
				status.color = Color.yellow;
				status.text = "NEW!";
			}
			else
			{
				status.text = string.Empty;
			}
		}
	}

	void Click()
	{
		UnlockManager.Instance.SetCurrentKit(kitIndex, true);
		// The ship's velocity, spin and rotation are cleared after switching to the build camera.
		Global.Instance.SetBuildCamera();
		Global.Instance.playerShip.rigidbody2D.velocity = Vector2.zero;
		Global.Instance.playerShip.rigidbody2D.angularVelocity = 0f;
		Global.Instance.playerShip.transform.rotation = Quaternion.identity;
	}
}
