/*
 * Handles episode stage buttons on the menu. Awake finds or creates the persistent BGManager,
 * EFManager and LocalizedStringManager objects, then looks up MenuManager. A click is ignored
 * while MenuScript.IsEpisodeDialogShowing is set. Otherwise the click sets that flag, plays the
 * select sound and starts CallEpisodeDialog. That coroutine builds the dialog panel, waits for it
 * to initialize, and loads either the story or the dungeon text.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

public class EpisodeListScript : MonoBehaviour
{
	private LocalizedString localString;
	private GameObject goMenuManager;
	private BG bgManager;
	private EF efManager;

	/// <summary>
	/// Each manager is found by name or created, and DontDestroyOnLoad keeps its GameObject across
	/// scene loads so later scenes find it instead of making another.
	/// </summary>
	void Awake()
	{
		// Global Object 중에서 꼭 정의되어 있어야 하는 Object인지 Checking. (ex. StringTable.. 좌, 우화살표 Effect 등등 Active)
		if(GameObject.Find("BGManager") != null)
		{
			bgManager = GameObject.Find("BGManager").GetComponent<BG>();
			DontDestroyOnLoad(bgManager);
		}
		else
		{
			GameObject newGameObject = new GameObject("BGManager");
			bgManager = newGameObject.AddComponent<BG>();
            DontDestroyOnLoad(bgManager);
		}
		
		if(GameObject.Find("EFManager") != null)
		{
			efManager = GameObject.Find("EFManager").GetComponent<EF>();
			DontDestroyOnLoad(efManager);
		}
		else
		{
			GameObject newGameObject = new GameObject("EFManager");
			efManager = newGameObject.AddComponent<EF>();
            DontDestroyOnLoad(efManager);
		}
		
		if(GameObject.Find("LocalizedStringManager") != null)
		{
			localString = GameObject.Find("LocalizedStringManager").GetComponent<LocalizedString>();
			DontDestroyOnLoad(localString);
		}
		else
		{
			GameObject newGameObject = new GameObject("LocalizedStringManager");
			localString = newGameObject.AddComponent<LocalizedString>();
            DontDestroyOnLoad(localString);
		}

		// Not created if absent; both click handlers dereference it.
		goMenuManager = GameObject.Find("MenuManager");
	}

    public void OnEpisodeStoryModeStageButtonClicked(string chlvStr)
    {
        // Episode Dialog가 떠있으면 Return.
        if (goMenuManager.GetComponent<MenuScript>().IsEpisodeDialogShowing == true)
            return;

        // Set before the coroutine starts, so a repeat click in the same frame already returns
        // early.
        goMenuManager.GetComponent<MenuScript>().IsEpisodeDialogShowing = true;

        // Needs at least four digit characters: "0305" gives 3 and 5, which are passed to
        // LoadDialogString in that order; shorter or non-numeric text makes Substring or int.Parse
        // throw.
        int chval = int.Parse(chlvStr.Substring(0, 2));
        int stagenum = int.Parse(chlvStr.Substring(2, 2));

        efManager.PlayEffect(EF.Effect.Select);

        StartCoroutine(CallEpisodeDialog(chval, stagenum, true));		
    }

    public void OnEpisodeDungeonModeStageButtonClicked(int num)
    {
        // Episode Dialog가 떠있으면 Return.
        if (goMenuManager.GetComponent<MenuScript>().IsEpisodeDialogShowing == true)
            return;

        goMenuManager.GetComponent<MenuScript>().IsEpisodeDialogShowing = true;

		efManager.PlayEffect(EF.Effect.Select);

        StartCoroutine(CallEpisodeDialog(num, 0, false));		
    }

	private IEnumerator CallEpisodeDialog(int param1, int param2, bool bShowStoryMode)
	{
		GameObject newGameObject = Instantiate(Resources.Load<GameObject>("Prefabs/EpisodeDialogPanel").gameObject, new Vector3(0, 0, 0), Quaternion.identity);
        
		yield return new WaitForEndOfFrame();

		// Passing false keeps the prefab's local layout under Canvas, and the rename drops the
		// (Clone) suffix Instantiate adds.
		newGameObject.transform.SetParent(GameObject.Find("Canvas").transform, false);
		newGameObject.name = "EpisodeDialogPanel";
	
		EpisodeDialogScript episodeScript = newGameObject.transform.FindChild("EpisodeDialogManager").GetComponent<EpisodeDialogScript>();
		// WaitForSeconds(0) resumes on a later frame, so this polls once per frame and sets
		// DialogStep and the text only after the dialog script reports it is initialized.
		while(episodeScript.Initialized == false)
		{
			yield return new WaitForSeconds(0);
		}
		episodeScript.DialogStep = 0;

		if(bShowStoryMode == true)
		{
            episodeScript.LoadDialogString(param1, param2);
			episodeScript.ShowStoryDialog(true);
		}
		else
		{
            episodeScript.LoadDialogString(param1);
			episodeScript.ShowDungeonDialog(true);
		}
	}
}
