/*
 * Keeps the sprites and animated objects under this object inside a rectangle, moving any that
 * leave one side back in from the opposite side. Awake collects the renderers and the transforms
 * to move. Start measures the rectangle from the renderers' world bounds and does a first wrap.
 * Each player-move event from Global then wraps the same list again.
 */
using System.Collections.Generic;
using UnityEngine;

public class TilingBackground : MonoBehaviour {
  /// <summary>
  /// Edges of the wrap box in world units. They start at zero and are only ever widened, so the box
  /// always contains the world origin.
  /// </summary>
  float minX, minY, maxX, maxY;
  SpriteRenderer[] spriteRenderers;
  List<Transform> wrappingTransforms;
  
  void Awake() {
    // Cache sprites.
    spriteRenderers = transform.GetComponentsInChildren<SpriteRenderer>();
    
    // Cache all transforms we should be wrapping.
    wrappingTransforms = new List<Transform>();
    AddWrappingTransformsFromRoot(transform);
  }

  // Recursive drill down to fill transform list.

  void AddWrappingTransformsFromRoot(Transform t) {

    // Sprites, animators, or a magic wrapper component should get the treatment.
    bool hasSprite = t.GetComponent<SpriteRenderer>();
    bool hasAnimator = t.GetComponent<Animator>();
    bool hasWrapper = t.GetComponent<WrappingObject>();

    // The root itself is added when it qualifies. Recursion stops below an animator or wrapper, so
    // that subtree moves as one piece, while a plain sprite's children are still visited.
    if (hasSprite || hasAnimator || hasWrapper) {
      wrappingTransforms.Add(t);
    }

    // Stop everything at first animator or wrapper found.
    if (!hasAnimator && !hasWrapper) {

      // Drill down.
      foreach (Transform child in t) {
        AddWrappingTransformsFromRoot(child);
      }

    }
  }

  void Start() {

    // Calculate bounds.
    foreach (SpriteRenderer spriteRenderer in spriteRenderers) {
      minX = Mathf.Min(minX, spriteRenderer.bounds.min.x);
      minY = Mathf.Min(minY, spriteRenderer.bounds.min.y);
      maxX = Mathf.Max(maxX, spriteRenderer.bounds.max.x);
      maxY = Mathf.Max(maxY, spriteRenderer.bounds.max.y);
    }

    // Initial wrap.
    Wrap();
  }

  void OnEnable() {
    if (Global.Instance) {
      Global.Instance.OnPlayerMove += Moved;
    }
  }

  void OnDisable() {
    if (Global.Instance) {
      Global.Instance.OnPlayerMove -= Moved;
    }
  }

  /// <summary>
  /// The delta is ignored; every listed transform is checked against the box again.
  /// </summary>
  void Moved(Vector3 delta) {
    Wrap();
  }

  void Wrap() {
    foreach (Transform t in wrappingTransforms) {
      t.position = WrapPosition(t.position);
    }
  }

  Vector3 WrapPosition(Vector3 position) {
    float x = position.x;
    float y = position.y;

    // One step of wrapping: with minX -10 and maxX 10, x -12 becomes 10 - 2 = 8. A point more than
    // a box width outside still lands outside and is moved again on the next wrap.
    if (x < minX) {
      x = maxX - (minX - x);
    } else if (x > maxX) {
      x = minX + (x - maxX);
    }

    if (y < minY) {
      y = maxY - (minY - y);
    } else if (y > maxY) {
      y = minY + (y - maxY);
    }

    return new Vector3(x, y, position.z);
  }

}
