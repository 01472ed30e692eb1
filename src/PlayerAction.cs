/*
 * Fires while the left mouse button is held, ray-casting through every collider on the mask and
 * ordering the hits nearest first. It asks the server to damage each hit object whose root is
 * tagged Player. The server command ignores the sent shooter name and caps damage at shotDamage.
 */
using UnityEngine;
using UnityEngine.Networking;

public class PlayerAction : NetworkBehaviour 
{
	[SerializeField] GameObject RayCastSpawn;
	[SerializeField] LayerMask mask;
	
	const int shotDamage = 1;
	
	void Start () 
	{
	
	}
	
	void Update ()
	{
		if (Input.GetMouseButton(0))
		{
		
			Fire();
		}
	}
	
	int[] TargetToDistance (RaycastHit[] list) 
	{
		int[] distances = new int[list.Length];
		
   		for(int i = 0; i < list.Length; i++) 
		{
     		distances[i] = Mathf.RoundToInt(Vector3.Distance(RayCastSpawn.transform.position, list[i].point));
   		}
		return distances;
 	}
 
	RaycastHit[] SortByDistance(RaycastHit[] targets) 
	{
		int[] distances = TargetToDistance(targets);
		// A counting sort on whole-unit distances: for [3,1,3] the counts become [0,1,0,2], the
		// prefix sums [0,1,1,3], and placement gives hits 1, 2, 0, so equal distances come out in
		// reverse order.
		int[] count = new int[Mathf.Max(distances) + 1];
		RaycastHit[] sortedArray = new RaycastHit[distances.Length];
		
		for(int i = 0; i < distances.Length; ++i) 
		{
			count[distances[i]]++;
		}
		
		for(int i = 1; i < count.Length; i++) 
		{
			count[i] += count[i - 1];
		}
		
		for (int i = 0; i< distances.Length; i++) 
		{
			sortedArray[count[distances[i]] - 1] = targets[i];
			count[distances[i]]--;
		}
	
		return sortedArray;
  	}
	
	// CMD to Server for damage 
	[Client]
	void Fire ()
	{
		RaycastHit[] targets = Physics.RaycastAll(RayCastSpawn.transform.position, RayCastSpawn.transform.forward, Mathf.Infinity, mask);

		targets = SortByDistance(targets);
		
		for (int i = 0; i < targets.Length; i ++)
		{
			// One command is sent per matching collider, so two colliders of one player mean two
			// hits.
			if(targets[i].collider.transform.root.tag == "Player")
			{				
				CmdPlayerTakeDamage(transform.root.name,targets[i].collider.transform.root.name,shotDamage);
			}
		}
	}
	
	[Command]
	void CmdPlayerTakeDamage(string playerShot, string playerDamaged, int damage)
	{
		// The shooter is the player this command arrived on, and a shot deals at most one weapon's damage
		string shooter = transform.root.name;
		
		if (damage <= 0 || playerDamaged == null || !GameManager.players.ContainsKey(playerDamaged))
		{
			return;
		}
		
		PlayerManager pm = GameManager.GetPlayer(playerDamaged);
		
		pm.RpcTakeDamage(shooter, Mathf.Min(damage, shotDamage));
	}
}
