using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One difficulty toggle of the kit select screen. Turning its Toggle on makes that difficulty the
/// current one and remembers it in PlayerPrefs "Difficulty", which UiDifficultyList reads.
/// </summary>
public class UiDifficultyOption : MonoBehaviour
{
	public Text label;

	[HideInInspector]
	public int difficultyIndex;
	/// <summary>
	/// True while the pointer is over this option; UiKitSelect then shows its description.
	/// </summary>
	[HideInInspector]
	public bool hover;

	private Toggle toggle;

	void Awake()
	{
		toggle = GetComponent<Toggle>();
		toggle.onValueChanged.AddListener(OnValueChanged);
	}

	void Start()
	{
		if (label)
		{
			label.text = Global.Instance.difficulties[difficultyIndex].label;
		}
	}

	void OnDisable()
	{
		hover = false;
	}

	public void OnPointerEnter()
	{
		hover = true;
	}

	public void OnPointerExit()
	{
		hover = false;
	}

	/// <summary>
	/// Listens to the Toggle. Its own state decides, so turning other options off changes nothing.
	/// </summary>
	public void OnValueChanged(bool isOn)
	{
		if (!toggle.isOn)
		{
			return;
		}
		Global.Instance.currentDifficulty = Global.Instance.difficulties[difficultyIndex];
		PlayerPrefs.SetInt("Difficulty", difficultyIndex);
	}
}
