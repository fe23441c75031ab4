using UnityEngine;
using UnityEngine.UI;

// Shows the name of the current stage at the start of the level.

public class UiStageBegin : MonoBehaviour {
    
    public Text stageName;
    public Text stageNumber;
    public Text progress;

    void Awake() {
        stageName.text = string.Empty;
        stageNumber.text = string.Empty;
        progress.text = string.Empty;
    }

    /// <summary>
    /// Rewritten every frame so the banner follows stage changes; Stage is zero-based, so stage 0
    /// shows "Stage 1".
    /// </summary>
    void Update() {
        var stage = Global.Instance.Stage;
        stageName.text = "Stage " + (stage + 1);
    }
}
