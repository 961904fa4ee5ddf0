/*
 * Shows a CanvasGroup at full alpha, raises it from the position recorded in Awake and fades it
 * out, then resets both alpha and position. All of this is stepped in FixedUpdate while bRun, set
 * by RunFadeInScript, is true.
 */
using UnityEngine;

public class CGMoveUpAndFadeOut : MonoBehaviour {

	float totalPlayTime = 1.0f;
	float framePerSecond = 60;
	float timePassed = 0;
	
	CanvasGroup cg;
	float alphaValue = 0;
	
	bool isGoingFadeIn = true;
	bool bRun = false;

	float timePassedAtAlpha1;
	float oriPosX, oriPosY;

	void Awake()
	{
		cg = GetComponent<CanvasGroup>();
		oriPosX = transform.localPosition.x;
		oriPosY = transform.localPosition.y;
		cg.alpha = 0;
	}
	
	void FixedUpdate()
	{
		if(bRun)
		{
			timePassed += Time.deltaTime;
			
			if(timePassed > totalPlayTime / framePerSecond) {
				
				if(isGoingFadeIn) {
					alphaValue = 1;
					timePassedAtAlpha1 += Time.deltaTime;
				} else {
					alphaValue -= timePassed / totalPlayTime;
				}
				
				cg.alpha = alphaValue;
				
				// Alpha holds at 1 for one second of accumulated time. After that, the fade-out
				// branch lowers it by the step time divided by totalPlayTime on each step.
				if(alphaValue >= 1 && isGoingFadeIn && timePassedAtAlpha1 >= 1.0f) {
					isGoingFadeIn = false;

					timePassedAtAlpha1 = 0;
				} else if(alphaValue <= 0 && !isGoingFadeIn) {
					isGoingFadeIn = true;
				}


				float yPos = this.transform.localPosition.y;
				// Rises 20 units per second (30 / 1.5), so reaching 40 units above the start takes
				// about two seconds. That ends the run and restores alpha 0 and the original
				// position.
				yPos += 30 * timePassed / totalPlayTime / 1.5f;
				this.transform.localPosition = new Vector3(oriPosX, yPos);

				if(yPos >= oriPosY + 40f) {
					bRun = false;
					StopFadeInScript();
				}
				
				timePassed = 0;
			}
		}
	}

	public void RunFadeInScript()
	{
		alphaValue = 0;
		timePassed = 0;
		GetComponent<CanvasGroup>().alpha = alphaValue;
		bRun = true;
	}

	public void StopFadeInScript()
	{
		alphaValue = 0;
		cg.alpha = alphaValue;
		this.transform.localPosition = new Vector3(oriPosX, oriPosY);
		bRun = false;

		isGoingFadeIn = true;
	}
}
