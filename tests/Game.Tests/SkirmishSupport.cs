using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using Xunit;

/// <summary>
/// Shared setup of the skirmish tests (J5, J11, J12, J13, J31): behind the version check (from the
/// game scene), main menu → versus AI → Start, until the level runs with both bases and the loading
/// window is closed; then input through the Input stand-in at the screen point of a world point, as
/// HumanPlayer reads it.
/// </summary>
internal sealed class SkirmishSession : IDisposable
{
	public const string MapScene = "SkirmishMap_IceLake_1v1";

	readonly string _dataPath;

	public HumanPlayer Human { get; private set; }
	public WarpartyPlayer Enemy { get; private set; }

	public SkirmishSession() : this(null, MapScene) { }

	/// <summary>The same start, with the lobby (its root object) set up by inLobby before Start is clicked, and the map scene it leads to.</summary>
	public SkirmishSession(Action<GameObject> inLobby, string mapScene = MapScene)
	{
		_dataPath = Path.Combine(Path.GetTempPath(), "skirmish-" + Guid.NewGuid().ToString("N"));
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", _dataPath);
		// The game's singletons and loaded data start as in a new process (assets of an earlier
		// boot are destroyed by the engine's reset).
		Engine.Reset();
		GameTestSupport.ForgetGameStatics();
		Engine.Boot("GameScene");
		Assert.True(Engine.StepUntil(() => MainMenuWindow.instance != null && GameObject.Find("Canvas/MainMenu") != null, 600), "the main menu did not open");

		GameObject.Find("Canvas/MainMenu").transform.Find("Panel/AISkirmishButton").GetComponent<Button>().onClick.Invoke();
		Button start = null;
		Assert.True(Engine.StepUntil(() => (start = StartButton()) != null && start.gameObject.activeInHierarchy && start.interactable, 300), "the lobby's start button did not become usable");
		inLobby?.Invoke(GameObject.Find("Canvas/LobbyWindow"));
		start.onClick.Invoke();

		Assert.True(Engine.StepUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == mapScene, 600), "the map did not load");
		Assert.True(Engine.StepUntil(() => WarpartyPlayer.AllGamePlayers.Count == 2 && WindowManager.Instance.LoadingWindowActive == false
			&& WarpartyPlayer.AllGamePlayers.All(p => p.oSpawnpoint != null), 1500), "the loading window did not close");
		Human = (HumanPlayer)WarpartyPlayer.Local;
		Enemy = WarpartyPlayer.AllGamePlayers.First(p => p != Human);
	}

	static Button StartButton()
	{
		GameObject lobby = GameObject.Find("Canvas/LobbyWindow");
		return lobby == null ? null : lobby.GetComponentsInChildren<Button>(true).FirstOrDefault(b => b.name == "StartGameButton");
	}

	public List<BaseEntity> Entities(WarpartyPlayer owner) => LevelCollectionManager.Instance.GetPlayerEntities(owner).Where(e => e != null).ToList();

	public static string FactionFolder(WarpartyPlayer p)
	{
		switch (p.GetPlayerFactionType())
		{
			case ChooseFactionType.FactionType_FactionMika: return "Mika";
			case ChooseFactionType.FactionType_FactionChar: return "Char";
			default: return "Sage";
		}
	}

	/// <summary>Creates a unit of the owner's faction ("Warrior", "Villager") as the game's producers do.</summary>
	public BaseEntity Spawn(WarpartyPlayer owner, string unit, Vector3 position)
	{
		string f = FactionFolder(owner);
		BaseEntity prefab = Resources.Load<GameObject>("Prefabs/Entities/" + f + "/" + f + " " + unit).GetComponent<BaseEntity>();
		BaseEntity e = Utility.CreateEntity(position, Quaternion.identity, prefab, owner);
		Engine.Step(2);
		return e;
	}

	/// <summary>Selects the entities and returns the HUD action button the panel linked to the named construction ability.</summary>
	public ActionButton ActionButtonFor(string abilityName, params BaseEntity[] selection)
	{
		Human.SelectGroup(selection.ToList());
		ActionButton button = null;
		Assert.True(Engine.StepUntil(() => (button = UnityEngine.Object.FindObjectsOfType<ActionButton>(true)
			.FirstOrDefault(b => b.ConstructionAbility != null && b.ConstructionAbility.sName == abilityName)) != null, 60),
			"the action panel shows no button for " + abilityName);
		return button;
	}

	/// <summary>A mouse click (0 left, 1 right) at the screen point where the game camera sees the world point.</summary>
	public void ClickAt(int button, Vector3 world)
	{
		GameCamera.Instance.InstantFocusOnTargetLocation(world);
		Engine.Step(1);
		InputSim.ClickMouse(button, GameCamera.MainCamera.WorldToScreenPoint(world));
		Engine.Step(1);
	}

	/// <summary>A box dragged with the left mouse button between the screen points of two world points.</summary>
	public void DragSelect(Vector3 worldFrom, Vector3 worldTo)
	{
		GameCamera.Instance.InstantFocusOnTargetLocation((worldFrom + worldTo) / 2f);
		Engine.Step(1);
		InputSim.SetMousePosition(GameCamera.MainCamera.WorldToScreenPoint(worldFrom));
		InputSim.PressMouse(0);
		Engine.Step(3);
		InputSim.SetMousePosition(GameCamera.MainCamera.WorldToScreenPoint(worldTo));
		Engine.Step(3);
		InputSim.ReleaseMouse(0);
		Engine.Step(2);
	}

	public void Dispose()
	{
		InputSim.Reset();
		Engine.Reset();
		GameTestSupport.ForgetGameStatics();
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
		try { Directory.Delete(_dataPath, true); } catch (Exception) { }
	}
}
