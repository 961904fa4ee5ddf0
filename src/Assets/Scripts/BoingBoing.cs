/*
 * Pulses this transform's x and y scale in a coroutine. It waits one second at startScale, then
 * swings between minScale and maxScale. After boingCount peaks it either waits at startScale again
 * and repeats or, in one-shot mode, stops there. The Run methods set the mode fields and start the
 * coroutine, and StopBoingBoingScript clears bRun so the loop exits at its next check.
 */
using UnityEngine;
using System.Collections;

public class BoingBoing : MonoBehaviour {

	float totalPlayTime = 0.15f;
	float timePassed = 0;
		
	float timeWaitAtDefaultScale = 1f;
	
	int reachMaxCount = 0;	
	int boingCount = 2;

	float maxScale = 1.1f;
	float minScale = 0.85f;
	float startScale = 1f;
	float currentScale;
	
	bool bScaleIncreasing = false;
	bool bRun = false;
	bool bWait = true;
	bool bWaitOnDefaultScale = false;
	bool bStopOnDefaultScale = false;

	void Awake() {
		currentScale = startScale;
	}
			
	IEnumerator BoingBoingCR() {
		
		while(bRun) {
			yield return new WaitForSeconds(0);
			
			timePassed += Time.deltaTime;
			
			if(bWait) {
				if(timePassed >= timeWaitAtDefaultScale) {
					timePassed = 0;
					bWait = false;
					currentScale = startScale;
					bScaleIncreasing = false;
					reachMaxCount = 0;
				}
			} else
			{
				
				if(timePassed >= 0.02f)
				{
					if(!bScaleIncreasing) {
						// Shrinking runs at half the growing rate. With the default range of 0.85
						// to 1.1 over 0.15 s, the rate is about 1.67 per second, so a 0.02 s step
						// grows the scale by about 0.033 but shrinks it by about 0.017.
						currentScale -= (maxScale - minScale) / totalPlayTime * timePassed / 2;
						timePassed = 0;
						
						if(currentScale <= minScale) {
							bScaleIncreasing = true;
						} else if (currentScale <= startScale) {
							// One-shot mode ends here, on the way down past startScale after
							// enough peaks. Setting bRun false makes the while loop exit after
							// this pass.
							if(bStopOnDefaultScale && reachMaxCount >= boingCount)
							{
								currentScale = startScale;
								bRun = false;
							}

							if(bWaitOnDefaultScale)
							{
								bWaitOnDefaultScale = false;
								currentScale = startScale;
								bWait = true;
							}
						}
						
					} else {
						currentScale += (maxScale - minScale) / totalPlayTime * timePassed;
						timePassed = 0;
						
						if(currentScale >= maxScale) {
							bScaleIncreasing = false;
							reachMaxCount++;
							if(reachMaxCount >= boingCount) {
								bWaitOnDefaultScale = true;		
							}
						}
					}
					
					transform.localScale = new Vector3(currentScale, currentScale, 1);					
				}
				
				
			}			
		}
	}
	
	public void RunBoingBoingOnShotWithScaledMini()
	{
		
		SetScaleMini ();

		RunBoingBoingOneShotScript ();
	}
	
	public void RunBoingBoingWithScaledMini()
	{
				
		SetScaleMini ();

		RunBoingBoingScript ();
	}
	
	public void SetScaleMini()
	{
		maxScale = 1.02f;
		minScale = 0.98f;
	}
	
	public void RunBoingBoingOneShotScript()
	{
		bScaleIncreasing = false;
		bStopOnDefaultScale = true;		
		reachMaxCount = 0;
		boingCount = 1;

		bRun = true;
		StartCoroutine(BoingBoingCR());
	}
	
	public bool IsRunning()
	{
		return bRun;
	}
	
	public void RunBoingBoingScript()
	{
		currentScale = startScale;
		bScaleIncreasing = false;
		bStopOnDefaultScale = false;
		reachMaxCount = 0;
		boingCount = 2;

		bRun = true;
		StartCoroutine(BoingBoingCR());
	}
	
	public void StopBoingBoingScript()
	{
		bStopOnDefaultScale = true;
		bRun = false;
		
		currentScale = 1;
				
		transform.localScale = new Vector3(currentScale, currentScale, 1);
	}

}
