/*
 * Serializable save data for meta progression: the tutorial flag, metagame currency, the nemesis's
 * stage, level, seed, persona and name, and progress for kits and sandbox menu items. Kits and
 * sandbox items are each stored as a list of names beside a list of records.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class Progress {
    public bool tutorial = false;
    public int metagameCurrency = 0;
    public int nemesisStage = -1;
    public int nemesisLevel = -1;
    public int nemesisSeed = -1;
    public int nemesisPersona = -1;
    public string nemesisName = string.Empty;
    public KitNameList kitNameList = new KitNameList();
    public KitProgressList kitProgressList = new KitProgressList();
    public SandboxMenuItemNameList sandboxMenuItemNameList = new SandboxMenuItemNameList();
    public SandboxMenuItemDataList sandboxMenuItemDataList = new SandboxMenuItemDataList();
}

[Serializable]
public class KitProgress {
    /// <summary>
    /// Per-kit record: whether it is unlocked, how many times the game was completed with it, and
    /// its highest stage.
    /// </summary>
    public bool unlocked = false;
    public int gameCompletions = 0;
    public int highStage = -1;
}

/// <summary>
/// Named non-generic subclasses of List&lt;T&gt;, used as the field types in Progress.
/// </summary>
[Serializable]
public class KitNameList : List<string> {}
[Serializable]
public class KitProgressList : List<KitProgress> {}

[Serializable]
public class SandboxMenuItemData {
    public bool unlocked;
}

[Serializable]
public class SandboxMenuItemNameList : List<string> {}
[Serializable]
public class SandboxMenuItemDataList : List<SandboxMenuItemData> {}
