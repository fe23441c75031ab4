/*
 * A button that sets its stage as pending when clicked; it can be clicked only while its stage is
 * ahead of the current stage.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiStageSkipButton : MonoBehaviour
{
	[HideInInspector]
	public int stage;

	public Button button;
	public Text text;

	void Update()
	{
		// Once this becomes false it stays false, even if the current stage later changes.
		button.interactable = button.interactable && stage > Global.Instance.Stage;
	}

	public void Clicked()
	{
		Global.Instance.SetPendingStage(stage);
	}
}
