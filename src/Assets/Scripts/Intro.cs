/*
 * Shows the logo fully opaque and starts loading the Main scene after half a second. Meanwhile a
 * frame loop adds Time.deltaTime until the total reaches one, which takes about one second.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Intro : MonoBehaviour {

    public GameObject goLogo;

    IEnumerator animationIE;

    public Intro()
    {
    }
    public static float playtime = 1f;

    void Start () {
        animationIE = DoLogoAnimationCR();
        StartCoroutine(animationIE);
	}

    IEnumerator DoLogoAnimationCR()
    {
        float alpha = 0f;
        goLogo.GetComponent<Image>().color = new Color(1, 1, 1, 1);

        alpha = 0f;

        // Started before the loop, so the scene load runs alongside it.
        StartCoroutine(LoadScene("Main", 0.5f));

        while (true)
        {
            yield return new WaitForEndOfFrame();
            alpha += Time.deltaTime;
            if (alpha >= 1f)
            {
                break;
            }
        }

    }

    IEnumerator LoadScene(string sceneName, float delay)
    {
        yield return new WaitForSeconds(delay);
        AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
        // Yields each frame until the asynchronous load completes.
        while (!async.isDone)
        {
            yield return new WaitForSeconds(0f);
        }
        yield return null;
    }
}
