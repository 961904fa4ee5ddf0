/*
 * Fades a UI Image from transparent to opaque in about totalPlayTime seconds, using the RGB cached
 * in Awake; StopFadeInScript ends the fade at full opacity.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class FadeIn : MonoBehaviour {

	Image image;
	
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
	
	public void RunFadeInScript()
	{
		alphaValue = 0;
		timePassed = 0;
		gameObject.GetComponent<Image>().color = new Color(gameObject.GetComponent<Image>().color.r, gameObject.GetComponent<Image>().color.g, gameObject.GetComponent<Image>().color.b, alphaValue);
		bRun = true;
		StartCoroutine(FadeInCR());
	}
	
	IEnumerator FadeInCR()
	{
		while(bRun)
		{
			yield return new WaitForSeconds(0);
			timePassed += Time.deltaTime;
			if(timePassed >= 0.02f)
			{
				// Alpha advances in chunks of at least 0.02 s of elapsed time, each adding its
				// share of totalPlayTime: a 0.02 s chunk adds 0.04, so about 25 chunks reach 1.
				alphaValue += (timePassed / totalPlayTime);
				image.color = new Color(R, G, B, alphaValue);
	
				if(alphaValue >= 1)
				{
					bRun = false;
				}
				
				timePassed = 0;
			}
		}

		StopFadeInScript();
	}
	
	public void StopFadeInScript()
    {
		alphaValue = 1;
		image.color = new Color(R, G, B, alphaValue);
		bRun = false;
    }
}
