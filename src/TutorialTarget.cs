/*
 * Practice target that dies from any single hit. A counted death raises the destroy step's
 * counter, spawns an explosion and plays a sound, while a silent removal does none of these.
 */
using UnityEngine;

public class TutorialTarget : MonoBehaviour, IDestructible {

  public GameObject explosionPrefab;
  SpriteRenderer spriteRenderer;
  UnitShake unitShake;
  bool dead;

  void Awake() {
    // Reparented under the shared gameplay container as soon as it is created.
    transform.parent = Global.Instance.GameplayEntities.transform;
    spriteRenderer = GetComponent<SpriteRenderer>();
    unitShake = GetComponent<UnitShake>();
  }
  
  public bool IsDamageableBy(Unit culpritUnit) {
    return true;
  }

  public virtual bool TakeDamage(float damage, Unit culpritUnit) {
    // A missing culprit unit gives a null cluster. The hit always counts, since Die is called with
    // silent false.
    Cluster culpritCluster = culpritUnit ? culpritUnit.Cluster : null;
    Die(culpritCluster, false);
    if (unitShake) {
      unitShake.DestroyedShake();
    }
    return true;
  }

  public virtual void Die(Cluster culprit, bool silent = true) {
    // Destroy takes effect at the end of the frame, so a second hit in that frame is not counted again.
    if (dead) {
      return;
    }
    dead = true;
    // Silent removal destroys the object without counting it or making effects.
    if (!silent) {
      Global.Instance.tutorialTargetsDestroyed++;

      // Spawn effect.
      if (explosionPrefab != null) {
        Instantiate(explosionPrefab, transform.position, transform.rotation);
      }

      MasterAudio.PlaySound3DAtTransformAndForget("ModuleDestroyed", transform);
    }

    Destroy(gameObject);
  }

}
