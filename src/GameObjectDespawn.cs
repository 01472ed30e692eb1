using UnityEngine;

public class GameObjectDespawn : MonoBehaviour 
{
	private float timeLimit = 5.0f;

	/// <summary>
	/// Destroys this object 5 seconds after Start. Invoke finds the method by name, so renaming
	/// DestroyGameObject breaks it.
	/// </summary>
	void Start () 
	{
		// Invoke calls a function within x amount of time.
		Invoke("DestroyGameObject",timeLimit);
	}
	
	void Update () 
	{
	
	}
	
	void DestroyGameObject()
	{
		Destroy(gameObject);
	}
}
