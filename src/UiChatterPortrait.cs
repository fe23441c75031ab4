/*
 * Shows a dialogue speaker portrait, hiding the image while no sprite is set and scaling it by the
 * sprite's width.
 */
using UnityEngine;
using UnityEngine.UI;

public class UiChatterPortrait : MonoBehaviour {
  [HideInInspector] public Animator animator;

  Image image;
  RectTransform rectTransform;

  public float referenceSpriteWidth = 512;

  void Awake() {
    image = GetComponent<Image>();
    rectTransform = GetComponent<RectTransform>();
    animator = GetComponent<Animator>();
    SetSprite(null);
  }
  
  public void SetSprite(Sprite sprite) {
    image.sprite = sprite;
    image.enabled = sprite != null;

    if (sprite) {
      float pixelsPerUnit = 100;
      float spriteWidth = image.sprite.bounds.size.x * pixelsPerUnit;
      // Width assumes 100 pixels per unit: a sprite 2.56 units wide is 256 px, giving scale 0.5
      // against 512. A null sprite leaves the last scale in place.
      float portraitScale = spriteWidth / referenceSpriteWidth;
      rectTransform.localScale = new Vector3(portraitScale, portraitScale, 1f);
    }
  }

  public Sprite GetSprite() {
    return image.sprite;
  }
}
