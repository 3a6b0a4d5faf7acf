// Airship mode (jobs A1-A8): the shipped airship tables, the device level rule, the airship battle's damage rule.
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AirshipTests
{
	// the airship tables as the persistent data object holds them, loaded from the shipped Resources/GameData
	static void LoadTables()
	{
		GameObject data = new GameObject("AirshipData");
		data.AddComponent<AS_AirShipDefine>();
		data.AddComponent<AS_AirShipDeviceTable>();
		data.AddComponent<AS_AirShipSkillTable>();
		data.AddComponent<AS_AirshipQuestTable>();
		data.AddComponent<AS_AirShipEnemyTable>();
		data.AddComponent<AS_AirShipWorldBossTable>();
		Engine.Run(0.5f);
	}

	[Fact]
	public void ShippedAirshipTablesLoadInTheFormTheirLoadersRead()
	{
		using (new TestGame())
		{
			LoadTables();
			Assert.Empty(Engine.Exceptions);
			Assert.Equal(502, AS_AirShipDefine.Instance().expItemID);
			Assert.NotNull(AS_AirShipDefine.Instance().FindAction(0));	// the ship with no majority element
			Assert.Equal(2, AS_AirShipDefine.Instance().FindAction((int)AS_Element.ELE_WATER).element);
			for (int device = 1; device <= 8; device++)
				Assert.Equal(5, AS_AirShipDeviceTable.Instance().FindDevice(device).statTable.Count);
			Assert.Equal(5000, AS_AirShipDeviceTable.Instance().FindDevice(99).statTable[4].stat.HP);	// the hull
			Assert.Equal(6, AS_AirShipSkillTable.Instance().FindCaptainSkill(3));
			Assert.Equal(AS_SkillTargetType.FRACTION, AS_AirShipSkillTable.Instance().Find(4).target);
			AS_AirShipQuestDefine quest = AS_AirshipQuestTable.Instance().Find(1);
			Assert.Equal(new List<int> { 3, 4 }, quest.pointList[2].nextPoint);
			Assert.Equal(4000, AS_AirShipEnemyTable.Instance().Find(3).stat.HP);
			Assert.Equal(200000, AS_AirShipWorldBossTable.Instance().Find(1).hp);
		}
	}

	[Fact]
	public void DeviceLevelIsTheLastLevelWhoseExpIsReached()
	{
		using (new TestGame())
		{
			LoadTables();
			AS_AirShipDefine define = AS_AirShipDefine.Instance();
			Assert.Equal(0, define.FindExpDefineIndexByExp(99));
			Assert.Equal(1, define.FindExpDefineIndexByExp(100));
			Assert.Equal(2, define.FindExpDefineIndexByExp(599));
			Assert.Equal(4, define.FindExpDefineIndexByExp(100000));	// capped at the top level
			Assert.Equal(200, define.FindExpDefine(1).expDef);		// exp from level 2 to level 3
		}
	}

	// a ship of the airship battle with its stats and element
	static AS_AirshipBattleAIClass Ship(int hp, int def, AS_Element element)
	{
		AS_AirshipBattleAIClass ship = new GameObject("Ship").AddComponent<AS_AirshipBattleAIClass>();
		ship.SetStat(new AS_LevelStat { HP = hp, DEF = def });
		ship.ValiFinalStat();
		ship.SetElement((int)element);
		return ship;
	}

	[Fact]
	public void BattleDamageIsCutByDefenseAndElement()
	{
		using (new TestGame())
		{
			Assert.Equal(800, Ship(10000, 6250, AS_Element.ELE_NONE).AddDamage(1000, (int)AS_Element.ELE_FIRE));	// 1000 / (1 + 6250/25000)
			Assert.Equal(1000, Ship(10000, 6250, AS_Element.ELE_NONE).AddDamage(1000, 0, true));				// defense ignored
			Assert.Equal(1300, Ship(10000, 0, AS_Element.ELE_FIRE).AddDamage(1000, (int)AS_Element.ELE_WATER));	// water beats fire
			Assert.Equal(700, Ship(10000, 0, AS_Element.ELE_WATER).AddDamage(1000, (int)AS_Element.ELE_FIRE));
			Assert.Equal(850, Ship(10000, 0, AS_Element.ELE_DARK).AddDamage(1000, (int)AS_Element.ELE_DARK));
			AS_AirshipBattleAIClass ship = Ship(500, 0, AS_Element.ELE_NONE);
			ship.AddDamage(800, 0);
			Assert.Equal(0, ship.GetHP());	// never below zero
		}
	}

	// an airship battle (UIPrefabs/AirshipBattleLayer) against one enemy, fought to its end
	static AS_AirshipBattleClass Fight(int enemy)
	{
		LoadTables();
		new GameObject("AssetsBundle").AddComponent<AS_AssetsBundleManageClass>();	// the home scene's icon loader
		AS_AirshipBattleClass.CreateUI();
		AS_AirshipBattleClass.instance.Show(enemy, new float[] { 1, 1, 1, 1 });
		Engine.Run(100f);
		return AS_AirshipBattleClass.instance;
	}

	[Fact]
	public void BattleIsWonWhenTheEnemyShipFallsInTime()
	{
		using (new TestGame())
		{
			AS_AirshipBattleClass battle = Fight(1);
			Assert.True(battle.isFinish);
			Assert.True(battle.isWin);
			Assert.True(AS_GlobalData.Instance.airshipData.AirshipHP > 0);	// the ship's HP is carried to the next battle of the route
		}
	}

	[Fact]
	public void BattleIsLostWhenTheShipFalls()
	{
		using (new TestGame())
		{
			AS_AirshipBattleClass battle = Fight(4);
			Assert.True(battle.isFinish);
			Assert.False(battle.isWin);
			Assert.Equal(0, AS_GlobalData.Instance.airshipData.AirshipHP);
		}
	}
}
