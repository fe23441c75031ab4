/*
 * Shows the saved currency as "$" plus the amount. A negative displayTime keeps it always visible.
 * Otherwise it starts hidden, appears when the amount changes and hides after displayTime seconds:
 * 2 gives two seconds per change, while 0 leaves it shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiMetagameCurrency : MonoBehaviour {
  Text text;
  int currentValue;
  int targetValue;
  float displayTimer;
  public float displayTime = -1;

  void Awake() {
    text = GetComponent<Text>();

    currentValue = targetValue = PersistentState.Instance.MetagameCurrency;

    text.enabled = displayTime < 0;
  }

  void Update() {
    targetValue = PersistentState.Instance.MetagameCurrency;

    if (currentValue != targetValue) {

      currentValue = targetValue;
      displayTimer = displayTime;
      text.enabled = true;

    } else if (displayTimer > 0) {
      displayTimer -= Time.deltaTime;
      if (displayTimer <= 0) {
        text.enabled = false;
      }
    }

    text.text = "$" + currentValue;
  }
}
