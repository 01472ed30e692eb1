/*
 * Builds in code the objects that the game scripts look up or receive. Register makes the shared
 * UI and player trees, takes them out of the scene as prefabs and registers four scene builders.
 * Each builder runs when its scene loads and wires its manager to those prefabs through private
 * fields. Register must run before any scene loads, because the builders read the static fields it
 * fills.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

// The scenes and prefabs that the Unity editor would hold, in their plainest form: no art, a sprite is a blank placeholder with a name.
public static class Scenes
{
	/// <summary>
	/// Prefab roots made once by Register and handed to every later load of a scene, so all loads
	/// share the same instances.
	/// </summary>
	static GameObject fade, multiUI, playerUI, player, ragdoll;
	static Sprite[] mapSprites = { new Sprite { name = "Nuketown" }, new Sprite { name = "Forest" } };

	static GameObject Make(string name, GameObject parent, params Type[] types)
	{
		GameObject g = new GameObject(name, types);
		g.transform.SetParent(parent ? parent.transform : null);
		return g;
	}

	/// <summary>
	/// RectTransform goes first so that AddComponent swaps it in for the default Transform at index
	/// 0, making it the object's transform.
	/// </summary>
	static GameObject UI(string name, GameObject parent, params Type[] types) => Make(name, parent, types.Prepend(typeof(RectTransform)).ToArray());

	static T Add<T>(string name, GameObject parent) where T : Component => UI(name, parent, typeof(T)).GetComponent<T>();

	// A serialized field, set as the editor would.
	static void Set(object target, string field, object value) => target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, value);

	/// <summary>
	/// Returns its argument so that a Make call can be wrapped in place, as for the ragdoll.
	/// </summary>
	static GameObject Asset(GameObject g)
	{
		Engine.Asset(g);
		return g;
	}

	public static void Register()
	{
		fade = UI("Fade", null);
		UI("Screen", fade, typeof(Image));
		Asset(fade);

		multiUI = UI("MultiUI", null);
		foreach (string button in new[] { "QuitButton", "HostButton", "JoinButton", "RefreshButton" }) UI(button, multiUI, typeof(Button));
		UI("ServerNameInput", multiUI, typeof(InputField));
		Checklist checklist = Add<Checklist>("ServerChecklist", multiUI);
		Toggle template = Add<Toggle>("Template", checklist.gameObject);
		UI("Col_1", template.gameObject, typeof(Text));
		UI("Col_2", template.gameObject, typeof(Text));
		Set(checklist, "template", template);
		UI("OptionsButton", multiUI, typeof(Button));
		GameObject optionsMenu = UI("OptionsMenu", multiUI);
		Dropdown mapDropDown = Add<Dropdown>("MapDropDown", optionsMenu);
		mapDropDown.captionText = Add<Text>("Label", mapDropDown.gameObject);
		// The options are the sprite names in order, so option i names mapSprites[i]; MapText and
		// MapImage start in step with option 0.
		mapDropDown.options.AddRange(mapSprites.Select(s => s.name));
		mapDropDown.value = 0;
		UI("BackButton", optionsMenu, typeof(Button));
		Add<Text>("MapText", multiUI).text = "Nuketown";
		Add<Image>("MapImage", multiUI).sprite = mapSprites[0];
		Asset(multiUI);

		playerUI = UI("PlayerUI", null);
		UI("HealthBarSlider", playerUI, typeof(Slider));
		UI("RespawnText", playerUI, typeof(Text));
		Add<Image>("HurtImage", playerUI).color = new Color(1, 0, 0, 1);
		UI("LeaveButton", UI("PauseMenu", playerUI), typeof(Button));
		GameObject playerList = UI("PlayerListMenu", playerUI);
		foreach (string text in new[] { "NameText", "KillsText", "DeathsText" }) UI(text, playerList, typeof(Text));
		Asset(playerUI);

		ragdoll = Asset(Make("Ragdoll", null, typeof(GameObjectDespawn)));

		// With center y -1.63 and height 6.77, the box bottom sits 1.63 + 3.385 = 5.015 below the
		// root, so CharacterController.Move grounds the root at y 5.015, just under the spawn
		// height 6 used in Map.
		player = Make("Player", null, typeof(CharacterController), typeof(NetworkIdentity), typeof(PlayerManager), typeof(PlayerMovement), typeof(PlayerAction), typeof(PlayerNetwork));
		player.tag = "Player";
		CharacterController contr = player.GetComponent<CharacterController>();
		contr.center = new Vector3(0, -1.63f, 0);
		contr.height = 6.77f;
		contr.radius = 1;
		GameObject mesh = Make("Mesh", player);
		GameObject legs = Make("Legs", player, typeof(Animator));
		legs.transform.localPosition = new Vector3(0, -3.32f, 0);
		GameObject playerCamera = Make("Camera", player);
		playerCamera.transform.localPosition = new Vector3(0, 1, 0);
		Make("Gun", playerCamera, typeof(PlayerSlerp));
		// PlayerManager and PlayerNetwork both get these two behaviours; on Instantiate, Remap
		// builds a fresh array for each field, pointing at the copy's own components.
		Behaviour[] localOnly = { player.GetComponent<PlayerMovement>(), player.GetComponent<PlayerAction>() };
		PlayerManager manager = player.GetComponent<PlayerManager>();
		Set(manager, "playerMesh", new[] { mesh, legs });
		Set(manager, "deathDisableAttributes", localOnly);
		Set(manager, "ragdoll", ragdoll);
		Set(localOnly[0], "anim", legs.GetComponent<Animator>());
		Set(localOnly[0], "playerCamera", playerCamera.transform);
		Set(localOnly[0], "legs", legs.transform);
		Set(localOnly[1], "RayCastSpawn", Make("RayCastSpawn", playerCamera));
		// -1 sets every bit, so Physics.RaycastAll accepts objects on any layer.
		Set(localOnly[1], "mask", (LayerMask)(-1));
		PlayerNetwork network = player.GetComponent<PlayerNetwork>();
		Set(network, "disableAttributes", localOnly);
		Set(network, "disableGameobjects", new[] { playerCamera });
		Set(network, "enableGameobjects", new[] { mesh });
		Asset(player);

		// The two map scenes bear the same names as the entries of mapSprites.
		Engine.AddScene("Menu", Menu);
		Engine.AddScene("Multi", Multi);
		Engine.AddScene("Nuketown", () => Map(0));
		Engine.AddScene("Forest", () => Map(40));
	}

	static void Menu()
	{
		// Fields set here are in place before Awake, because Engine.Load sends Awake only after
		// the builder returns.
		MenuManager menu = Make("MenuManager", null, typeof(MenuManager)).GetComponent<MenuManager>();
		Set(menu, "fade", fade);
		GameObject canvas = UI("Canvas", null);
		Add<Button>("SoloButton", canvas).onClick.AddListener(menu.Solo);
		Add<Button>("MultiplayerButton", canvas).onClick.AddListener(menu.Multiplayer);
		Add<Button>("ZombiesButton", canvas).onClick.AddListener(menu.Zombies);
		Add<Button>("QuitButton", canvas).onClick.AddListener(menu.Quit);
	}

	static void Multi()
	{
		// NetworkDiscovery sits on the same object as the manager, so it is destroyed along with
		// it when the scene is unloaded.
		MatchManager match = Make("MatchManager", null, typeof(MatchManager), typeof(NetworkDiscovery)).GetComponent<MatchManager>();
		Set(match, "multiUI", multiUI);
		Set(match, "playerUI", playerUI);
		Set(match, "fade", fade);
		Set(match, "mapSprites", mapSprites);
		match.playerPrefab = player;
		// The offline scene is this same scene.
		match.offlineScene = "Multi";
	}

	// Two spawn points on one line, so that the second player stands in front of the first one's camera.
	static void Map(float x)
	{
		Make("GameManager", null, typeof(GameManager));
		for (int i = 0; i < 2; i++)
		{
			GameObject spawnpoint = Make("Spawnpoint", null, typeof(NetworkStartPosition));
			spawnpoint.tag = "Spawnpoint";
			// Nuketown gives (0, 6, 0) and (0, 6, 15), and Forest the same at x 40; SpawnPlayer
			// hands them out in turn, counting from a nextStart that Begin resets to 0.
			spawnpoint.transform.localPosition = new Vector3(x, 6, 15 * i);
		}
	}
}
