/*
 * Creates one skip button per level under this object, each storing its 0-based stage.
 */
using UnityEngine;

public class UiStageSkipButtons : MonoBehaviour
{
	public UiStageSkipButton buttonPrefab;

	void Awake()
	{
		for (int i = 0; i < Global.Instance.levelCount; i++)
		{
			var button = Instantiate(buttonPrefab) as UiStageSkipButton;
			button.transform.SetParent(transform, false);
			button.stage = i;
			// Labels are 1-based, so stage 0 shows "1".
			button.text.text = (i + 1).ToString();
		}
	}
}
