/*
 * Holds one speaker's portrait, plus name and chatter lines for each situation (idle, aggro,
 * attack, flee, dying, game over), and hands out a random entry from each. The text assets are
 * split into per-line arrays by PopulateStringArrays, which must run before any Pick method
 * because the arrays start unset.
 */
using UnityEngine;
using System;

[Serializable]
public class ChatterPersona
{
    public Sprite portrait;

    /// <summary>
    /// Each asset is read as plain text with one entry per line.
    /// </summary>
    public TextAsset namesFile;
    public TextAsset idleChatterFile;
    public TextAsset aggroChatterFile;
    public TextAsset attackChatterFile;
    public TextAsset fleeChatterFile;
    public TextAsset dyingChatterFile;
    public TextAsset gameOverChatterFile;

    string[] names;
    string[] idleChatter;
    string[] aggroChatter;
    string[] attackChatter;
    string[] fleeChatter;
    string[] dyingChatter;
    string[] gameOverChatter;

    public string PickName() {
        return PickString(names);
    }
    public string PickIdleChatter() {
        return PickString(idleChatter);
    }
    public string PickAggroChatter() {
        return PickString(aggroChatter);
    }
    public string PickAttackChatter() {
        return PickString(attackChatter);
    }
    public string PickFleeChatter() {
        return PickString(fleeChatter);
    }
    public string PickDyingChatter() {
        return PickString(dyingChatter);
    }
    public string PickGameOverChatter() {
        return PickString(gameOverChatter);
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so any index from 0 to Length - 1 can
    /// come back; an empty array yields the literal fallback instead.
    /// </summary>
    string PickString(string[] list) {
        if (list.Length > 0) {
            return list[UnityEngine.Random.Range(0, list.Length)];
        }
        return "PLACEHOLDER";
    }

    /// <summary>
    /// Splits on '\n' only.
    /// </summary>
    public void PopulateStringArrays() {
        names = namesFile.text.Split('\n');
        aggroChatter = aggroChatterFile.text.Split('\n');
        attackChatter = attackChatterFile.text.Split('\n');
        fleeChatter = fleeChatterFile.text.Split('\n');
        idleChatter = idleChatterFile.text.Split('\n');
        dyingChatter = dyingChatterFile.text.Split('\n');
        gameOverChatter = gameOverChatterFile.text.Split('\n');
    }
}
