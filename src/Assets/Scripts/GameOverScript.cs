/*
 * Shows the game-over panel with a four-frame sprite animation picked by cause of death and plays
 * the attack and game-over sounds. After 1.3 s, the Continue button passes the click to the mode
 * scene found on GameSceneManager. Awake finds or creates the persistent EFManager, loads the
 * default frames and sets Initialized. BindGameScene has to run before a continue click can reach
 * a mode scene, since curMode stays Undefined until then. DoGameOverAnimation, ShowGameOverPanel
 * and HideGameOverPanel share bRun and the timers with the two coroutines ShowGameOverPanel
 * starts.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class GameOverScript : MonoBehaviour {

	Main mainScene;
    InfiniteModeScene infiniteModeScene;
    StoryModeScene storyModeScene;
    TimeAttackModeScene timeAttackScene;
	
	public CanvasGroup gameOverPanel;
	public Image gameOverImage;
	/// <summary>
	/// Four animation frames; causes with only two images repeat them in slots 2 and 3 so the
	/// four-step loop alternates.
	/// </summary>
	Sprite[] sprGameOver;
	int gameOverAnimationIdx = 0;
	
	private bool bInitialized = false;

	public bool Initialized
	{
		get { return bInitialized; }
		set { bInitialized = value; }
	}

	public enum CAUSEOFDEATH
	{
		MonsterA,
		MonsterB,
		MonsterC,
		InfiniteMove,
		TimeOver,
        Undefnied
	}

    enum CURRENT_MODE
    {
        Main,
        StoryMode,
        InfiniteMode,
        TimeAttackMode,
        Undefined
    }

    /// <summary>
    /// Set by BindGameScene and read only by GameOverContinueButtonClicked.
    /// </summary>
    CURRENT_MODE curMode = CURRENT_MODE.Undefined;
	CAUSEOFDEATH causeOfDeath = CAUSEOFDEATH.Undefnied;
	
	float timePassed = 0;
	float timePassedForEnableButton = 0;
	/// <summary>
	/// False until EnableButtonCR has counted 1.3 s after the panel is shown; continue clicks are
	/// ignored meanwhile.
	/// </summary>
	bool bContinueButtonEnabled;
	
	/// <summary>
	/// True while GameOverAnimationCR loops; it also stops DoGameOverAnimation from restarting
	/// until HideGameOverPanel clears it.
	/// </summary>
	bool bRun = false;

	BG bgManager;
    EF efManager;

	void Awake()
	{
        // Global Object 중에서 꼭 정의되어 있어야 하는 Object인지 Checking.
        if (GameObject.Find("EFManager") != null)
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

		bContinueButtonEnabled = false;
		
		// 아래부터 이미지들(애니메이션) 로드하기.
		sprGameOver = new Sprite[4];
		// Default frames, the same set the MonsterA case reloads.
		sprGameOver[0] = Resources.Load<Sprite>("Animation/gameover1");
		sprGameOver[1] = Resources.Load<Sprite>("Animation/gameover2");
		sprGameOver[2] = Resources.Load<Sprite>("Animation/gameover3");
		sprGameOver[3] = Resources.Load<Sprite>("Animation/gameover4");
		
		bInitialized = true;
    }

	public bool IsActiveSelf()
	{
		return gameOverPanel.gameObject.activeSelf;
	}

    /// <summary>
    /// GameSceneManager must exist when this is called. If several mode components sit on it, the
    /// first found in the order Main, Infinite, Story, TimeAttack wins; if none, curMode keeps its
    /// earlier value.
    /// </summary>
    public void BindGameScene()
    {
        mainScene = GameObject.Find("GameSceneManager").GetComponent<Main>();
        infiniteModeScene = GameObject.Find("GameSceneManager").GetComponent<InfiniteModeScene>();
        storyModeScene = GameObject.Find("GameSceneManager").GetComponent<StoryModeScene>();
        timeAttackScene = GameObject.Find("GameSceneManager").GetComponent<TimeAttackModeScene>();

        if(mainScene != null)
        {
            curMode = CURRENT_MODE.Main;
        }
        else if(infiniteModeScene != null)
        {
            curMode = CURRENT_MODE.InfiniteMode;
        }
        else if(storyModeScene != null)
        {
            curMode = CURRENT_MODE.StoryMode;
        }
        else if(timeAttackScene != null)
        {
            curMode = CURRENT_MODE.TimeAttackMode;
        }
    }

	/// <summary>
	/// With the default Undefnied cause no case matches, so the frames, position and size from the
	/// previous call or from Awake are reused.
	/// </summary>
	public void DoGameOverAnimation(CAUSEOFDEATH cod = CAUSEOFDEATH.Undefnied)
	{
		if(bRun)
			return;
		
		efManager.PlayEffect(EF.Effect.MonsterAttack);
		
		causeOfDeath = cod;
		
		switch(causeOfDeath)
		{
			case CAUSEOFDEATH.MonsterA:  // active 키네시스 좀비 
			    sprGameOver[0] = Resources.Load<Sprite>("Animation/gameover1");
				sprGameOver[1] = Resources.Load<Sprite>("Animation/gameover2");
				sprGameOver[2] = Resources.Load<Sprite>("Animation/gameover3");
				sprGameOver[3] = Resources.Load<Sprite>("Animation/gameover4");

				gameOverImage.transform.localPosition = new Vector3(0, 85, 0);
				gameOverImage.GetComponent<RectTransform>().sizeDelta = new Vector2(258, 164);

			break;

			case CAUSEOFDEATH.MonsterB:  // 초록 머리 키네시스 유령  

				sprGameOver[0] = Resources.Load<Sprite>("Animation/gameover_goblin1");
				sprGameOver[1] = Resources.Load<Sprite>("Animation/gameover_goblin2"); 
				sprGameOver[2] = sprGameOver[0];	
				sprGameOver[3] = sprGameOver[1];	

				gameOverImage.transform.localPosition = new Vector3(0, 57, 0);
				gameOverImage.GetComponent<RectTransform>().sizeDelta = new Vector2(264, 108);
			break;

			case CAUSEOFDEATH.MonsterC:

				sprGameOver[0] = Resources.Load<Sprite>("Animation/gameover_demon1");
				sprGameOver[1] = Resources.Load<Sprite>("Animation/gameover_demon2");
				sprGameOver[2] = sprGameOver[0];
				sprGameOver[3] = sprGameOver[1];

                gameOverImage.transform.localPosition = new Vector3(0, 77, 0);
                gameOverImage.GetComponent<RectTransform>().sizeDelta = new Vector2(360, 148);
				break;

			case CAUSEOFDEATH.InfiniteMove:

				sprGameOver[0] = Resources.Load<Sprite>("Animation/gameover_lost1");
				sprGameOver[1] = Resources.Load<Sprite>("Animation/gameover_lost2");
				sprGameOver[2] = sprGameOver[0];
				sprGameOver[3] = sprGameOver[1];

				gameOverImage.transform.localPosition = new Vector3(0, 120, 0);
				gameOverImage.GetComponent<RectTransform>().sizeDelta = new Vector2(193, 234);
			break;

			case CAUSEOFDEATH.TimeOver:

				sprGameOver[0] = Resources.Load<Sprite>("Animation/gameover_time1");
				sprGameOver[1] = Resources.Load<Sprite>("Animation/gameover_time2");
				sprGameOver[2] = Resources.Load<Sprite>("Animation/gameover_time3");
				sprGameOver[3] = Resources.Load<Sprite>("Animation/gameover_time4");

				gameOverImage.transform.localPosition = new Vector3(0, 98, 0);
				gameOverImage.GetComponent<RectTransform>().sizeDelta = new Vector2(309, 189);
			break;
		}
		
		// The first frame is set before the panel appears so it does not open on a frame left from
		// an earlier run.
		gameOverAnimationIdx = 0;
		gameOverImage.sprite = sprGameOver[gameOverAnimationIdx];
		
		ShowGameOverPanel();
		
		StartCoroutine(PlayGameOverEffect());
	}
	
	/// <summary>
	/// The half-second wait lets the GameOver sound follow the MonsterAttack sound played at the
	/// start of DoGameOverAnimation.
	/// </summary>
	IEnumerator PlayGameOverEffect()
	{
		yield return new WaitForSeconds(0.5f);
			efManager.PlayEffect(EF.Effect.GameOver);
	}
	
	public void GameOverContinueButtonClicked()
    {
        if (bContinueButtonEnabled == true)
        {
            efManager.PlayEffect(EF.Effect.Select);

            // Main and Undefined modes have no branch, so a click there only plays the select
            // sound.
            if (curMode == CURRENT_MODE.StoryMode)
            {
                storyModeScene.GameOverContinueButtonClicked();
            }
            else if (curMode == CURRENT_MODE.InfiniteMode)
            {
                infiniteModeScene.GameOverContinueButtonClicked();
            }
            else if (curMode == CURRENT_MODE.TimeAttackMode)
            {
                timeAttackScene.OnGameOverPanelClosed();
            }
        }
    }
	
	public void ShowGameOverPanel()
    {
        gameOverPanel.gameObject.SetActive(true);
		// The zero position is what isGameOverPanelShowing tests for; HideGameOverPanel moves it
		// away again.
		gameOverPanel.transform.localPosition = Vector3.zero;
		gameOverPanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(1.5f);
		
		timePassed = 0;
		timePassedForEnableButton = 0;
		gameOverAnimationIdx = 0;
		bRun = true;
		
		StartCoroutine(GameOverAnimationCR());
		
		// Cleared before EnableButtonCR starts because that coroutine loops only while the flag is
		// false; if it were still true the coroutine would end at once.
		bContinueButtonEnabled = false;
		StartCoroutine(EnableButtonCR());
    }
	
	/// <summary>
	/// Plays the GameOver animation.
	/// </summary>
	/// <returns>The animation.</returns>
	IEnumerator GameOverAnimationCR()
	{
		while(bRun)
		{
			yield return new WaitForSeconds(0);
			timePassed += Time.deltaTime;
			// Frames change every 0.2 s, or every 0.6 s for TimeOver. TimeOver plays frames 0, 1,
			// 2, 3 once and then holds frame 3; other causes wrap from 3 back to 0.
			if(timePassed >= (0.2f * ((causeOfDeath == CAUSEOFDEATH.TimeOver) ? 3 : 1)))
			{
				timePassed = 0;
				gameOverAnimationIdx++;
				if(gameOverAnimationIdx >= 4)
				{
					if(causeOfDeath == CAUSEOFDEATH.TimeOver)
					{
						gameOverAnimationIdx = 3;
					}
					else
					{
						gameOverAnimationIdx = 0;
					}
				}
				
				gameOverImage.sprite = sprGameOver[gameOverAnimationIdx];
			}
		}
	}
	
	IEnumerator EnableButtonCR()
	{
		while(bContinueButtonEnabled == false)
		{
			yield return new WaitForSeconds(0);
			timePassedForEnableButton += Time.deltaTime;
			if(timePassedForEnableButton >= 1.3f)
			{
				bContinueButtonEnabled = true;
				timePassedForEnableButton = 0;
			}
		}
	}
	
	public void HideGameOverPanel()
    {
        // Moving to x = 1280 makes isGameOverPanelShowing return false, and clearing bRun ends
        // GameOverAnimationCR at its next check.
        gameOverPanel.transform.localPosition = new Vector3(1280, 0, 0);
		bRun = false;
		gameOverPanel.gameObject.SetActive(false);
    }

	/// <summary>
	/// Reports by position, while IsActiveSelf reports the active flag.
	/// </summary>
	public bool isGameOverPanelShowing()
	{
		if(gameOverPanel.transform.localPosition == Vector3.zero)
		{
			return true;
		}
		return false;
	}
}
