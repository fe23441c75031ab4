/*
 * Player-controlled ship. Start builds the heart as a child at the ship's origin, saves the ship
 * to history outside sandbox mode, and only then enables input. Each frame, Update turns held
 * control actions into entries in the keys table (W/S/A/D/Q/E for movement, Space for firing),
 * gated by the global movement and shooting switches, and scales the thruster sound by how many
 * movement keys are held. Destruction stops the thruster, plays a sound and ends the game, passing
 * the attacking AI ship if there is one. Build rerolls the level and replaces the ship's units.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class PlayerShip : Ship {
    public Heart heartPrefab;
    /// <summary>
    /// Only the setter is overridden, so reads use Ship's getter; each set also pushes the new
    /// level onto the root unit.
    /// </summary>
    public override int Level {
        set {
            base.Level = value;
            GetRootUnit().Level = Level;
        }
    }
    [HideInInspector]
    public Heart heart;
    public bool InputEnabled { get; set; }
    public PlaySoundResult thrusterSound;
    public float thrusterBaseVolume = 0.5f;
    public float thrusterVolumePerKey = 0.25f;

    protected override void Start() {
        base.Start();

        // Create the ship's heart
        heart = heartPrefab.NewUnit(level) as Heart;
        heart.transform.parent = transform;
        heart.transform.localPosition = Vector3.zero;
        heart.transform.localRotation = Quaternion.identity;
        heart.AddAtOrigin(this);

        if (!Global.Instance.SandboxMode) {
            PersistentState.Instance.SaveToShipHistory();
        }

        // Until this line InputEnabled is false, so Update sets no keys before the heart is in
        // place.
        InputEnabled = true;
    }

    protected override void Update() {
        base.Update();

        // Keys are cleared every frame, so a key is set only in frames where its action is
        // currently held.
        ResetKeys();

        // Counts movement actions only; firing is not counted, so shooting alone plays no thruster
        // sound.
        int keyCount = 0;

        if (InputEnabled) {
            if (Global.Instance.MovementAllowed) {
                if (ControlMap.Instance.Check("MoveForward")) {
                    keys[KeyCode.W] = true;
                    keyCount++;
                }
                if (ControlMap.Instance.Check("MoveBackward")) {
                    keys[KeyCode.S] = true;
                    keyCount++;
                }
                if (ControlMap.Instance.Check("TurnLeft")) {
                    keys[KeyCode.A] = true;
                    keyCount++;
                }
                if (ControlMap.Instance.Check("TurnRight")) {
                    keys[KeyCode.D] = true;
                    keyCount++;
                }
                if (ControlMap.Instance.Check("MoveLeft")) {
                    keys[KeyCode.Q] = true;
                    keyCount++;
                }
                if (ControlMap.Instance.Check("MoveRight")) {
                    keys[KeyCode.E] = true;
                    keyCount++;
                }
            }
            if (Global.Instance.ShootingAllowed && ControlMap.Instance.Check("FireWeapons")) {
                keys[KeyCode.Space] = true;
            }
        }

        if (keyCount > 0) {
            // Example with the defaults: holding forward and turn left gives 0.5 + 0.25 * 2 = 1.0.
            float volume = thrusterBaseVolume + thrusterVolumePerKey * keyCount;
            PlaySoundResult result = MasterAudio.PlaySound("Thruster", volume);
            // When PlaySound returns null, the previously kept handle is reused so its volume
            // still follows the key count.
            if (result != null) {
                thrusterSound = result;
            }
            if (thrusterSound != null) {
                thrusterSound.ActingVariation.AdjustVolume(volume);
            }
        } else {
            // With no movement keys held, every Thruster instance is stopped and the cached handle
            // dropped.
            MasterAudio.StopAllOfSound("Thruster");
            thrusterSound = null;
        }
    }

    /// <summary>
    /// Empty override: nothing happens for the player ship when it is far from the camera.
    /// </summary>
    protected override void OnDistantFromCamera() {}

    protected override void DestroySelf(Cluster culprit) {
        base.DestroySelf(culprit);
        MasterAudio.StopAllOfSound("Thruster");
        MasterAudio.PlaySound("PlayerDestroyed");

        // culprit may be null; GameOver then receives null, as it does when the culprit cluster
        // has no AIShip.
        AIShip culpritShip = culprit ? culprit.GetComponent<AIShip>() : null;

        Global.Instance.GameOver(culpritShip);
    }

    /// <summary>
    /// Debug text of linear and angular velocity to two decimals, e.g. "1.25dx -0.50dy 12.00da ";
    /// null when there is no Rigidbody2D.
    /// </summary>
    public string GetDescription() {
        if (rigidbody2D) {
            return rigidbody2D.velocity.x.ToString("F2") + "dx " +
                    rigidbody2D.velocity.y.ToString("F2") + "dy " +
                    rigidbody2D.angularVelocity.ToString("F2") + "da ";
        }
        return null;
    }

    public override bool IsDebrisCluster() {
        return false;
    }

    protected override void ImportHeart(ShipBlueprintUnit unit) {
        heart.Level = unit.level;
    }

    /// <summary>
    /// Turns sights on or off for each PureHeart and Launcher unit; a null unit list does nothing.
    /// </summary>
    public void EnableSights(bool enable) {
        List<Unit> units = GetUnits();
        if (units != null) {
            foreach (Unit unit in units) {
                if (unit is PureHeart) {
                    PureHeart pureHeart = unit as PureHeart;
                    pureHeart.EnableSight(enable);
                }
                if (unit is Launcher) {
                    Launcher launcher = unit as Launcher;
                    launcher.EnableSight(enable);
                }
            }
        }
    }

    /// <summary>
    /// Order matters: unit lists are rebuilt and the level set (which also updates the root unit)
    /// before the heart's level is reset, the units attached to it killed, and ShipType builds the
    /// new ones.
    /// </summary>
    public void Build() {
        GetComponent<ShipConfig>().BuildUnitLists();
        // Integer Random.Range excludes the upper bound, so the level is 0 through levelCount - 1.
        Level = UnityEngine.Random.Range(0, Global.Instance.levelCount);

        // Reinitialize unit level-based properties
        heart.Level = Level;

        // Destroy the units attached to the heart
        List<Unit> childUnits = heart.GetAttachedUnits();
        foreach (Unit childUnit in childUnits) {
            childUnit.Die(null);
        }

        GetComponent<ShipType>().Build();
    }
}
