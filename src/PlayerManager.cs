using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlayerManager : NetworkBehaviour {

	[SyncVar] public string playerName = string.Empty;
	[SyncVar] public int playerHealth = playerMaxHealth;
	private const int playerMaxHealth = 100;
	private const int respawnDelay = 5;
	[SyncVar] public int playerKills;
	[SyncVar] public int playerDeaths;

	private int respawnCounter;
	[SerializeField] private GameObject[] playerMesh;
	[SerializeField] private Behaviour[] deathDisableAttributes;
	private CharacterController contr;
	private GameObject[] spawnPoints;
	[SerializeField] private GameObject ragdoll;
	private GameObject ragdollInstance;
	private GameObject playerUI;
	private Text respawnText;
	private Image hurtImage;
	private Slider healthBarSlider;

	void Start() {
		contr = GetComponent<CharacterController>();
		if (isLocalPlayer) {
			spawnPoints = GameObject.FindGameObjectsWithTag("Spawnpoint");
			SetupPlayerUI();
			CmdRestoreHealth();
		}
	}

	void Update() {
		if (isLocalPlayer) {
			UpdateHealthBar();
			UpdateRespawnText();
			UpdateHurtImage();
			InstantDeath();
		}
	}

	private void SetupPlayerUI() {
		playerUI = GameObject.Find("PlayerUI");
		if (playerUI) {
			healthBarSlider = Utils.GetUI<Slider>(playerUI, "HealthBarSlider");
			respawnText = Utils.GetUI<Text>(playerUI, "RespawnText");
			respawnText.enabled = false;
			hurtImage = Utils.GetUI<Image>(playerUI, "HurtImage");
			hurtImage.CrossFadeAlpha(0f, 0f, false); //Set to 0 without lerping time
		}
	}

	private void InstantDeath() {
		if (Input.GetKeyDown(KeyCode.K)) {
			CmdTakeDamage(transform.root.name, playerMaxHealth);
		}
	}

	private void UpdateHealthBar() {
		healthBarSlider.value = .01f * (playerMaxHealth - playerHealth); //Inverted so the player doesn't see a fully red screen
	}

	private void UpdateRespawnText() { 
		if (respawnText.enabled) respawnText.text = "Respawn In: " + respawnCounter;
	}

	private void UpdateHurtImage() {
		hurtImage.CrossFadeAlpha(healthBarSlider.value, .1f, false); //Make red screen indication player has been shot
	}

	[Command] //Send to server
	public void CmdAddKill() { //Method Named Command+NetworkFunctionName
		playerKills++;
	}

	[Command] //Send to server
	public void CmdAddDeath() {
		playerDeaths++;
	}

	[Command] //Restore health -> do restoreHealth on server with SyncVar
	public void CmdRestoreHealth() {
		playerHealth = playerMaxHealth;
	}

	[ClientRpc] //Everybody
	public void RpcTakeDamage(string playerShot, int ammount) { //Everybody get
		if (isLocalPlayer) CmdTakeDamage(playerShot, ammount);
	}
	
	[Command] //Send to server
	public void CmdTakeDamage(string playerShot, int ammount) {
		if (playerHealth <= 0) return; //Ignore bullets if player health is already 0
		playerHealth -= ammount;
		if (playerHealth <= 0) {
			CmdAddDeath();
			GameManager.GetPlayer(playerShot).CmdAddKill();
			//Kills./Deaths, manage if die, manage respawning
			RpcDie();
			StartCoroutine(RespawnDelay());
		}
	}

	private void EnableLocalPlayerAttributes(bool value) { 
		for (int i = 0; i < deathDisableAttributes.Length; i++) {
			deathDisableAttributes[i].enabled = value;
		}
	}

	private void EnableLocalRemotePlayer(bool value) {
		for (int i = 0; i < playerMesh.Length; i++) {
			playerMesh[i].SetActive(value); //Disable/Enable Mesh so player disappears when dies
		}
		contr.enabled = value; //Disable/Enable Character controller for collider so player doesn't collide with other dead players
		if (!isLocalPlayer && !value) { //Activate ragdoll instance on death
			ragdollInstance = Instantiate(ragdoll, transform.position, transform.rotation); 
			ragdollInstance.name = ragdoll.name;
		}
	}

	[ClientRpc] //Everybody
	private void RpcDie () {
		if (isLocalPlayer) {
			EnableLocalPlayerAttributes(false);
		}
		EnableLocalRemotePlayer(false); //Player no longer visible
	}

	private IEnumerator RespawnDelay() {
		if (isLocalPlayer) {
			respawnCounter = respawnDelay;
			respawnText.enabled = true;
		}
		for (int i = 0; i < respawnDelay; i++) {
			yield return new WaitForSeconds(1);
			respawnCounter--;
		}
		if (isLocalPlayer) {
			respawnText.enabled = false;
		}
		RpcRevive();
	}

	[ClientRpc] //Everybody
	private void RpcRevive() {
		if (isLocalPlayer) {
			CmdRestoreHealth();
			EnableLocalPlayerAttributes(true);
			transform.root.position = spawnPoints[Random.Range(0, spawnPoints.Length)].transform.position; //Respawn on random player spawn point
		}
		EnableLocalRemotePlayer(true);
	}
}
