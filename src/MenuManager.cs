/*
 * Runs the main menu: it fades in on Start and advances the fade each fixed step. For Multiplayer
 * it fades out, waits the fade time and then loads the Multi scene.
 */
using UnityEngine;
using System.Collections;

public class MenuManager : MonoBehaviour 
{
	[SerializeField]
	private	GameObject fade;

	void Start () 
	{
		// Create Fade
		fm = new FadeManager(fade);
		fm.FadeInSetup();
	}
	
	void FixedUpdate () 
	{
		fm.FadeUpdate();
	}
	
	private FadeManager fm;
	
	public void Solo()
	{
	}
	
	public void Multiplayer()
	{
		fm.FadeOutSetup();
		StartCoroutine(MultiplayerSetup());
	}
	
	public void Zombies()
	{
	}
	
	public void Quit()
	{
		// Quits at once, without a fade.
		Application.Quit();
	}
	
	IEnumerator SoloSetup()
	{
		yield return new WaitForSeconds(fm.GetFadeTime());
	}
	
	IEnumerator MultiplayerSetup()
	{
		yield return new WaitForSeconds(fm.GetFadeTime());
		Application.LoadLevel ("Multi");
	}
	
	IEnumerator ZombiesSetup()
	{
		yield return new WaitForSeconds(fm.GetFadeTime());
	}
	
	IEnumerator QuitSetup()
	{
		yield return new WaitForSeconds(fm.GetFadeTime());
	}
}
