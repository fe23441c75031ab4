/*
 * Serializable data that pairs scenarios with integer weights and groups them under a stage range
 * from stageMin to stageMax.
 */
using System;

[Serializable]
public class WeightedScenario {
    public Scenario scenario;
    public int weight = 1;
}

[Serializable]
public class ScenarioSet {
    public int stageMin;
    public int stageMax;
    public WeightedScenario[] scenarios;
}
