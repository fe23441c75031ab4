/*
 * Holds the nickname, count and description labels of a bonus caption.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiPlayerBonusCaption : MonoBehaviour {
  public Text nickname;
  public Text count;
  public Text description;
}
