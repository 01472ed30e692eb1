/*
 * Fades a full-screen black overlay in or out, and the owner must call FadeUpdate once per fixed
 * step, since each call moves alpha by fixedDeltaTime over fadeTime. A setup call clones the
 * overlay prefab, sets the starting alpha and raises a flag that FadeUpdate acts on until the
 * target alpha is reached.
 */
using UnityEngine;
using UnityEngine.UI;

public class FadeManager 
{
	private Image loadIn;
	private	Image loadOut;
	
	private bool beginLoadIn;
	private bool beginLoadOut;
	
	private Color fadeColour;
	
	private float fadeTime = 0.3f;
	
	private GameObject fade;
	private GameObject fadeInstance;
	
	public FadeManager(GameObject fade)
	{
		this.fade = fade;
	}
	
	public float GetFadeTime()
	{
		return fadeTime;
	}
	
	public GameObject GetFadeInstance()
	{
		return fadeInstance;
	}
	
	public void FadeUpdate()
	{
		if (beginLoadIn)
		{
			if (loadIn.color.a <= 0.01f)
			{
				beginLoadIn = false;
				Object.Destroy(loadIn.transform.root.gameObject); //Its own overlay, when a fade-out has begun since
			}
			else
			{
				// With a 0.02 s fixed step, alpha drops about 0.067 per call, so it reaches zero
				// in about 15 calls, or 0.3 s.
				loadIn.color = new Color(0f, 0f, 0f, loadIn.color.a - 1.0f/fadeTime * Time.fixedDeltaTime); //Not the fade-out's colour
			}
		}
		
		if (beginLoadOut)
		{
			if (loadOut.color.a >= 0.99f)
			{
				// The finished fade-out overlay stays on screen, because FadeUpdate does not
				// remove it.
				beginLoadOut = false;
			}
			else
			{
				fadeColour.a += 1.0f/fadeTime * Time.fixedDeltaTime;
				loadOut.color = fadeColour;
			}		
		}
	}
	
	private void FadeSetup(ref Image load,float alpha, ref bool beginLoad)
	{
		fadeInstance = Object.Instantiate(fade);
		fadeInstance.name = fade.name;
		load = Utils.GetUI<Image>(fadeInstance,"Screen");
	
		fadeColour = Color.black;
		fadeColour.a = alpha;
		
		load.color = fadeColour;
		
		beginLoad = true;
	}
	
	public void FadeInSetup()
	{
		FadeSetup(ref loadIn,1.0f,ref beginLoadIn);
	}
	
	public void FadeOutSetup()
	{
		FadeSetup(ref loadOut,0.0f,ref beginLoadOut);
	}

}
