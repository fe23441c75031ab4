/*
 * Shows a countdown to the next stage jump from the global grace-period timer, pulsing the text
 * once per whole second and switching to late scale and colour at the threshold.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiStageEnd : MonoBehaviour
{
	public Text countdown;
	public Text tip;
	public Text jumpButtonText;

	public Vector3 countdownEarlyAnimScale;
	public float countdownEarlyAnimTime;
	public Vector3 countdownLateAnimScale;
	public float countdownLateAnimTime;

	public Color countdownEarlyColor;
	public Color countdownLateColor;

	public float lateThreshold = 10f;

	/// <summary>
	/// Null until the first Update, so the first frame always animates.
	/// </summary>
	int? lastCount;

	void Awake()
	{
	}

	void OnEnable()
	{
		// Scale is reset on every enable so the countdown starts at normal size.
		countdown.rectTransform.localScale = Vector3.one;

		if (Global.Instance.SandboxMode)
		{
			jumpButtonText.text = "I'm ready!";
		}
	}

	void Update()
	{
		// Once the stage reaches the level count, the text is left as it was.
		if (Global.Instance.Stage < Global.Instance.levelCount)
		{
			float timer = Global.Instance.initialGracePeriodTimer;
			// Rounds up, so 3.2 seconds reads 4. At timer 10.0 the count is 10, and with the
			// default threshold of 10 the late style applies.
			int count = Mathf.CeilToInt(timer);

			// The pulse plays only when the displayed number changes.
			if (lastCount == null || lastCount.Value != count)
			{
				lastCount = count;

				if (timer <= lateThreshold)
				{
					// ScaleFrom animates from the given scale back to the current scale.
					iTween.ScaleFrom(countdown.gameObject, countdownLateAnimScale, countdownLateAnimTime);
				}
				else
				{
					iTween.ScaleFrom(countdown.gameObject, countdownEarlyAnimScale, countdownEarlyAnimTime);
				}
			}

			string label = "Jumping in...";
			if (Global.Instance.SandboxMode)
			{
				// The pending stage is shown as a 1-based round number.
				label = "Starting round " + (Global.Instance.pendingStage + 1) + " in...";
			}

			countdown.text = label + count;
			countdown.color = timer <= lateThreshold ? countdownLateColor : countdownEarlyColor;
		}
	}
}
