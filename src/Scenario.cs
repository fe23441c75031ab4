/*
 * Inspector data for a scenario: stage object sets with quotas, stationary chances for low and
 * high levels, and intro dialogue.
 */
using UnityEngine;

public class Scenario : MonoBehaviour {
    public StageObjectSet[] stageObjectSets;
    public float lowLevelStationaryChance = 0;
    public float highLevelStationaryChance = 1;
    public DialogueList intros;
}
