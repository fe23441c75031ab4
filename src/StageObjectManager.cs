using UnityEngine;
using System;

[Serializable]
public class WeightedPrefab {
  public GameObject prefab;
  /// <summary>
  /// With the default of 1, prefabs are weighted equally unless changed.
  /// </summary>
  public int weight = 1;
}

[Serializable]
public class StageObjectConfig {
  public WeightedPrefab[] prefabs;
  public int quota = 50;
  public float spawnRadius = 100f;
  /// <summary>
  /// The default despawn radius is 10 beyond the spawn radius.
  /// </summary>
  public float despawnRadius = 110f;
  public float clearRadius = 5f;
  public float playerClearRadius = 8f; // how far away stage objects should be from player
}
