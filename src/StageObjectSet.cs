/*
 * Pairs a stage object with a spawn quota, and tracks the objects spawned for it in a list hidden
 * from the Inspector.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class StageObjectSet {
    public StageObject stageObject;
    public int quota;

    [HideInInspector]
    public List<StageObject> spawnedObjects;
}
