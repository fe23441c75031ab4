// The jobs of Unit and its siblings, on the player ship of the "default" scene.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

public class UnitTests
{
	// The game scene past the tutorial: kit select, with the first kit's modules floating as debris.
	public static Play KitSelect()
	{
		Play play = new Play(null);
		PlayerPrefs.SetInt("Tutorial", 1);
		EngineHost.LoadScene("default");
		play.Do("wait 1");
		return play;
	}

	static PlayerShip Ship { get { return Global.Instance.playerShip; } }

	// A new unit of the named prefab attached, as the game's builders do, at a side of a cell of another.
	static Unit Add(string name, Unit on, int x, int y, IntVector2 direction, int level = 0)
	{
		Unit unit = UnlockManager.Instance.UnitLookup[name].NewUnit(level);
		unit.Attach(on.GetAttachPoint(new IntVector2(x, y), direction), false);
		return unit;
	}

	// Every cell of the cluster with its unit and level, sorted.
	static string Cells(Cluster cluster)
	{
		List<string> cells = new List<string>();
		foreach (Unit unit in cluster.GetUnits())
			foreach (IntVector2 p in unit.GridPoints)
				cells.Add(p + " " + unit.serializedName + " " + unit.Level);
		cells.Sort();
		return string.Join("\n", cells);
	}

	static string Num(float v)
	{
		return v.ToString(CultureInfo.InvariantCulture);
	}

	// Through ships.dat: IntVector2 cells survive serialization and still find their grid keys.
	[Fact]
	public void ShipRebuiltFromSavedBlueprintHasTheSameUnitsInTheSameCells()
	{
		using var play = KitSelect();
		Unit column = Add("Girder1x2", Ship.heart, 0, 0, IntVector2.up, 1);
		Unit arm = Add("Girder1x3", column, 0, 2, IntVector2.right, 2);
		Add("Launcher", arm, 3, 2, IntVector2.up);
		Add("Thruster", Ship.heart, 0, 0, IntVector2.down, 3);
		Add("Deck", Ship.heart, 0, 0, IntVector2.left);
		string built = Cells(Ship);
		Assert.Equal(11, built.Split('\n').Length);

		PersistentState.Instance.SaveToShipHistory();
		PersistentState.Instance.SaveShipHistory();
		Global.Instance.Sandbox();
		play.Do("wait 1");
		Assert.Equal(Global.State.ShipHistory, Global.Instance.GetState());
		Assert.Equal(built, Cells(Ship));
	}

	[Fact]
	public void DebrisUnitDraggedToTheShipJoinsItsGridAndMass()
	{
		using var play = KitSelect();
		Unit girder = Object.FindObjectsOfType<Girder>().First(u => u.length == 1 && u.Cluster.IsDebrisCluster());
		float mass = Ship.rigidbody2D.mass;
		Vector3 p = girder.transform.position;
		// to the heart's side that faces it, so the path is clear
		IntVector2 cell = Mathf.Abs(p.x) > Mathf.Abs(p.y) ? new IntVector2(p.x > 0 ? 1 : -1, 0) : new IntVector2(0, p.y > 0 ? 1 : -1);
		play.Do("mouse " + Num(p.x) + " " + Num(p.y), "drag " + Num(cell.x * 1.4f) + " " + Num(cell.y * 1.4f));
		Assert.Same(Ship, girder.Cluster);
		Assert.Same(girder, Ship.ReadGrid(cell));
		Assert.Equal(mass + girder.mass, Ship.rigidbody2D.mass, 3);

		// A loose 1x3 girder turns as a 1x3 box of its mass about its centre.
		Unit bar = UnlockManager.Instance.UnitLookup["Girder1x3"].NewUnit(0);
		bar.NewDebris();
		Assert.Equal(bar.mass * 10 / 12, bar.Cluster.rigidbody2D.inertia, 3);
	}

	[Fact]
	public void UnitDestroyedByDamageLeavesWhatHungFromItAsDebris()
	{
		using var play = KitSelect();
		Ship.invincible = Cluster.InvincibilityMode.None;
		Unit column = Add("Girder1x2", Ship.heart, 0, 0, IntVector2.up);
		Unit arm = Add("Girder1x3", column, 0, 2, IntVector2.right);
		Unit gun = Add("Launcher", arm, 3, 2, IntVector2.up);
		Add("Thruster", Ship.heart, 0, 0, IntVector2.down);
		float turn = (gun.transform.eulerAngles.z - arm.transform.eulerAngles.z + 360) % 360;
		Assert.False(column.TakeDamage(0.01f));
		Assert.True(column.TakeDamage(1000));
		play.Do("wait 0.5");
		Assert.True(column == null);
		Assert.Equal(2, Ship.GetUnitCount());
		Cluster debris = gun.Cluster;
		Assert.True(debris.IsDebrisCluster());
		Assert.Same(debris, arm.Cluster);
		Assert.Equal(2, debris.GetUnitCount());
		Assert.Equal(turn, (gun.transform.eulerAngles.z - arm.transform.eulerAngles.z + 360) % 360, 1);
	}

	[Fact]
	public void UpgradeClickBuysALevelAndRefusesWhenCurrencyIsShort()
	{
		using var play = KitSelect();
		Unit girder = Add("Girder1x1", Ship.heart, 0, 0, IntVector2.up);
		play.Do("click Jump", "wait 16", "click Upgrade", "wait 0.5");
		Assert.Equal(Global.State.Upgrade, Global.Instance.GetState());
		int cost = girder.GetUpgradeCost(0);
		PersistentState.Instance.MetagameCurrency = cost + 1;
		Vector3 p = girder.transform.position;
		play.Do("mouse " + Num(p.x) + " " + Num(p.y), "wait 0.1", "click");
		Assert.Equal(1, girder.Level);
		Assert.Equal(1, PersistentState.Instance.MetagameCurrency);
		play.Do("click");
		Assert.Equal(1, girder.Level);
		Assert.Equal(1, PersistentState.Instance.MetagameCurrency);
	}

	// Kit select keeps the ship wholly invincible; HeartOnly spares only the heart; SetInvincible runs out.
	[Fact]
	public void InvincibilityModesAndTimerRefuseDamage()
	{
		using var play = KitSelect();
		Unit girder = Add("Girder1x1", Ship.heart, 0, 0, IntVector2.up);
		Assert.False(girder.TakeDamage(0.5f));
		Assert.Equal(1f, girder.Health);
		Ship.invincible = Cluster.InvincibilityMode.HeartOnly;
		girder.TakeDamage(0.5f);
		Ship.heart.TakeDamage(0.5f);
		float health = girder.Health;
		Assert.True(health < 1);
		Assert.Equal(1f, Ship.heart.Health);
		girder.SetInvincible(1);
		girder.TakeDamage(0.5f);
		Assert.Equal(health, girder.Health);
		play.Do("wait 1.5");
		girder.TakeDamage(0.5f);
		Assert.True(girder.Health < health);
	}

	// A footprint over a taken cell is refused and the unit stays loose; launchers carry nothing.
	[Fact]
	public void AttachIsRefusedWhereCellsAreTaken()
	{
		using var play = KitSelect();
		Unit column = Add("Girder1x2", Ship.heart, 0, 0, IntVector2.up);
		Add("Girder1x1", column, 0, 2, IntVector2.right);
		AttachPoint point = column.GetAttachPoint(new IntVector2(0, 1), IntVector2.right);
		Unit deckPrefab = UnlockManager.Instance.UnitLookup["Deck"];
		Assert.False(point.IsAttachmentPossible(deckPrefab));
		Assert.True(point.IsAttachmentPossible(Global.Instance.refs.girderPrefab1x2));
		string before = Cells(Ship);
		Unit deck = deckPrefab.NewUnit(0);
		deck.Attach(point, false);
		Assert.Equal(before, Cells(Ship));
		Assert.True(deck.Cluster.IsDebrisCluster());
		Unit gun = Add("Launcher", Ship.heart, 0, 0, IntVector2.right);
		Assert.Null(gun.GetAttachPoint(new IntVector2(1, 0), IntVector2.right));
	}
}
