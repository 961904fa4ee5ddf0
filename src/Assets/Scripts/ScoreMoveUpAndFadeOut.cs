/*
 * Animates a Text so it starts transparent, jumps to full opacity, holds for about a second, then
 * fades out while rising, resetting once it has climbed 40 units; RunFadeInScript starts a run and
 * StopFadeInScript ends one.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScoreMoveUpAndFadeOut : MonoBehaviour {
	private Text txt;
	float timePassed;
	float timePassedAtAlpha1;
	bool bRun, isGoingFadeIn = true;
	float alphaValue, R, G, B;
	float totalPlayTime = 1.0f; // sec
	float framePerSecond = 60.0f; // sec
	float oriPosX, oriPosY;


	void Awake () {
		txt = GetComponent <Text> ();

		R = txt.color.r;
		G = txt.color.g;
		B = txt.color.b;

		oriPosX = transform.localPosition.x;
		// The start position is 8 units above where the object was placed, and every reset returns
		// to it.
		oriPosY = transform.localPosition.y + 8.0f;

		txt.transform.localPosition = new Vector3 (oriPosX, oriPosY);
		txt.color = new Color (R, G, B, 0.0f);
	}

	void FixedUpdate () {
		if (bRun) {
			timePassed += Time.deltaTime;

			// A step runs only once more than 1/60 second has built up, and timePassed is cleared
			// after each step, so each step uses the time since the previous one.
			if (timePassed > (totalPlayTime / framePerSecond)) {

				// going fadeIn
				if (isGoingFadeIn) {
					alphaValue = 1.0f;
					timePassedAtAlpha1 += Time.deltaTime;
				}
				// going fadeOut
				else {
					// E.g. a 0.02-second step lowers alpha by 0.02 and raises the text by 30 ×
					// 0.02 / 1.5 = 0.4 units, so 40 units take about 100 such steps.
					alphaValue -= (timePassed / totalPlayTime);
				}
					
				txt.color = new Color (R, G, B, alphaValue);

				// alpha == 1.0f
				if (alphaValue >= 1.0f && isGoingFadeIn && timePassedAtAlpha1 >= 1.0f) {
					isGoingFadeIn = false;
					timePassedAtAlpha1 = 0.0f;
				}
				else if (alphaValue <= 0.0f && !isGoingFadeIn)  {
					isGoingFadeIn = true;
				}

				float newPosY = txt.transform.localPosition.y;
				newPosY += (30.0f * (timePassed / totalPlayTime) / 1.5f);
				txt.transform.localPosition = new Vector3 (oriPosX, newPosY);

				// Reaching 40 units above the start ends the run, returning the text to its start
				// position with alpha 0.
				if (newPosY >= (oriPosY + 40.0f)) {
					bRun = false;
					StopFadeInScript ();
				}
				timePassed = 0.0f;
			}
		}
	}

	public void RunFadeInScript () {
		alphaValue = 0.0f;
		timePassed = 0.0f;
		timePassedAtAlpha1 = 0.0f;
		isGoingFadeIn = true;
		txt.transform.localPosition = new Vector3 (oriPosX, oriPosY);

		GetComponent <Text> ().color = new Color (GetComponent <Text> ().color.r, GetComponent <Text> ().color.g, GetComponent <Text> ().color.b, 
			alphaValue);

		R = txt.color.r;
		G = txt.color.g;
		B = txt.color.b;
		bRun = true;
	}

	public void StopFadeInScript () {
		alphaValue = 0.0f;

		txt.color = new Color (R, G, B, 
			alphaValue);

		txt.transform.localPosition = new Vector3 (oriPosX, oriPosY);
		bRun = false;
		isGoingFadeIn = true;
	}
}
