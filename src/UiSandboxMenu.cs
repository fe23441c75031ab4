using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine;

public class UiSandboxMenu : MonoBehaviour {

    void Update() {
    }

    // CheatToggles call these functions, because Unity will not allow a Toggle.onValueChanged() to be bound to an external (ie another GameObject) MonoBehaviour's non-static delegate.
    public void PlayerInvincibleAll(bool value) {
        // Toggles in a group report both on and off; only the toggle turning on applies its mode,
        // so switching never resets to another mode.
        if (value) {
            Cheats.Instance.SetPlayerInvincible(Cluster.InvincibilityMode.All);
        }
    }
    public void PlayerInvincibleHeart(bool value) {
        if (value) {
            Cheats.Instance.SetPlayerInvincible(Cluster.InvincibilityMode.HeartOnly);
        }
    }
    public void PlayerInvincibleNone(bool value) {
        if (value) {
            Cheats.Instance.SetPlayerInvincible(Cluster.InvincibilityMode.None);
        }
    }

    /// <summary>
    /// The toggle value is ignored, so each toggle must be bound to its matching handler.
    /// </summary>
    public void EnemyLevelProgressionOn(bool value) {
        Cheats.Instance.disableStageProgression = false;
    }

    public void EnemyLevelProgressionOff(bool value) {
        Cheats.Instance.disableStageProgression = true;
    }

    /// <summary>
    /// Without a player ship nothing is rebuilt.
    /// </summary>
    public void Rebuild() {
        if (Global.Instance.playerShip) {
            Global.Instance.playerShip.Build();
        }
    }
}
