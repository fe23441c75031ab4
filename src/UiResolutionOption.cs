/*
 * One resolution choice. Its toggle starts on if the screen already has that size, and Select
 * applies it while keeping the fullscreen setting.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiResolutionOption : MonoBehaviour {
  public Text label;
  [HideInInspector] public Resolution res;
  [HideInInspector] public Toggle toggle;

  void Start() {
    toggle.isOn = Screen.width == res.width && Screen.height == res.height;
  }

  public void Select() {
    Screen.SetResolution(res.width, res.height, Screen.fullScreen);
  }
}
