/*
 * Drives the game end to end through its scenes and scripts: the tests set simulated inputs, click
 * buttons by name, step whole engine frames, and then read scene names, UI text and player state.
 * The engine is one static world that all tests share, so tests run one at a time. Before every
 * test the constructor zeroes the inputs and reloads the Menu scene. The helpers build on one
 * another: Lobby opens the multiplayer scene, Host starts a game from it, and Until waits for
 * discovery broadcasts that do not arrive within a single frame.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The jobs, through the scenes and scripts as the start joins them: the engine is one static world.
public class GameTests
{
	/// <summary>
	/// Runs once, before the first test, so the scene table exists before any Application.LoadLevel
	/// call.
	/// </summary>
	static GameTests() => Scenes.Register();

	/// <summary>
	/// xUnit makes a new instance for every test, so this reset runs before each one and a key left
	/// held by an earlier test cannot leak into the next.
	/// </summary>
	public GameTests()
	{
		foreach (string input in new[] { "Vertical", "Run", "Jump", "Crouch", "Mouse X", "Mouse Y", "Mouse0", "K", "P", "Tab" }) Input.Set(input, 0);
		Application.LoadLevel("Menu");
		Engine.Frame();
	}

	static void Frames(float seconds)
	{
		// Steps round(seconds / deltaTime) frames; with a deltaTime of 0.02, for example, 0.4
		// seconds gives 20 frames, and less than half a frame gives none.
		for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++) Engine.Frame();
	}

	static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();
	static void Click(string name) => Find<Button>(name).onClick.Invoke();
	static PlayerManager Player(int id) => GameManager.GetPlayer("Player " + id);
	/// <summary>
	/// The cast throws if the singleton is some other NetworkManager.
	/// </summary>
	static MatchManager Match => (MatchManager)NetworkManager.singleton;

	static void Lobby()
	{
		Click("MultiplayerButton");
		// Leaves time for the switch to the Multi scene, which the callers then check.
		Frames(0.4f);
	}

	static PlayerManager Host(string serverName = "")
	{
		// An empty server name is kept on purpose; HostWithNoNameIsNamedByHostId relies on it to
		// get the default name.
		Lobby();
		Find<InputField>("ServerNameInput").text = serverName;
		Click("HostButton");
		Frames(1);
		return Player(1);
	}

	static bool Until(Func<bool> done)
	{
		// Polls at most 150 frames with 20 ms sleeps, about 3 seconds of wall time, then checks
		// once more, so a timeout gives false instead of throwing.
		for (int i = 0; i < 150 && !done(); i++)
		{
			Engine.Frame();
			Thread.Sleep(20);
		}
		return done();
	}

	static void PickMap(string map)
	{
		Click("OptionsButton");
		Dropdown maps = Find<Dropdown>("MapDropDown");
		// A map that is not in the list gives IndexOf -1, which the stub Dropdown then uses as an
		// index.
		maps.value = maps.options.IndexOf(map);
		Click("BackButton");
	}

	// Pitch and yaw, in degrees, of a local rotation.
	static (double pitch, double yaw) Angles(Transform t)
	{
		// f is the local forward axis; for example, f = (1, 0, 0) gives yaw 90 and pitch 0.
		Vector3 f = t.localRotation * new Vector3(0, 0, 1);
		// The minus sign makes a forward axis that tilts up (positive f.y) come out as a negative
		// pitch.
		return (Math.Asin(-f.y) * 180 / Math.PI, Math.Atan2(f.x, f.z) * 180 / Math.PI);
	}

	[Fact]
	public void StartFadesInTheMenuAndMultiplayerLoadsTheLobby()
	{
		// The menu starts behind a nearly opaque fade that is gone one second later.
		Assert.True(Find<Image>("Screen").color.a > 0.9f);
		Frames(1);
		Assert.Null(GameObject.Find("Fade"));
		Lobby();
		Assert.Equal("Multi", Engine.scene);
		Assert.Equal("Nuketown", Find<Text>("MapText").text);
		// This passes as long as Find throws for none of the names, so it only proves that the
		// buttons exist.
		Assert.All(new[] { "HostButton", "JoinButton", "RefreshButton", "OptionsButton", "QuitButton" }, b => Find<Button>(b));
		Assert.Null(GameObject.Find("item_0"));
	}

	[Fact]
	public void StartSaysMistakesAndQuits()
	{
		StringWriter output = new StringWriter();
		// Main reads commands until QuitButton; only the two error lines may be printed, so
		// neither the good click nor anything after the quit writes output.
		Console.SetIn(new StringReader("click NoSuchButton\nfly\nclick QuitButton\nshow\n"));
		Console.SetOut(output);
		Program.Main();
		// The console is process-wide, so standard output is restored for the tests that follow.
		Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
		Assert.Equal(new[] { "no active Button NoSuchButton", "unknown command fly" }, output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries));
	}

	[Fact]
	public void MapChoiceSetsTextAndImage()
	{
		Lobby();
		PickMap("Forest");
		Assert.Equal("Forest", Find<Text>("MapText").text);
		Assert.Equal("Forest", Find<Image>("MapImage").sprite.name);
		Assert.Null(GameObject.Find("OptionsMenu"));
		PickMap("Nuketown");
		Assert.Equal("Nuketown", Find<Image>("MapImage").sprite.name);
	}

	[Fact]
	public void LobbyQuitGoesBackToTheMenu()
	{
		Lobby();
		Click("QuitButton");
		Frames(0.4f);
		Assert.Equal("Menu", Engine.scene);
		Assert.Null(GameObject.Find("MatchManager"));
		Lobby();
		PickMap("Forest");
		Assert.Equal("Forest", Find<Text>("MapText").text);
	}

	[Fact]
	public void HostSpawnsThePlayerAndBroadcastsTheGame()
	{
		PlayerManager player = Host("Arena");
		Assert.Equal("Nuketown", Engine.scene);
		Assert.Equal("Player 1", player.playerName);
		Assert.Equal(0, player.transform.position.z);
		Assert.False(Find<Text>("RespawnText").enabled);
		Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
		// A second discovery object, listening as a client, reads the host's broadcast, which
		// holds the server name and the map, joined by a slash.
		NetworkDiscovery listener = new GameObject("Listener", typeof(NetworkDiscovery)).GetComponent<NetworkDiscovery>();
		listener.StartAsClient();
		Assert.True(Until(() => listener.broadcastsReceived.Count > 0));
		Assert.Equal("Arena/Nuketown", Utils.BytesToString(listener.broadcastsReceived.Values.First().broadcastData));
	}

	[Fact]
	public void HostWithNoNameIsNamedByHostId()
	{
		Host();
		NetworkDiscovery disc = Match.GetComponent<NetworkDiscovery>();
		Assert.Equal("Server_" + disc.hostId + "/Nuketown", disc.broadcastData);
	}

	static void FindArena()
	{
		Lobby();
		NetworkDiscovery other = new GameObject("OtherGame", typeof(NetworkDiscovery)).GetComponent<NetworkDiscovery>();
		// A second game broadcasting on its own, so that Refresh has something to list.
		other.broadcastData = "Arena/Forest";
		other.StartAsServer();
		Click("RefreshButton");
		// item_0 is the first row of the server list.
		Assert.True(Until(() => GameObject.Find("item_0")));
	}

	[Fact]
	public void RefreshListsTheGamesFound()
	{
		FindArena();
		Assert.Equal("Arena", Find<Text>("Col_1").text);
		Assert.Equal("Forest", Find<Text>("Col_2").text);
	}

	[Fact]
	public void JoinLoadsTheTickedGame()
	{
		FindArena();
		Click("JoinButton");
		// With no row ticked, Join stays in the lobby.
		Frames(0.4f);
		Assert.Equal("Multi", Engine.scene);
		Find<Toggle>("item_0").isOn = true;
		Click("JoinButton");
		Frames(0.4f);
		Assert.Equal("Forest", Engine.scene);
		Assert.Equal("127.0.0.1", Match.networkAddress);
		Assert.Equal(6666, Match.networkPort);
		Assert.True(Player(1).isLocalPlayer);
	}

	[Fact]
	public void GamesOfOneNameAreListedAndJoined()
	{
		Lobby();
		Click("RefreshButton");
		// Two senders with the same data must give two rows; item_1 is the second.
		byte[] data = System.Text.Encoding.Unicode.GetBytes("Arena/Forest");
		foreach (string from in new[] { "127.0.0.1:5000", "127.0.0.1:5001" })
			Match.GetComponent<NetworkDiscovery>().broadcastsReceived[from] = new NetworkBroadcastResult { serverAddress = "::ffff:127.0.0.1", broadcastData = data };
		// One frame to rebuild the list, and one more after the tick so the choice is read before
		// Join.
		Engine.Frame();
		Find<Toggle>("item_1").isOn = true;
		Engine.Frame();
		Click("JoinButton");
		Frames(0.4f);
		Assert.Equal("Forest", Engine.scene);
	}

	[Fact]
	public void PauseFreesTheCursorAndStopsMovement()
	{
		PlayerManager player = Host();
		Input.Set("P", 1);
		// P is held for a few frames and then released; pressing it again later closes the menu.
		Frames(0.1f);
		Input.Set("P", 0);
		Input.Set("Vertical", 1);
		Frames(0.5f);
		Assert.True(GameObject.Find("PauseMenu"));
		Assert.True(Cursor.visible);
		// Forward input held for half a second while paused leaves the player where it spawned.
		Assert.Equal(0, player.transform.position.z);
		Input.Set("P", 1);
		Frames(0.1f);
		Assert.Null(GameObject.Find("PauseMenu"));
		Assert.False(Cursor.visible);
	}

	[Fact]
	public void LeaveGoesBackToTheLobby()
	{
		Host();
		Input.Set("P", 1);
		Engine.Frame();
		Click("LeaveButton");
		Frames(0.4f);
		Assert.Equal("Multi", Engine.scene);
		// Leaving stops the discovery server and clears the player list, so hosting again names
		// the new player Player 1 once more.
		Assert.False(Match.GetComponent<NetworkDiscovery>().isServer);
		Assert.Empty(GameManager.players);
		Input.Set("P", 0);
		Click("HostButton");
		Frames(1);
		Assert.Equal("Player 1", Player(1).playerName);
	}

	[Fact]
	public void TabShowsTheScoreboard()
	{
		Host();
		// Adds a second player so that the scoreboard has two lines, each ending in a newline.
		Match.SpawnPlayer(true);
		Input.Set("Tab", 1);
		Engine.Frame();
		Assert.Equal("Player 1\nPlayer 2\n", Find<Text>("NameText").text);
		Assert.Equal("0\n0\n", Find<Text>("DeathsText").text);
		Input.Set("Tab", 0);
		Engine.Frame();
		Assert.Null(GameObject.Find("PlayerListMenu"));
	}

	[Fact]
	public void PlayerWalksAndRuns()
	{
		Transform player = Host().transform;
		Animator legs = player.FindChild("Legs").GetComponent<Animator>();
		Input.Set("Vertical", 1);
		Frames(1);
		float walked = player.position.z;
		Assert.Equal(1, legs.GetInteger("playerMoveSpeed"));
		Input.Set("Run", 1);
		Frames(1);
		// The second second, spent running, covers more distance than the first second spent
		// walking.
		Assert.True(player.position.z - walked > walked);
		Assert.Equal(2, legs.GetInteger("playerMoveSpeed"));
		Input.Set("Vertical", 0);
		Engine.Frame();
		Assert.Equal(0, legs.GetInteger("playerMoveSpeed"));
	}

	[Fact]
	public void PlayerJumpsAndCrouches()
	{
		PlayerManager player = Host();
		CharacterController contr = player.GetComponent<CharacterController>();
		float ground = player.transform.position.y;
		Input.Set("Jump", 1);
		Frames(0.2f);
		Input.Set("Jump", 0);
		Assert.False(contr.isGrounded);
		Assert.True(player.transform.position.y > ground + 1);
		Frames(2);
		Assert.True(contr.isGrounded);
		// After two seconds the player is back on the ground, equal to two decimal places.
		Assert.Equal(ground, player.transform.position.y, 2);
		player.transform.position += new Vector3(0, 3, 0); // off a ledge after standing
		Engine.Frame();
		Assert.True(player.transform.position.y > ground + 2.9f);
		Input.Set("Crouch", 1);
		Engine.Frame();
		// Crouching lowers the controller height from 6.77 to 5.5, and releasing the key restores
		// it within one frame.
		Assert.Equal(5.5f, contr.height);
		Input.Set("Crouch", 0);
		Engine.Frame();
		Assert.Equal(6.77f, contr.height);
	}

	[Fact]
	public void MouseTurnsThePlayerAndPitchesTheCameraUpTo80Degrees()
	{
		PlayerManager player = Host();
		Input.Set("Mouse X", 2);
		Input.Set("Mouse Y", 5);
		Frames(1);
		Assert.True(Math.Abs(Angles(player.transform).yaw) > 10);
		// Negated because Angles gives an upward look as a negative pitch; the 80.01 bound allows
		// for rounding at the 80-degree limit.
		double pitch = -Angles(player.transform.FindChild("Camera")).pitch;
		Assert.InRange(pitch, 70, 80.01);
	}

	[Fact]
	public void GunSwaysAtMost10DegreesBackToRestAndBobsOnLanding()
	{
		Transform gun = Host().transform.FindChild("Camera").FindChild("Gun");
		Frames(1);
		Input.Set("Mouse X", 5);
		Frames(1);
		Assert.InRange(Angles(gun).yaw, 9, 10.01);
		Input.Set("Mouse X", 0);
		Frames(1);
		// Once the mouse stops, the sway settles to within half a degree of rest in one second.
		Assert.InRange(Angles(gun).yaw, -0.5, 0.5);
		Input.Set("Jump", 1);
		Engine.Frame();
		Input.Set("Jump", 0);
		double highest = 0;
		// Samples the pitch before each of 60 frames, starting just after the jump frame, and
		// keeps the largest.
		for (int i = 0; i < 60; i++, Engine.Frame()) highest = Math.Max(highest, Angles(gun).pitch);
		Assert.True(highest > 2);
	}

	[Fact]
	public void ShootingHurtsThePlayerInFrontOnly()
	{
		PlayerManager shooter = Host();
		Match.SpawnPlayer(true);
		Frames(0.5f);
		Input.Set("Mouse0", 1);
		Frames(1);
		// One second of holding fire leaves the second player at 50 and the shooter unharmed.
		Assert.Equal(50, Player(2).playerHealth);
		Assert.Equal(100, shooter.playerHealth);
	}

	[Fact]
	public void DeadPlayerIsHiddenCountedAndRespawnsAfter5Seconds()
	{
		PlayerManager player = Host();
		Input.Set("K", 1);
		Engine.Frame();
		Assert.Equal(1, player.playerDeaths);
		// K kills the player, and that one death is counted as a kill as well.
		Assert.Equal(1, player.playerKills);
		Assert.Null(GameObject.Find("Legs"));
		Assert.False(player.GetComponent<PlayerMovement>().enabled);
		Assert.False(player.GetComponent<PlayerAction>().enabled);
		Frames(1.1f);
		// 1.1 seconds into the five-second wait, the countdown shows 4.
		Assert.Equal("Respawn In: 4", Find<Text>("RespawnText").text);
		Frames(4);
		Assert.Equal(100, player.playerHealth);
		Assert.True(player.GetComponent<PlayerMovement>().enabled);
		// The respawn point is one of two positions, at z 0 or z 15.
		Assert.Contains(player.transform.position.z, new[] { 0f, 15f });
		Assert.False(Find<Text>("RespawnText").enabled);
	}

	[Fact]
	public void RemotePlayerHasNoLocalPartsAndLeavesARagdoll()
	{
		Host();
		PlayerManager remote = Match.SpawnPlayer(false).GetComponent<PlayerManager>();
		Engine.Frame();
		Assert.False(remote.GetComponent<PlayerMovement>().enabled);
		Assert.False(remote.transform.FindChild("Camera").gameObject.activeSelf);
		remote.CmdTakeDamage("Player 1", 100);
		// The ragdoll is left where the remote player died and is removed within 5.1 seconds.
		Assert.Equal(remote.transform.position.z, GameObject.Find("Ragdoll").transform.position.z);
		Frames(5.1f);
		Assert.Null(GameObject.Find("Ragdoll"));
	}

	/// <summary>
	/// Reaches non-public instance methods by name; a missing name gives a null MethodInfo and so a
	/// NullReferenceException, and exceptions thrown inside the method arrive wrapped in
	/// TargetInvocationException.
	/// </summary>
	static object Call(object target, string method, params object[] args) =>
		target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);

	[Fact]
	public void HitsAreSortedNearestFirst()
	{
		PlayerAction action = Host().GetComponent<PlayerAction>();
		Vector3 from = action.transform.FindChild("Camera").position;
		// Hits at distances 9, 2 and 5 straight ahead of the camera are expected back in the order
		// 2, 5, 9.
		RaycastHit[] hits = new[] { 9f, 2f, 5f }.Select(d => new RaycastHit { point = from + new Vector3(0, 0, d) }).ToArray();
		// The cast to object keeps the array as one argument; otherwise params could spread its
		// elements into separate arguments.
		RaycastHit[] sorted = (RaycastHit[])Call(action, "SortByDistance", (object)hits);
		Assert.Equal(new[] { 2f, 5f, 9f }, sorted.Select(h => h.point.z - from.z));
	}

	[Fact]
	public void ShotDamageIsCappedAndGoesOnlyToKnownLivingPlayers()
	{
		PlayerManager player = Host();
		PlayerAction action = player.GetComponent<PlayerAction>();
		Call(action, "CmdPlayerTakeDamage", "Player 1", "Player 1", 50);
		// Health going from 100 to 99 shows that the 50 was cut down to 1.
		Assert.Equal(99, player.playerHealth);
		Call(action, "CmdPlayerTakeDamage", "Player 1", "Player 1", 0);
		// Zero damage and an unknown name like Player 9 both leave health unchanged.
		Call(action, "CmdPlayerTakeDamage", "Player 1", "Player 9", 1);
		Assert.Equal(99, player.playerHealth);
		player.CmdTakeDamage("Player 1", 99);
		// Damage taken at zero health adds no second death.
		player.CmdTakeDamage("Player 1", 1);
		Assert.Equal(0, player.playerHealth);
		Assert.Equal(1, player.playerDeaths);
	}
}
