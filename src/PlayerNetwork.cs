/*
 * Sets up a player object based on whether it belongs to the local client. Listed components and
 * objects stay on only for the local player, and the second object list is active only for remote
 * copies. The object's PlayerManager is registered in GameManager under its network id string and
 * unregistered by transform name when disabled.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerNetwork : NetworkBehaviour {
	
	[SerializeField] private Behaviour[] disableAttributes;
	[SerializeField] private GameObject[] disableGameobjects;
	[SerializeField] private GameObject[] enableGameobjects;

	void Start() {
		SetupRemotePlayerAttributes();
	}

	void Update() {

	}

	private void SetupRemotePlayerAttributes() {
		for (int i = 0; i < disableAttributes.Length; i++) {
			disableAttributes[i].enabled = isLocalPlayer;
		}
		for (int i = 0; i < disableGameobjects.Length; i++) {
			disableGameobjects[i].SetActive(isLocalPlayer);
		}
		for (int i = 0; i < enableGameobjects.Length; i++) {
			enableGameobjects[i].SetActive(!isLocalPlayer);
		}
	}

	public override void OnStartClient() { //Regular Start in NetworkBehaviour
		base.OnStartClient();
		string netID = GetComponent<NetworkIdentity>().netId.ToString();
		PlayerManager player = GetComponent<PlayerManager>();
		GameManager.RegisterPlayer(netID, player); //Add to dictionary
	}

	/// <summary>
	/// Unregisters by transform.name rather than the netId string used at registration.
	/// </summary>
	void OnDisable() { //Reset dictionary reference in case player joins under same ID
		GameManager.UnRegisterPlayer(transform.name);
	}
}
