/*
 * Runs a regenerating shield attached beneath a unit. Damage drains a 0 to 1 health fraction,
 * scaled by the parent unit's level. Every hit restarts a cooldown, and health regrows only after
 * that cooldown runs out. Update drives the recovery and the particle and sound cues, while
 * TakeDamage and EnableShield switch the collider and emission on or off. Awake needs the parent
 * to carry a Unit and three named particle children, and it starts the shield disabled.
 */
using UnityEngine;

public class Shield : MonoBehaviour, IDestructible {

	public float shieldCooldownTime = 5f;
	public float shieldRecoveryRate = 0.2f;

	private float shieldDamageScale;
	private float shieldHealth = 1f; 
	private float shieldCooldownTimer = 0f;
	private bool shieldEnabled = false;
	private Unit parentUnit;

	private ParticleSystem hitEffect;
	private bool hitEffectOn = false;
	private ParticleSystem activateEffect;
	private ParticleSystem deactivateEffect;

	void Awake() {
		parentUnit = transform.parent.GetComponent<Unit>();
		hitEffect = transform.parent.FindChild("ShieldHit").GetComponent<ParticleSystem>();
		activateEffect = transform.parent.FindChild("ShieldActivate").GetComponent<ParticleSystem>();
		deactivateEffect = transform.parent.FindChild("ShieldDeactivate").GetComponent<ParticleSystem>();
		EnableShield(false);
	}

	void Start () {
		// Sets the capacity in damage points: a level 1 unit gets 2^1*4 = 8, so a 2-damage hit
		// removes 0.25 health.
		shieldDamageScale = Mathf.Pow(2, parentUnit.Level) * 4;
		hitEffect.startSize = particleSystem.startSize;
		activateEffect.startSize = particleSystem.startSize;
		deactivateEffect.startSize = particleSystem.startSize;
	}
	
	void Update () {

		if (shieldCooldownTimer > 0)
			shieldCooldownTimer -= Time.deltaTime;

		if (shieldHealth < 1 && shieldCooldownTimer <= 0) {
			shieldHealth += Time.deltaTime * shieldRecoveryRate;
			shieldHealth = Mathf.Min(shieldHealth, 1);
			if (shieldEnabled) {
				collider2D.enabled = true;
				particleSystem.enableEmission = true;
			}
		}

		// While the shield is broken, the charge effect and sound start once the remaining
		// cooldown is no longer than the effect's duration, so the effect plays out as recovery
		// begins.
		if (shieldHealth <= 0 && 0 < shieldCooldownTimer && shieldCooldownTimer <= activateEffect.duration) {
			if (!activateEffect.isPlaying) {
				activateEffect.Play();
				MasterAudio.PlaySound3DAtTransformAndForget("BubbleShieldCharge", transform);
			}
		}

		if (hitEffectOn) {
			if (!hitEffect.isPlaying) {
				hitEffectOn = false;
				if (shieldEnabled && shieldHealth > 0) {
					particleSystem.enableEmission = true;
				}
			}
		}
	}

	public bool IsDamageableBy(Unit culpritUnit) {
		if (culpritUnit != null)
			return culpritUnit.Cluster != parentUnit.Cluster;
		return true;
	}

	public bool TakeDamage(float damage, Unit culpritUnit) {
		if (!shieldEnabled)
			return false;

		// Health is clamped at 0. Every hit, whether it breaks the shield or not, resets the
		// cooldown and passes the raw damage on to the parent cluster.
		shieldHealth -= damage / shieldDamageScale;
		shieldHealth = Mathf.Max(shieldHealth, 0);

		if (shieldHealth <= 0) {
			collider2D.enabled = false;
			particleSystem.enableEmission = false;
			deactivateEffect.Play();
			MasterAudio.PlaySound3DAtTransformAndForget("BubbleShieldBroken", transform);
		} else {
			particleSystem.enableEmission = false;
			particleSystem.Clear();
			hitEffect.Play();
			hitEffectOn = true;
		}

		shieldCooldownTimer = shieldCooldownTime;
		parentUnit.Cluster.OnTakeDamage(damage, null);
		return false;
	}

	public string GetDescription() {
		return "Shield Health " + shieldHealth * shieldDamageScale + "/" + shieldDamageScale;
	}

	public void EnableShield(bool enable) {
		shieldEnabled = enable;
		// Enabling a broken shield only sets the flag, and Update turns the collider and emission
		// on once health starts to regrow.
		if (!enable || (enable && shieldHealth > 0)) {
			collider2D.enabled = enable;
			particleSystem.enableEmission = enable;
			if (enable) {
				MasterAudio.PlaySound3DAtTransformAndForget("BubbleShieldCharge", transform);
			}
		}
	}

	public Unit GetParentUnit() {
		return parentUnit;
	}
}
