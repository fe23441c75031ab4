/*
 * Holds debug switches set on one scene object and exposed through a static Instance assigned in
 * Awake. The toggle methods flip a local flag and push the new state into Global or the player
 * ship, so the fields mirror live game state only when changed through these methods.
 */
using UnityEngine;

public class Cheats : MonoBehaviour
{
    public bool allowCheats = false;
    public bool muteAudio = false;
    public bool startInSandbox = false;
    public bool preBuildShip = false;
    public bool unlockAllKits = false;
    public bool unlockAllUnits = false;
    public bool disablePopulation = false;
    public Cluster.InvincibilityMode playerInvincible;
    public bool enemiesInvincible = false;
    public bool disableStageProgression = false;
    public float attackRangeReduction = 0;
    public float cameraXOffset = 0;
    public float cameraYOffset = 0;
    public bool enable3x3Hearts = false;
    public float warpTimeScale = 1f;

    public int startOnStage = -1;

    public static Cheats Instance { get; private set; }

    void Awake() {
        Instance = this;
    }

    public void ToggleMute() {
        muteAudio = !muteAudio;
        Global.Instance.Mute(muteAudio);
    }

    public void SetPlayerInvincible(Cluster.InvincibilityMode mode) {
        playerInvincible = mode;
        Global.Instance.playerShip.invincible = playerInvincible;
    }

    public void TogglePlayerInvincible() {
        // Cycles None, HeartOnly, All and back to None; the modulo by Count skips the Count
        // sentinel.
        playerInvincible = (Cluster.InvincibilityMode)(((int)playerInvincible + 1) % (int)Cluster.InvincibilityMode.Count);
        Global.Instance.playerShip.invincible = playerInvincible;
    }

	public void ToggleDisablePopulation() {
		disablePopulation = !disablePopulation;
		// The stored flag is the inverse of Global's enablePopulation.
		Global.Instance.enablePopulation = !disablePopulation;
	}

	public void ToggleEnemiesInvincible() {
		enemiesInvincible = !enemiesInvincible;
        Global.Instance.ToggleEnemiesInvincible();
    }
}
