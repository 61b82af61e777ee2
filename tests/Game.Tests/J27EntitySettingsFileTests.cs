using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>
/// J27: the entity settings file is written from the shipped entities (GameSettingsContainer.FixFileErrors
/// gathers their SerializeStats/SerializeSettings, SerializeGameSettings writes the CSV); with one unit's
/// health changed and the file in the data folder, the server's human player loads it when it starts
/// (HumanPlayer.OnStartServer → LoadExternalEntitySettings) and that unit spawns with the new health.
/// </summary>
public class J27EntitySettingsFileTests
{
	const string FileName = "EntitySettings.csv";

	[Fact]
	public void ChangedHealthInTheWrittenFileReachesTheSpawnedUnit()
	{
		// Written from the shipped entity prefabs.
		Engine.Reset();
		Assert.NotEmpty(Resources.LoadAll<GameObject>("Prefabs/Entities"));
		GameSettingsContainer written = new GameSettingsContainer();
		written.FixFileErrors();
		StringBuilder csv = new StringBuilder();
		written.SerializeGameSettings(csv);
		string[] lines = csv.ToString().Replace("\r", "").TrimEnd('\n').Split('\n');
		int warrior = Array.FindIndex(lines, l => l.Split(',')[0] == "Mika Warrior");
		Assert.True(warrior >= 0, "the Mika Warrior is not in the written file");
		int health = Array.FindIndex(lines, warrior + 1, l => l.StartsWith(",,,fMaxHealth,"));
		int nextEntity = Array.FindIndex(lines, warrior + 1, l => l.Split(',')[0] != "");
		Assert.True(health > warrior && (nextEntity < 0 || health < nextEntity), "no health row for the Mika Warrior");
		int shippedHealth = Resources.Load<GameObject>("Prefabs/Entities/Mika/Mika Warrior").GetComponent<EntityHealthComponent>().MaxHealth;
		Assert.Equal(shippedHealth.ToString(), lines[health].Split(',')[4]);
		int villagerHealth = Resources.Load<GameObject>("Prefabs/Entities/Mika/Mika Villager").GetComponent<EntityHealthComponent>().MaxHealth;
		Assert.Contains(lines, l => l.Split(',')[0] == "Mika Villager");
		// What the reader must take back: every written entity that has stats, with the same stat lists.
		string[] withStats = written.aEntitySettings.Where(kv => kv.Value.oStatboostCollection.Count > 0)
			.Select(kv => kv.Key + ":" + string.Join("+", kv.Value.oStatboostCollection.Keys.Select(t => t.Name).OrderBy(n => n))).OrderBy(k => k).ToArray();
		Assert.NotEmpty(withStats);
		Engine.Reset();

		// One unit's health changed.
		const int changedHealth = 345;
		string[] cells = lines[health].Split(',');
		cells[4] = changedHealth.ToString();
		lines[health] = string.Join(",", cells);
		// Saved as an editor may leave it, with a blank last line.
		string text = string.Join("\n", lines) + "\n\n";

		// The file lies in the data folder before the game starts (first frame of the session).
		string placed = null;
		Action place = () =>
		{
			if (placed != null || Environment.GetEnvironmentVariable("GAME_DATA_PATH") == null)
				return;
			Directory.CreateDirectory(Application.persistentDataPath);
			placed = Path.Combine(Application.persistentDataPath, FileName);
			File.WriteAllText(placed, text);
		};
		Engine.OnPreUpdate += place;
		try
		{
			using (var s = new SkirmishSession())
			{
				Assert.NotNull(placed);
				Assert.NotNull(s.Human.oExternalEntitySettings);
				Assert.Equal(withStats, s.Human.oExternalEntitySettings.aEntitySettings
					.Select(kv => kv.Key + ":" + string.Join("+", kv.Value.oStatboostCollection.Keys.Select(t => t.Name).OrderBy(n => n))).OrderBy(k => k).ToArray());
				Assert.True(s.Human.GetAlternateEntitySetting("Mika Warrior", out GameSettingsContainer.EntityBaseSettings settings));
				Assert.True(settings.oStatboostCollection.ContainsKey(typeof(DefenseStatList)));

				Vector3 home = s.Human.oSpawnpoint.transform.position;
				BaseEntity changed = Utility.CreateEntity(home + new Vector3(8, 0, 0), Quaternion.identity, Resources.Load<GameObject>("Prefabs/Entities/Mika/Mika Warrior").GetComponent<BaseEntity>(), s.Human);
				BaseEntity other = Utility.CreateEntity(home + new Vector3(8, 0, 2), Quaternion.identity, Resources.Load<GameObject>("Prefabs/Entities/Mika/Mika Villager").GetComponent<BaseEntity>(), s.Human);
				Engine.Step(2);
				Assert.Equal(changedHealth, changed.HealthComponent.MaxHealth);
				Assert.Equal(changedHealth, changed.HealthComponent.GetHealth());
				Assert.Equal(villagerHealth, other.HealthComponent.MaxHealth);
				// The prefab itself keeps the shipped value.
				Assert.Equal(shippedHealth, Resources.Load<GameObject>("Prefabs/Entities/Mika/Mika Warrior").GetComponent<EntityHealthComponent>().MaxHealth);
				// The AI player has no settings file of its own.
				Assert.Null(s.Enemy.oExternalEntitySettings);
			}
		}
		finally
		{
			Engine.OnPreUpdate -= place;
		}
	}

	[Fact]
	public void XmlBlockWithWhitespaceAndClosingTagsKeepsItsValues()
	{
		// An entity block as an editor writes it: indented, with separate closing tags.
		const string xml = "<?xml version=\"1.0\"?><Entities><Unit>\n <Stats>\n  <EntityStatList fMovementSpeed=\"1\" fVisionRange=\"2\"></EntityStatList>\n </Stats>\n"
			+ " <Settings>\n  <EntityHealthComponent MaxHealth=\"345\"></EntityHealthComponent>\n </Settings>\n</Unit></Entities>";
		GameSettingsContainer read = new GameSettingsContainer();
		read.ReadEntityFromXML(System.Xml.XmlReader.Create(new StringReader(xml)));
		GameSettingsContainer.EntityBaseSettings unit = read.aEntitySettings["Unit"];
		Assert.Equal(2f, ((GenericStatboost<EntityStatList>)unit.oStatboostCollection[typeof(EntityStatList)]).Statlist.VisionRange);
		Assert.Equal(new[] { "EntityHealthComponent" }, unit.oComponentSettings.Keys.ToArray());
		Assert.Equal("345", unit.oComponentSettings["EntityHealthComponent"].oSettingsCollection["MaxHealth"]);

		// A dot-decimal stat reads the same on a machine whose culture writes a decimal comma.
		System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
		try
		{
			System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
			read.ReadEntityFromXML(System.Xml.XmlReader.Create(new StringReader(xml.Replace("fMovementSpeed=\"1\"", "fMovementSpeed=\"1.5\""))));
			Assert.Equal(1.5f, ((GenericStatboost<EntityStatList>)read.aEntitySettings["Unit"].oStatboostCollection[typeof(EntityStatList)]).Statlist.MovementSpeed);
		}
		finally { System.Globalization.CultureInfo.CurrentCulture = culture; }
	}
}
