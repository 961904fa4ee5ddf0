/*
 * Runs the animated loading panel. Start reads the LoadingImage and the purchase flag once, and
 * the show and stop coroutines both wait for that before acting. Showing cycles three sprites
 * every 0.1 s, taken from the purchased or the default set. This continues until a stop clears
 * bRun, moves the panel off-screen and deactivates it.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LoadingScript : MonoBehaviour
{
    private bool bRun;
    private bool bInitialized;

    Image imgLoading;
    public Sprite[] sprLoading;
    public Sprite[] sprLoadingHB;
    bool bHairBandPurchased;

    private void Start()
    {
        if (!bInitialized)
        {
            StartCoroutine(InitializeCR());
        }
    }

    IEnumerator InitializeCR()
    {
        imgLoading = GameObject.Find("LoadingImage").GetComponent<Image>();
        // A stored value of 1 selects sprLoadingHB; any other value selects the default sprites.
        bHairBandPurchased = SecuredPlayerPrefs.GetInt("BetaHairBandPurchased", 0) == 1 ? true : false;
        bInitialized = true;
        yield return null;
    }

    IEnumerator StopLoadingPanel(float delay)
    {
        yield return new WaitForSeconds(delay);
        StopLoadingPanelImmediate();
    }

    public void StopLoadingPanelImmediate()
    {
        // A coroutine cannot start on an inactive GameObject, so stopping an already hidden panel
        // does nothing.
        if (gameObject.activeSelf)
        {
            StartCoroutine(StopLoadingPanelImmediateCR());
        }
    }
    IEnumerator StopLoadingPanelImmediateCR()
    {
        while(!bInitialized)
        {
            yield return new WaitForSeconds(0f);
        }
        bRun = false;
        transform.localPosition = new Vector3(-1280f, -1280f, 0f);
        gameObject.SetActive(false);
        yield return null;
    }

    public void ShowLoadingPanelImmediate()
    {
        // The object is activated first so the coroutine can start and Start can run to begin
        // initialization.
        gameObject.SetActive(true);
        transform.localPosition = Vector3.zero;
        StartCoroutine(ShowLoadingPanelImmediateCR());
    }

    int loadingIdx;
    float timePassed;
    IEnumerator ShowLoadingPanelImmediateCR()
    {
        // If Start has not finished initializing, this waits each frame until imgLoading and the
        // flag are set.
        while (!bInitialized)
        {
            yield return new WaitForSeconds(0f);
        }
        imgLoading.sprite = bHairBandPurchased ? sprLoadingHB[0] : sprLoading[0];
        bRun = true;
        transform.localPosition = Vector3.zero;
        while (bRun)
        {
            yield return new WaitForSeconds(0f);
            timePassed += Time.deltaTime;
            if(timePassed >= 0.1f)
            {
                imgLoading.sprite = bHairBandPurchased ? sprLoadingHB[loadingIdx] : sprLoading[loadingIdx];
                
                // The index runs 0, 1, 2, 0, so each sprite array needs at least three entries.
                // loadingIdx and timePassed are fields, so a later show resumes the cycle where
                // the last one stopped.
                loadingIdx = loadingIdx == 2 ? 0 : loadingIdx + 1;
                timePassed = 0f;
            }
        }
        yield return null;
    }
}
