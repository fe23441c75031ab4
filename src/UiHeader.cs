using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The banner across the top of the screen, e.g. "Stage Complete!".
/// </summary>
public class UiHeader : MonoBehaviour
{
	public Text title;
}
