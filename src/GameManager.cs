/*
 * Keeps one scene instance and a static registry that maps player names to their PlayerManager.
 * Names are the prefix plus the network ID, so ID 3 becomes "Player 3".
 */
using UnityEngine;
using System.Collections.Generic;

public class GameManager : MonoBehaviour 
{
	public static GameManager instance;


    public static Dictionary<string, PlayerManager> players = new Dictionary<string,PlayerManager>();

    const string PLAYER_ID_PREFIX = "Player ";

    void Awake()
    {
        if (instance)
        {
            Debug.LogError(">1 GameManager in Scene");
			return;
        }

        instance = this;      
    }

    public static void RegisterPlayer(string _netID, PlayerManager player)
    {
        string _playerID = PLAYER_ID_PREFIX + _netID;
        // Add throws on a duplicate name, and the indexer in GetPlayer throws on an unknown one.
        players.Add(_playerID, player);
        player.transform.name = _playerID;
		player.NetworkplayerName = _playerID;
    }

    public static void UnRegisterPlayer(string playerID)
    {
        players.Remove(playerID);
    }

    public static PlayerManager GetPlayer(string playerID)
    {
        return players[playerID];
    }
}
