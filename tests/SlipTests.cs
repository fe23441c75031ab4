// Kill rewards, colour tags and turrets striking back, each played through the game.
using System.Linq;
using UnityEngine;
using Xunit;

public class SlipTests
{
	[Fact]
	public void PlayerKillLeavesCashWorthTheRewardThatPaysOnPickup()
	{
		using var play = UnitTests.KitSelect();
		Global g = Global.Instance;
		g.population.aiLowLevelQuota = 0;
		play.Do("click Jump", "wait 17");
		AIShip enemy = Object.FindObjectOfType<AIShip>();
		int reward = g.aiRewardBase + g.aiRewardIncremental * enemy.Level;
		PickupCash[] before = Object.FindObjectsOfType<PickupCash>();
		Vector3 at = enemy.transform.position;
		Assert.True(enemy.heart.TakeDamage(1e9f, g.playerShip.heart));
		play.Do("wait 0.1");
		PickupCash cash = Object.FindObjectsOfType<PickupCash>().Single(c => !before.Contains(c));
		Assert.Equal(reward, cash.value);
		Assert.Equal(at, cash.transform.position);
		int currency = PersistentState.Instance.MetagameCurrency;
		cash.transform.position = g.playerShip.transform.position;
		play.Do("wait 0.2");
		Assert.True(cash == null);
		Assert.Equal(currency + reward, PersistentState.Instance.MetagameCurrency);
	}

	[Fact]
	public void CaptionAndObjectiveColourTagsHaveEightHexDigits()
	{
		using var play = UnitTests.KitSelect();
		Global g = Global.Instance;
		for (int i = 0; i < g.levelColors.Length; i++)
			g.levelColors[i] = new Color(1, 0, 0);
		g.population.aiLowLevelQuota = 0;
		play.Do("click Jump", "wait 25");
		AIShip enemy = Object.FindObjectOfType<AIShip>();
		UiShipCaption caption = Object.FindObjectsOfType<UiShipCaption>().Single(c => c.ship == enemy);
		Assert.Equal("<color=#FF0000FF>Level " + (enemy.Level + 1) + "</color>", caption.text.text);
		Assert.Equal("Destroy a <color=#FF0000FF>Level 2+</color> enemy", SceneReferences.Instance.objective.text);
	}

	// A turret built in play (the kit's units are unlocked for enemies by then). Stunned twice over, or touched by
	// the ship while stunned, it comes back to its attack. With the player ship gone it floats; once the ship is
	// back, a hit from it starts the attack again.
	[Fact]
	public void DamagedTurretWithWeaponsBeginsItsAttack()
	{
		using var play = UnitTests.KitSelect();
		Global g = Global.Instance;
		Scenario turrets = g.difficulties[0].randomScenarios[1].scenarios[0].scenario;
		AITurret prefab = turrets.stageObjectSets[0].stageObject.GetComponent<AITurret>();
		play.Do("click Jump", "wait 8");
		AITurret turret = Object.Instantiate(prefab, new Vector3(0, 15, 0), Quaternion.identity) as AITurret;
		play.Do("wait 0.5");
		Assert.True(turret.GetWeaponCount() > 0);
		Assert.Equal("Attack", turret.GetCurrentBehaviorLabel());
		PlayerShip ship = g.playerShip;
		turret.Stun(0.2f);
		play.Do("wait 0.1");
		turret.Stun(0.2f);
		turret.OnCollide(ship);
		Assert.Equal("Stay", turret.GetCurrentBehaviorLabel());
		play.Do("wait 0.5");
		Assert.Equal("Attack", turret.GetCurrentBehaviorLabel());

		g.playerShip = null;
		play.Do("wait 0.5");
		g.playerShip = ship;
		Assert.Equal("Float", turret.GetCurrentBehaviorLabel());
		turret.heart.TakeDamage(0.1f, ship.heart);
		Assert.Equal("Attack", turret.GetCurrentBehaviorLabel());
	}
}
