/*
 * Draws one node per level in that level's color and name. On each enable it enlarges the pending
 * stage and hides the other labels.
 */
using UnityEngine;
using System.Collections.Generic;

public class UiGameProgress : MonoBehaviour {
  public UiGameProgressNode nodePrefab;
  List<UiGameProgressNode> nodes;
  
  void Awake() {
    nodes = new List<UiGameProgressNode>();
    for (int i = 0; i < Global.Instance.levelCount; i++) {
      UiGameProgressNode node = Instantiate(nodePrefab) as UiGameProgressNode;
      node.transform.SetParent(transform, false);

      node.image.color = Global.Instance.levelColors[i];
      node.text.text = Global.Instance.levelNames[i];
      nodes.Add(node);
    }
  }
  
  void OnEnable() {
    RefreshNodeStates();
  }
  
  void RefreshNodeStates() {

    for (int i = 0; i < nodes.Count; i++) {
      UiGameProgressNode node = nodes[i];

      bool current = i == Global.Instance.pendingStage;
      Vector3 scale = Vector3.one;
      if (current) {
        scale *= 2;
      }
      node.image.rectTransform.localScale = scale;
      // With 5 levels and pendingStage 2, node 2 is doubled and labelled and node 4 keeps its
      // label. The rest show only the image.
      node.text.enabled = current || i == Global.Instance.levelCount - 1;
    }
  }
}
