using UnityEngine;

[System.Serializable]
public class StarterKit : MonoBehaviour {
    public string externalName;
    public string savedGameName;
    public StarterKitUnit[] unitList;
    public StarterKit unlockRequirementKit;
    public int unlockRequirementStage;

    // WARNING: These two are variables unique to scenarios.
    // These decide the time after the game is no longer paused
    //  where the first enemy spawns
    public float gracePeriodBaseTime = -1;
    public float gracePeriodIncrementalTime = -1;

    /// <summary>
    /// Runtime state, hidden from the Inspector.
    /// </summary>
    [HideInInspector]
    public bool unlocked;
    [HideInInspector]
    public bool newFlag;

    public float enemyFireChance = 0.25f;
		public ScenarioSet[] randomScenarios;
}
