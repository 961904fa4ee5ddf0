using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;

public partial class InfiniteModeScene : MonoBehaviour
{
    private static Dictionary<string, object> dict = new Dictionary<string, object>();

    // 게임에 등장하는 게임 보드의 Column과 Row 숫자.
    public static int MAX_Y = 16;   // Row
    public static int MAX_X = 12;   // Column

    // 영웅, 몬스터 등의 스프라이트 이미지 매수.
    // 프레임 애니메이션때 사용함.
    public static int MAX_CHAR_SPRITE = 4;
    public static int MAX_MONSTER_SPRITE = 3;
    public static int MAX_QUESTITEM_SPRITE = 4;
    public static int MAX_QUESTOK_SPRITE = 3;
    public static int MAX_SAVEPOINT_SPRITE = 3;

    // 몬스터 C의 인스턴스는 정적으로 10개 밖에 없음.
    public static int MAX_MONSTERC_COUNT = 10;
    // 보유할 수 있는 최대 목숨, 최대 칼 수.
    public static int MAX_LIFE = 5;
    public static int MAX_SWORD = 5;

    private IAPurchaser iapPurchaser;

    public AdmobDungeonScript myAdmob;
    private ZENRATIAUnityAdsScript unityAdsManager;
    private LocalizedString localString;

    private ActionAfterShowingInterstitial actionAfterInterstitial = ActionAfterShowingInterstitial.Undefined;
    private bool bShowInterstitialThisTime;

    private CanvasGroup loadingPanel;

    private bool bHairBandPurchased;
    private bool bInitialized = false;
    // 키보드, 터치스와이프 감도.
    private int smoothnessValue = 0;
    // 지형
    private Image[,] mapTileImages;
    // 클리어 조건, 맵 조각, 황금상자, 고블린, 계단(나가는출구,게임오버되는입구)
    private Image[,] objImages;

    // 몬스터들.
    private Image[] monsterAImages;
    // 몬스터A를 가리기 위한 마스크 이미지
    private Image[] monsterALowerMaskImageParent;
    private Image[] monsterALowerMaskImage;
    private Image[] monsterALowerMaskBGImage;
    private Image[] monsterBImages;
    private Image[] monsterBLowerMaskImageParent;
    private Image[] monsterBLowerMaskImage;
    private Image[] monsterBLowerMaskBGImage;
    private Image[] monsterCImages;
    private Image[] monsterCLowerMaskImageParent;
    private Image[] monsterCLowerMaskImage;
    private Image[] monsterCLowerMaskBGImage;

    // 주인공
    private Image characterImage;
    private Image characterLowerMaskImageParent;
    private Image characterLowerMaskImage;
    private Image characterLowerMaskBGImage;

    private Image characterInfiniteImage;
    private Image[] monsterCInfiniteImage;

    private Image savePointImage;

    // 방카운트
    private Image roomMarkABGImage;
    private Image roomMarkAImage;
    private Image roomMarkBBGImage;
    private Image roomMarkBImage;

    // 고블린 표식
    private Image goblinMarkBGImage;

    // 퀘스트수행완료 표식
    private Image questClearImage;

    private Image imageTemplate;

    public InfiniteModeGameInfo gameInfo;
    public GameOverScript gameOver;
    public KillMonsterScript killMonster;
    public Utility util;
    public ObjectSprites objSprites;
    public DungeonModeSprites dungeonSprites;
    public CharacterSprites charSprites;
    public MenuScript menu;

    // 보물 획득 직후 나타나는 판넬
    public GameObject goTreasureRewardsPanel;

    bool bDoTreasureRewardsEffect;
    bool bTreasureRewardPassed;

    Sprite sprGroundOff;
    Sprite sprStone;
    Text trophyMarkText;
    Text roomMarkAText;
    Text roomMarkBText;

    // 몬스터C가 처리중임을 표시.
    bool isProcessingMonsterC;

    // 프레임 애니메이션 중임을 표시.
    bool bDoFrameAnimation;
    // 퀘스트 수행판정 애니메이션 중임을 표시.
    bool bDoQuestClearAnimation;

    // 주인공이 빈 공간으로 이동했음을 상기시킴.
    bool isMovingOnEmpty;

    // 애니메이션을 하기에 충분한 시간이 흘렀는지 판단.
    private float timePassedForCharAnimation;
    private float timePassedForQeustClearAnimation;
    // 한 장소에서의 머무름 시간.
    private float timePassedForCharRestAnimation;
    // 프레임 애니메이션 시 현재 프레임값.
    private int savePointAnimationIdx;
    private int charAnimationIdx;
    // 주인공은 앞으로 걷는가, 뒤로 걷는가.
    private bool bCharMoveUp;
    // 몬스터의 이미지 방향은 바뀌지 않음
    private int monsterAnimationIdx;
    private int monsterCAnimationIdx;
    // 퀘스트판정애니메이션 프레임 값.
    private int questItemAnimationIdx;
    private int questClearAnimationIdx;

    private Vector2 startPos;
    private Vector2 curPos;

    private bool bTouchBegan;
    // 방향키를 한 번 눌렀을 때, 또는 스와이프를 차지한 직후
    // 이동을 마치기 전에는 새로운 명령을 받지 않음을 표시.
    private bool isMoving;
    // 게임 오버 또는 클리어시에는 명령을 받지 않음을 표시.
    private bool stopDetectGesture;
    private float minSwipeDistY = 30f;
    private float minSwipeDistX = 30f;
    // 버퍼링 입력을 위한 변수들.
    private DIRECTION nextMove = DIRECTION.Undefined;
    private DIRECTION lastMove = DIRECTION.Undefined;
    private int heroStepCount = 1;

    private CanvasGroup[] questListPanel;
    // 고블린 상점의 레이아웃 패널.
    private CanvasGroup goblinShopPanel;
    private CanvasGroup afterChooseButtonCG;

    private CanvasGroup afterChooseButtonMapPieceCG;

    // 화살표가 있는 보물상자 획득 직후 상황 전체를 담은 판넬.
    private CanvasGroup treasureAnimationPanel;

    // 위의 판넬 안에서 열리는 보물상자 이미지.
    private Image treasureBoxImage;
    // 박스가 열릴 때 생기는 광선효과를 위한 이미지.
    private Image treasureEffectImage1;
    private Image treasureEffectImage2;
    // 가운데에 나타나는 Success 문자열.
    private Image successImage;
    // 성공적으로 획득했을 때 나타나는 보물상자.
    private Image gotTreasureImage;
    // 판넬 닫기 버튼.
    private Button treasurePanelCloseButton;

    private bool bDoTreasureGetAnimation;  // 보물상자를 하나 획득했을 때 발생하는 이펙트 애니메이션
    private bool bGotTreasureSuccess;      // 보물상자 하나를 획득함.
    private float timePassedForTreasureGet;// 프레임 애니메이션 시간 체크
    private int treasureGetAnimationStep;  // 진행된 프레임 체크
    private int treasureBoxVibrateCount;    // 보물상자가 흔들리는 횟수

    // 보물상자에서 획득한 물품을 표시하는 텍스트. 팝업 형태임.
    private Text dialogText;

    // 무한 모드 동작 초과를 방지하려는 횟수.
    int infiniteLoopCount;
    int[] monsterCInfiniteLoopCount;

    // 현재 몬스터가 움직임을 표시.
    bool[] isMonsterCMoving;
    // 몬스터가 현재 공백을 밟고 있음을 표시.
    bool[] isMonsterCMovingOnEmpty;
    bool[] isMonsterBMoving;

    // 히어로가 뭍에 안착하기 전에 잠시 멈칫거리게 함.
    bool bDoHeroStopAnimation;
    // 안착 후 시간 체크.
    float timePassedForHeroStopAnimation;
    // 땅밟은 후 진행된 프레임 체크
    int heroStopAnimationStep;
    int heroStopOverMoveCount;     // 땅을 밟은 후 처리한 이동 횟수 체크.
    bool[] bDoMonsterCStopAnimation;
    float[] timePassedForMonsterCStopAnimation;
    int[] MonsterCStopAnimationStep;
    int[] MonsterCStopOverMoveCount;

    bool bDoHeroHitByMonsterAnimation;
    float timePassedForHeroHitByMonsterAnimation;

    private BG bgManager;
    private EF efManager;

    private GameObject goScrollSwordBox;
    private Text txtGoldBoxCurrentHave;

    private bool bJustRevivedBefore;



    private GameObject maskImageTemplate;

    public GameObject goHelpButton;
    public GameObject goHelpPanel;
    private IEnumerator IEHelpButtonAnimation;
    private IEnumerator IEHelpPanelAnimation;

    public GameObject goMPHelpButton;
    public GameObject goMPHelpPanel;
    private IEnumerator IEMPHelpButtonAnimation;
    private IEnumerator IEMPHelpPanelAnimation;

    void FixedUpdate()
    {        
        if(!bInitialized)
            return;

        if(bDoFrameAnimation == true)
        {
            // Fixed 타임딜레이는 0.2초라서, 0.2초 되면 프레임 하나씩 바뀜.
            timePassedForCharAnimation += Time.deltaTime;

            // Detect Gesture == true인 동안 Idle 상태 시 따로 이미지 교체를 함.
            // 5초 이상 Idle이면 Rest 이미지로 바뀌고 바뀐 상태를 초기화 시킴.
            if(stopDetectGesture == false)
                timePassedForCharRestAnimation += Time.deltaTime;

            // Hero, Monster, QuestItem, QuestComplete에 대해서 프레임 처리를 함.
            if(timePassedForCharAnimation >= 0.2f)
            {
                timePassedForCharAnimation = 0f;

                savePointAnimationIdx = (savePointAnimationIdx == MAX_SAVEPOINT_SPRITE - 1) ? 0 : savePointAnimationIdx + 1;
                charAnimationIdx = (charAnimationIdx == MAX_CHAR_SPRITE - 1) ? 0 : charAnimationIdx + 1;
                monsterAnimationIdx = (monsterAnimationIdx == MAX_MONSTER_SPRITE - 1) ? 0 : monsterAnimationIdx + 1;
                monsterCAnimationIdx = (monsterCAnimationIdx == MAX_MONSTER_SPRITE - 2) ? 0 : monsterCAnimationIdx + 1;
                questItemAnimationIdx = (questItemAnimationIdx == MAX_QUESTITEM_SPRITE - 1) ? 0 : questItemAnimationIdx + 1;

                savePointImage.sprite = objSprites.sprSavePoint[savePointAnimationIdx];
                
                // Idle이 5초 이상 되면 Hero와 Monster는 rest 이미지로 바뀜.
                if(timePassedForCharRestAnimation > 5f)
                {
                    characterImage.sprite = bHairBandPurchased ? objSprites.sprHeroRestHB[charAnimationIdx] : objSprites.sprHeroRest[charAnimationIdx];
                }
                else 
                {
                    if(isMovingOnEmpty == false)
                    {
                        if(bCharMoveUp == false)
                        {
                            characterImage.sprite = bHairBandPurchased ? objSprites.sprHeroHB[charAnimationIdx] : objSprites.sprHero[charAnimationIdx];
                        }
                        else
                        {
                            characterImage.sprite = bHairBandPurchased ? objSprites.sprHeroBackHB[charAnimationIdx] : objSprites.sprHeroBack[charAnimationIdx];
                        }
                    }
                    else
                    {
                        characterImage.sprite = objSprites.sprAlpha;
                    }
                }

                if(gameInfo.goblinCount > 0 && gameInfo.goblinPos.Y >= 0 && gameInfo.goblinPos.X >= 0)
                {
                    objImages[gameInfo.goblinPos.Y,gameInfo.goblinPos.X].sprite = dungeonSprites.sprGobler[monsterAnimationIdx];
                }

                if(gameInfo.IsMonsterArrFinished)
                {
                    for(int i = 0; i < gameInfo.monsterACount; i++)
                    {
                        if(gameInfo.monsterAStatus[i] == InfiniteModeGameInfo.MONSTERSTATUS.Alive)
                        {
                            monsterAImages[i].sprite = objSprites.sprMonsterA[monsterAnimationIdx];
                        }
                        else if(gameInfo.monsterAArrY[i] >= 0 && gameInfo.monsterAArrX[i] >= 0)
                        {
                            monsterAImages[i].sprite = objSprites.sprAlpha;
                        }
                    }

                    for(int i = 0; i < gameInfo.monsterBCount; i++)
                    {
                        if(gameInfo.monsterBStatus[i] == InfiniteModeGameInfo.MONSTERSTATUS.Alive)
                        {
                            monsterBImages[i].sprite = objSprites.sprMonsterB[monsterAnimationIdx];
                        }
                        else if(gameInfo.monsterBArrY[i] >= 0 && gameInfo.monsterBArrX[i] >= 0)
                        {
                            monsterBImages[i].sprite = objSprites.sprAlpha;
                        }
                    }

                    for(int i = 0; i < gameInfo.monsterCCount; i++)
                    {
                        // 회피 키 수령 후 살아있는 몬스터의 경우 애니메이션
                        if(gameInfo.monsterCStatus[i] == InfiniteModeGameInfo.MONSTERSTATUS.Alive || 
                            gameInfo.monsterCStatus[i] == InfiniteModeGameInfo.MONSTERSTATUS.WillBeDead)
                        {
                            // 몬스터 이미지 정리 시 사용하는 공간을 밟았으면 보이지 않는 스프라이트로 설정
                            if(isMonsterCMovingOnEmpty[i])
                            {
                                monsterCImages[i].sprite = objSprites.sprAlpha;
                            }
                            else
                            {
                                monsterCImages[i].sprite = objSprites.sprMonsterC[monsterCAnimationIdx];
                            }
                        }
                        else if(gameInfo.monsterCArrY[i] >= 0 && gameInfo.monsterCArrX[i] >= 0)
                        {
                            monsterCImages[i].sprite = objSprites.sprAlpha;
                            monsterCInfiniteImage[i].sprite = objSprites.sprAlpha;
                        }
                    }
                }
            }
        }
    }
    
    public void OnAndroidBackButtonClicked()
    {
        if(GameObject.Find("CommonPopUpPanel") != null)
        {
            GameObject.Find("CommonPopUpPanel").transform.FindChild("CommonPopUpManager").GetComponent<CommonPopUpScript>().OnOKButtonClicked();
        }
        else if(goHelpPanel.activeSelf)
        {
            OnHelpPanelCloseButtonClicked();
        }
        else if(goMPHelpPanel.activeSelf)
        {
            OnMPHelpPanelCloseButtonClicked();
        }
        else if(GameObject.Find("ShopPopUpPanel") != null)
        {
            GameObject.Find("ShopPopUpPanel").transform.FindChild("ShopManager").GetComponent<ShopPopUpScript>().OnPopUpCloseButtonClicked();
        }
        else if(GameObject.Find("ReviewPopUpPanel") != null)
        {
            GameObject.Find("ReviewPopUpPanel").transform.FindChild("ReviewManager").GetComponent<ReviewPopUpScript>().OnLaterButtonClicked();
        }
        else if(GameObject.Find("PortalPopUpPanel") != null)
        {
            GameObject.Find("PortalPopUpPanel").transform.FindChild("PortalManager").GetComponent<PortalPopUpScript>().OnNoButtonClicked();
        }
        else if(GameObject.Find("ResetPopUpPanel") != null)
        {
            menu.OnResetPopUpNoButtonClicked();
        }
        else if(GameObject.Find("EpisodeDialogPanel") != null)
        {
            GameObject.Find("EpisodeDialogPanel").transform.FindChild("EpisodeDialogManager").GetComponent<EpisodeDialogScript>().OnNextDialogPopUpCloseButtonClicked();
        }
        // 이하는 햄버거 버튼이 눌린 상태였을 때 처리.
        else if(menu.IsMenuPanelShowing() == true)
        {
            menu.OnCloseButtonClicked();
        }
        else if(goblinShopPanel.gameObject.activeSelf == true)
        {
            GoblinShopCloseButtonClicked(true);
        }
        else if(treasureAnimationPanel.gameObject.activeSelf == true && 
                treasurePanelCloseButton.GetComponent<CanvasGroup>().blocksRaycasts == true)
        {
            OnTreasurePanelCloseButtonClicked();
        }
        else if(GameObject.Find("DialogPanel") != null)
        {
            GameObject.Find("DialogPanel").transform.FindChild("DialogManager").GetComponent<DialogScript>().OnDialogNextClicked();
        }
        else if(GameObject.Find("RevivalPopUpPanel") != null)
        {
            GameObject.Find("RevivalPopUpPanel").transform.FindChild("RevivalManager").GetComponent<RevivalPopUpScript>().OnRetryButtonClicked();
        }
        else if(killMonster.IsActiveSelf())
        {
            return;
        }
        else if(gameOver.IsActiveSelf() == true)
        {
            gameOver.GameOverContinueButtonClicked();
        }
        else 
        {
            if(menu.IsMenuPanelShowing() == false)
                OnMenuButtonClicked();
        }
    }

    void Update()
    {
        if(!bInitialized)
            return;

        #if UNITY_ANDROID
        if(Application.platform == RuntimePlatform.Android 
            && Input.GetKeyUp(KeyCode.Escape))
        {
            OnAndroidBackButtonClicked();
        }
        #endif

        // hero 이미지 멈추는 동작 중엔 gesture 입력 못받게 만들기.
        if(stopDetectGesture)
            return;
        
        // 버퍼를 이용하여 입력효과처럼 처리하고 있으니, 버퍼에 있으면 곧바로 이 함수를 호출.
        if(!isMoving)
        {
            switch(nextMove)
            {
            case DIRECTION.Up:
                MoveUp(false);
                break;
            case DIRECTION.Down:
                MoveDown(false);
                break;
            case DIRECTION.Left:
                MoveLeft(false);
                break;
            case DIRECTION.Right:
                MoveRight(false);
                break;
            default:
                break;
            }
            nextMove = DIRECTION.Undefined;
        }

        // 버퍼에 명령을 저장함.
        if(Input.touchCount > 0)
        {
            Touch theTouch = Input.touches[0];
            switch (theTouch.phase)
            {   
            // touchBegan 직후, 상대적으로 높이를 맞춰 터치좌표를 저장함.
            case TouchPhase.Began:
                startPos = theTouch.position;
                bTouchBegan = true;
                break;
            // 제스쳐가 인식되면 상을 찍는다.
            case TouchPhase.Moved:
            case TouchPhase.Stationary:
                if(bTouchBegan == true) 
                {
                    curPos = theTouch.position;
                    CheckValidGestureAndMove();
                }
                break;
            // 손떗을 때, Phase가 Ended일 것이기 때문에, Touch 이동이 끝남
            case TouchPhase.Ended:
                bTouchBegan = false;
                break;
            }
        }
    }
    
    private void CheckValidGestureAndMove()
    {   
        float posOriginY = startPos.y * 720f / Screen.height;

        // 시작 좌표와 끝 좌표 사이의 (벡터의) 거리가 최소 거리보다 길고
        // 그 안에서의 세로 변화가 가로 변화보다 길 경우
        float absV1 = (new Vector3(0, curPos.y, 0) - new Vector3(0, startPos.y, 0)).magnitude;
        float absV2 = (new Vector3(curPos.x, 0, 0) - new Vector3(startPos.x, 0, 0)).magnitude;

        if(absV1 > absV2)
        {
            if(absV1 > minSwipeDistY)
            {
                timePassedForCharRestAnimation = 0f;

                float dirA = Mathf.Sign(curPos.y - startPos.y);
                if(dirA > 0 && posOriginY >= 50f)
                {
                    efManager.PlayEffect(EF.Effect.Gesture);
                    MoveUp(false);
                    bTouchBegan = false;
                }
                else if(dirA < 0 && posOriginY <= 670f)
                {
                    efManager.PlayEffect(EF.Effect.Gesture);
                    MoveDown(false);
                    bTouchBegan = false;
                }
            }
        }
        // 세로 변화가 작으면 무시함.
        // 가로 변화가 작으면 무시함.
        else if(absV2 > minSwipeDistX)
        {
            timePassedForCharRestAnimation = 0f;

            efManager.PlayEffect(EF.Effect.Gesture);
            float dirB = Mathf.Sign(curPos.x - startPos.x);
            if(dirB > 0)
            {
                MoveRight(false);
                bTouchBegan = false;
            }
            else if(dirB < 0)
            {
                MoveLeft(false);
                bTouchBegan = false;
            }
        }
    }
    
    IEnumerator ShowLoadingPanelCR()
    {
        loadingPanel.GetComponent<LoadingScript>().ShowLoadingPanelImmediate();

        yield return null;
    }

    void Awake()
    {
        Time.fixedDeltaTime = 0.2f;
        QualitySettings.vSyncCount = 0;
    }

    void Start()
    {
        if(bInitialized == false)
            StartCoroutine(Initialize());
    }
}
