/*
 * Fades a CanvasGroup from transparent to opaque. RunCanvasFadeInScript resets alpha to 0 and
 * starts a coroutine that raises it frame by frame, then StopCanvasFadeInScript pins it at 1.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class CanvasFadeIn : MonoBehaviour {
    private float totalPlayTime = 1.5f;
    private float timePassed = 0;
    private bool bRun = false;
    
    private float alphaValue;
    
    public void RunCanvasFadeInScript(float playTime = 1.5f) {
        alphaValue = 0;
        timePassed = 0;
        GetComponent<CanvasGroup>().alpha = alphaValue;
        totalPlayTime = playTime;
        bRun = true;

        StartCoroutine(CanvasFadeInCR());
    }

    IEnumerator CanvasFadeInCR() {
        while (bRun) {
            yield return new WaitForSeconds(0);

            timePassed += Time.deltaTime;
            // Time builds up until it reaches at least 0.02 s, then is added as a fraction of
            // totalPlayTime. For example, 0.02 s of a 1.5 s fade adds about 0.013.
            if (timePassed >= 0.02f) {
                alphaValue += timePassed / totalPlayTime;
                GetComponent<CanvasGroup>().alpha = alphaValue;
                if (alphaValue >= 1f) {
                    bRun = false;
                }

                timePassed = 0;
            }
        }

        // The last step can push alpha past 1, so it is snapped to exactly 1.
        StopCanvasFadeInScript();
    }

    public void StopCanvasFadeInScript() {
        alphaValue = 1;
        GetComponent<CanvasGroup>().alpha = alphaValue;
        bRun = false;
    }
}
