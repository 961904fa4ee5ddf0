/*
 * Makes a UI Image pulse by moving its alpha up to 1 and back down to 0 repeatedly, using the RGB
 * cached in Awake, until StopFadeInFadeOutScript leaves it opaque.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class FadeInFadeOut : MonoBehaviour {

	Image image;
	
	float timePassed;
	bool bRun;
	float totalPlayTime = 2.0f;
	bool isGoingFadeIn = true;
	float alphaValue;
	float R; 
	float G;
	float B;
	
	void Awake()
	{
		// Random.Range with int arguments excludes the upper bound, so each half of the pulse
		// lasts 2, 3 or 4 whole seconds.
		totalPlayTime = Random.Range(2, 5);
		image = GetComponent<Image>();
		R = image.color.r;
		G = image.color.g;
		B = image.color.b;
	}
	
	public void RunFadeInFadeOutScript()
	{
		alphaValue = 0;
		timePassed = 0;
		gameObject.GetComponent<Image>().color = new Color(gameObject.GetComponent<Image>().color.r, gameObject.GetComponent<Image>().color.g, gameObject.GetComponent<Image>().color.b, alphaValue);
		bRun = true;
		StartCoroutine(FadeInFadeOutCR());
	}
	
	IEnumerator FadeInFadeOutCR()
	{
		while(bRun)
		{
			yield return new WaitForSeconds(0);
			timePassed += Time.deltaTime;
			if(timePassed >= 0.02f)
			{
				if(isGoingFadeIn)
				{
					alphaValue += (timePassed / totalPlayTime);
				}
				else
				{
					alphaValue -= (timePassed / totalPlayTime);
				}
				
				image.color = new Color(R, G, B, alphaValue);

				// Alpha can step slightly past 1 or below 0 before the direction flips; the
				// following step moves it back toward the range.
				if(alphaValue >= 1 && isGoingFadeIn)
				{
					isGoingFadeIn = false;
				}
				else if(alphaValue <= 0 && !isGoingFadeIn)
				{
					isGoingFadeIn = true;
				}
				
				timePassed = 0;
			}
		}

		StopFadeInFadeOutScript();
	}
	
	public void StopFadeInFadeOutScript()
    {
		alphaValue = 1;
		image.color = new Color(R, G, B, alphaValue);
		bRun = false;
    }
}
