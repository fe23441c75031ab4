/*
 * Holds the label and image of one level marker.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiGameProgressNode : MonoBehaviour {
  public Text text;
  public Image image;
}
