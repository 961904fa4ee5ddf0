/*
 * Blinks a UI Image fully on and off, switching every totalPlayTime seconds, until
 * StopFlickerScript leaves it opaque.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class Flicker : MonoBehaviour {

	Image image;
	bool isShowed;
	
	float timePassed;
	bool bRun;
	float totalPlayTime = 0.5f;
	float alphaValue;
	float R; 
	float G;
	float B;

	void Awake()
	{
		image = GetComponent<Image>();
		R = image.color.r;
		G = image.color.g;
		B = image.color.b;
	}
	
	public void RunFlickerScript()
	{
		alphaValue = 0;
		timePassed = 0;
		gameObject.GetComponent<Image>().color = new Color(gameObject.GetComponent<Image>().color.r, gameObject.GetComponent<Image>().color.g, gameObject.GetComponent<Image>().color.b, alphaValue);
		isShowed = false;

		// Calling again while running only resets the phase to hidden. StartCoroutine runs
		// FlickerCR up to its first yield, so bRun is already true when this returns and no second
		// coroutine is started.
		if(!bRun)
			StartCoroutine(FlickerCR());
	}
	
	IEnumerator FlickerCR()
	{
		bRun = true;
		while(bRun)
		{
			yield return new WaitForSeconds(0);
			timePassed += Time.deltaTime;
			// Example: starting hidden, the image turns opaque after 0.5 s and hidden again 0.5 s
			// later.
			if(timePassed >= totalPlayTime)
			{
				if(isShowed)
				{
					alphaValue = 0;
				}
				else
				{
					alphaValue = 1;
				}
				image.color = new Color(R, G, B, alphaValue);
				isShowed = !isShowed;
				
				timePassed = 0;
			}
		}
	}
	
	public void StopFlickerScript()
    {
		alphaValue = 1;
		gameObject.GetComponent<Image>().color = new Color(gameObject.GetComponent<Image>().color.r, gameObject.GetComponent<Image>().color.g, gameObject.GetComponent<Image>().color.b, alphaValue);
		isShowed = true;
		bRun = false;
    }
}
