/*
 * Runs the multiplayer flow on top of NetworkManager: on each scene load it builds the lobby or
 * the in-game UI, and each fixed step it rebuilds the LAN server list, advances the fade, checks
 * the pause key and refreshes the scoreboard. Servers are found through NetworkDiscovery, whose
 * broadcast text carries the server name and map separated by '/', and the list maps each name to
 * the address used when joining. Every host, join, leave or quit starts a fade-out, then runs a
 * coroutine that waits the fade time before acting.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System.Collections;
using System.Collections.Generic;

public class MatchManager : NetworkManager
{
	private const int port = 6666;
	
	// Menu Variables
	
	[SerializeField]
	private GameObject multiUI;
	private GameObject multiUIInstance;
	
	private InputField serverNameInput;
	private Checklist serverChecklist;
	
	private Button optionsButton;
	private GameObject optionsMenu;
	private Dropdown mapDropDown;
	private Button backButton;
	
	private Text mapText;
	private Image mapImage;
	
	
	/// <summary>
	/// Maps server name to address; RefreshServerList fills it and JoinServer reads it.
	/// </summary>
	private Dictionary<string,string> serverList = new Dictionary<string,string>();
	
	// Player UI Variables
	
	[SerializeField]
	private GameObject playerUI;
		
	private GameObject playerUIInstance;
	private GameObject pauseMenu;
	
	public bool pauseKeyToggle;
	/// <summary>
	/// Holds whether P was down on the last step, so holding the key toggles only once.
	/// </summary>
	private bool pauseKeyPressed;
	
	private GameObject playerListMenu;
	
	private Text playerNameText;
	private Text playerKillsText;
	private Text playerDeathsText;
	
	
	// Networking Variables
	
	private NetworkDiscovery disc;
	/// <summary>
	/// While true, RefreshServerList rebuilds the list every fixed step.
	/// </summary>
	private bool listening;
	
	// Fade Variables
	
	[SerializeField]
	private	GameObject fade;
	
	private FadeManager fm;
	
	[SerializeField]
	private Sprite[] mapSprites;
	
    private void OnLevelWasLoaded(int level)
    {
		// A fresh FadeManager is made on every scene load, so fade state never carries between
		// scenes.
		fm = new FadeManager(fade);
		switch (level)
        {	
			// Level 0 destroys this manager, level 1 gets the lobby UI, and levels 2 and 3 get the
			// in-game UI.
			case 0:
				Destroy(gameObject);
				break;
				
			case 1:
				SetupMenuUI();
				break;
			
			case 2:
			case 3:
				SetupPlayerUI();
				break;
        }
    }
         
	
	void Start () 
	{
		disc = GetComponent<NetworkDiscovery>();
		disc.Initialize();
	}
	
	void FixedUpdate()
	{
		RefreshServerList();
		fm.FadeUpdate();
		CheckForPause();
		RefreshPlayerList();
	}
	
	void SetupMenuUI()
	{
		multiUIInstance = Object.Instantiate(multiUI);
		multiUIInstance.name = multiUI.name;
		
		if(multiUIInstance)
      	{
			// Entries from an earlier visit are dropped, and pause is reset so a later game starts
			// unpaused.
			serverList.Clear();
			
			Cursor.visible = true;
			Cursor.lockState = CursorLockMode.None;
			pauseKeyToggle = false;
			
			Button quitGameObject = Utils.GetUI<Button>(multiUIInstance, "QuitButton");	
			quitGameObject.onClick.AddListener(PlayerUIQuit);
			
	   		Button hostGameObject = Utils.GetUI<Button>(multiUIInstance, "HostButton");
			Button joinGameObject = Utils.GetUI<Button>(multiUIInstance, "JoinButton");
			Button refreshGameObject = Utils.GetUI<Button>(multiUIInstance, "RefreshButton");
			
			hostGameObject.onClick.AddListener(HostServer);
			joinGameObject.onClick.AddListener(JoinServer);
			refreshGameObject.onClick.AddListener(FindServer);
			
			serverChecklist = Utils.GetUI<Checklist>(multiUIInstance, "ServerChecklist");
			
			serverNameInput = Utils.GetUI<InputField>(multiUIInstance, "ServerNameInput");
			
			optionsButton = Utils.GetUI<Button>(multiUIInstance, "OptionsButton");
			
			optionsMenu = multiUIInstance.transform.FindChild("OptionsMenu").gameObject;
			optionsMenu.SetActive(false);
			
			mapDropDown = Utils.GetUI<Dropdown>(optionsMenu,"MapDropDown");
			
			backButton = Utils.GetUI<Button>(optionsMenu,"BackButton");
			
			optionsButton.onClick.AddListener(EnableOptionsMenu);
			backButton.onClick.AddListener(DisableOptionsMenu);
			
			mapText = Utils.GetUI<Text>(multiUIInstance,"MapText");
			mapImage = Utils.GetUI<Image>(multiUIInstance,"MapImage");
			
			fm.FadeInSetup();
		}
	}
	
	void SetupPlayerUI()
	{
		playerUIInstance = Object.Instantiate(playerUI);
		playerUIInstance.name = playerUI.name;
		
		if(playerUIInstance)
      	{

			Cursor.visible = false;
			Cursor.lockState = CursorLockMode.Locked;
						
			pauseMenu = playerUIInstance.transform.FindChild ("PauseMenu").gameObject;
			pauseMenu.SetActive(false);
			
			Button leaveServerObject = Utils.GetUI<Button>(pauseMenu, "LeaveButton");
			leaveServerObject.onClick.AddListener(LeaveServer);
			
			// Player List
			
			playerListMenu = playerUIInstance.transform.FindChild ("PlayerListMenu").gameObject;
			playerListMenu.SetActive(false);
			
			playerNameText = Utils.GetUI<Text>(playerListMenu, "NameText");
			playerKillsText = Utils.GetUI<Text>(playerListMenu, "KillsText");
			playerDeathsText = Utils.GetUI<Text>(playerListMenu, "DeathsText");
			
			fm.FadeInSetup();
		}
	}
	
	void RefreshPlayerList()
	{	
		if(playerListMenu)
		{
			// The scoreboard shows only while Tab is held and is rebuilt each step, with one line
			// per registered player in all three columns.
			playerListMenu.SetActive(Input.GetKey(KeyCode.Tab));

			if (Input.GetKey(KeyCode.Tab))
			{				

				playerNameText.text = string.Empty;
				playerKillsText.text = string.Empty;
				playerDeathsText.text = string.Empty;
				
				foreach(KeyValuePair<string,PlayerManager> entry in GameManager.players)
				{
					playerNameText.text += entry.Key + '\n';
					playerKillsText.text += entry.Value.playerKills + "\n";
					playerDeathsText.text += entry.Value.playerDeaths + "\n";
				}
			}
		}
	}
	
	////////////////////////
	// NETWORKING  /////////
    ////////////////////////

	
	public void FindServer()
	{
		// Start looking for data
		
		if (disc.isClient)
		{
			// When discovery is already a client, it is restarted through a short pause instead of
			// being started a second time.
			StartCoroutine(RestartClient());
		}
		else
		{
			disc.Initialize();
			disc.StartAsClient();
		}
		listening = true;
	}
	
	IEnumerator RestartClient()
	{
		// Listening stays off during the gap, so RefreshServerList does not read a half-restarted
		// discovery.
		listening = false;
		
		disc.StopBroadcast();
		disc.Initialize();
		
		yield return new WaitForSeconds(0.1f);
		
		disc.StartAsClient();
		listening = true;
	}
	
	void RefreshServerList()
	{
		// If we are listening
		
		if(listening == true)
		{
			// Clear serverlist
			
			serverList.Clear();
			serverChecklist.DestroyOld();
			
			serverChecklist.Setup(disc.broadcastsReceived.Count);
			
			int counter = 0;
			
			foreach(NetworkBroadcastResult bcr in disc.broadcastsReceived.Values)
			{
				// A broadcast of "Arena/Forest" gives name "Arena" in column 1 and map "Forest" in
				// column 2, and any parts after a second '/' are ignored.
				string broadcastData = Utils.BytesToString(bcr.broadcastData);
				
				string[] dataSplit = broadcastData.Split('/');
				
				serverChecklist.SetNames(counter,dataSplit[0],dataSplit[1]);
				
				
				// A later broadcast with the same name overwrites the stored address, and the
				// first seven characters of the address are dropped.
				serverList[dataSplit[0]] = bcr.serverAddress.Substring(7);
				counter++;
			}
			
			// Stop listening
			if (disc.broadcastsReceived.Count > 0)
  			{
   				// Once anything is received, rebuilding stops and the list stays fixed until
   				// Refresh is pressed again.
   				listening = false;
  			}

		}
	}
		
	public void HostServer()
	{
		string mapName = mapText.text;
		
		// An empty name falls back to "Server_" plus the discovery host ID, and the name/map text
		// matches what RefreshServerList splits.
		string svName = serverNameInput.text != string.Empty ? serverNameInput.text : "Server_" + disc.hostId.ToString();

		disc.broadcastData = svName + "/" + mapName;
		
		NetworkManager.singleton.networkPort = port;
		
		fm.FadeOutSetup();
		StartCoroutine(HostSetup());
	}
	
	public void JoinServer()
	{	
		listening = false;
		
		// Gets the first ticked row as {server name, map}, or two empty strings if none is ticked.
		string[] selectedMap = serverChecklist.GetItemData();
		
		if(selectedMap[0] == "localhost")
		{
			NetworkManager.singleton.networkAddress = "127.0.0.1";
		}
		else
		{
			if(serverList.ContainsKey(selectedMap[0]))
			{
				NetworkManager.singleton.networkAddress = serverList[selectedMap[0]];
			}
			else
			{
				// An unlisted name returns before any fade or connection starts.
				return;
			}
		}
		
		// The map column doubles as the online scene name, just as HostSetup uses the map text.
		NetworkManager.singleton.onlineScene = selectedMap[1];
		NetworkManager.singleton.networkPort = port;
		
		
		fm.FadeOutSetup();
		StartCoroutine(JoinSetup());
	}
	
	public void LeaveServer()
	{
		fm.FadeOutSetup();
		StartCoroutine(LeaveSetup());
	}
	
	////////////////////////
	// UI   ////////////////
    ////////////////////////

	
	// MAPS
	
	private void UpdateMapSettings()
	{
		mapText.text = mapDropDown.captionText.text;
		
		// Any caption other than Forest, including Nuketown, shows the first sprite.
		switch(mapDropDown.captionText.text)
		{
			case "Nuketown":
			default:
				mapImage.sprite = mapSprites[0];
				break;
				
			case "Forest":
				mapImage.sprite = mapSprites[1];
				break;
		}
	}
	
	public void EnableOptionsMenu()
	{
		optionsMenu.SetActive(true);
	}
	
	public void DisableOptionsMenu()
	{
		// The map choice is applied when the options menu closes, not on each dropdown change.
		UpdateMapSettings();
		optionsMenu.SetActive(false);
	}
	
	// PAUSE MENU
	
	private void CheckForPause()
	{
		// Runs only in game scenes, where the pause menu exists.
		if(pauseMenu)
		{
			if (Input.GetKey(KeyCode.P) && !pauseKeyPressed)
			{
				pauseKeyToggle = !pauseKeyToggle;
				TogglePauseMenu(pauseKeyToggle);
				pauseKeyPressed = true;
			}
		
			if(!Input.GetKey(KeyCode.P))
			{
				pauseKeyPressed = false;
			}
		}
	}
	
	private void TogglePauseMenu(bool enabled)
	{
		pauseMenu.SetActive(enabled);
		Cursor.visible = enabled;
		// Pausing shows and frees the cursor, and unpausing hides and locks it for play.
		Cursor.lockState = enabled ? CursorLockMode.None : CursorLockMode.Locked;
	}
	
	////////////////////////
	// COROUTINE   /////////
    ////////////////////////
		
	IEnumerator HostSetup()
	{
		yield return new WaitForSeconds(fm.GetFadeTime());
		NetworkManager.singleton.onlineScene = mapText.text;
		NetworkManager.singleton.StartHost();

		// Discovery switches from client to server so the new host announces the broadcastData set
		// in HostServer.
		if (disc.isClient)
		{
			disc.StopBroadcast();
		}
		disc.Initialize();
		disc.StartAsServer();
	}
	
	IEnumerator JoinSetup()
	{
		yield return new WaitForSeconds(fm.GetFadeTime());
		NetworkManager.singleton.StartClient();
		
		disc.StopBroadcast();
		disc.Initialize();
	}
	
	IEnumerator LeaveSetup()
	{
		yield return new WaitForSeconds(fm.GetFadeTime());
		NetworkManager.singleton.StopHost();
		
		if (disc.isServer)
		{
			disc.StopBroadcast();
		}
		NetworkTransport.Shutdown();
    	NetworkTransport.Init();
	}
	
	
	public void PlayerUIQuit()
	{
		fm.FadeOutSetup();
		StartCoroutine(PlayerUIQuitSetup());
	}
	
	IEnumerator PlayerUIQuitSetup()
	{
		yield return new WaitForSeconds(fm.GetFadeTime());
		Application.LoadLevel ("Menu");
	}
		
	void OnDestroy()
	{
		// The fade overlay and the lobby UI are separate objects, so they are removed here along
		// with this manager.
		GameObject fadeInstance = fm.GetFadeInstance();
		if(fadeInstance)
		{
			Object.Destroy(fadeInstance);
		}
		
		if(multiUIInstance)
		{
			Object.Destroy(multiUIInstance);
		}
	}

}
