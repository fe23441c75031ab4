using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Just a note shown under ship captions with a little icon and nickname.
/// </summary>
public class UiShipCaptionBonus : MonoBehaviour {
    /// <summary>
    /// Filled in by UiShipCaption for each distinct bonus.
    /// </summary>
    public Image bonusIcon;
    public Text bonusNickname;
}
