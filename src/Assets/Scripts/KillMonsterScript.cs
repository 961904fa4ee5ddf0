/*
 * Plays queued kill animations one at a time. Each request adds an entry to killMonsterQueue, and
 * its coroutine waits until that entry is at the head. It then loads a four-frame sprite set for
 * the monster type, slides the panel in with a fade, steps through the frames and hides the panel.
 * HideKillMonsterPanel removes the head entry, which releases the next waiting request. The parent
 * object is activated on each request and deactivated once the queue is empty. The EF component
 * found or created in Awake plays the kill sound.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class KillMonsterScript : MonoBehaviour {

    public CanvasGroup killMonsterPanel;
    public Image killMonsterImage;
    public Sprite[] sprKillMonster;

    int killMonsterAnimationIdx;
    int killMonsterAnimationStep;

    ArrayList killMonsterQueue;

    bool bInitialized;

    public bool Initialized { get { return bInitialized; } set { bInitialized = value; } }
    KILLMONSTERTYPE killMonsterType = KILLMONSTERTYPE.Undefnied;


    enum CURRENT_MODE
    {
        Main = 0
    ,    StoryMode
    ,    InfiniteMode
    ,    TimeAttackMode
    , Undefined
    }
    float timePassed;
    bool bDoFrameAnimation;
    public bool BDoFrameAnimation { get { return bDoFrameAnimation; } }

    EF efManager;

    /// <summary>
    /// Reuses an existing EFManager or creates one, and keeps it across scene loads, so every scene
    /// shares one sound player.
    /// </summary>
    private void Awake()
    {
        if (GameObject.Find("EFManager") != null)
        {
            efManager = GameObject.Find("EFManager").GetComponent<EF>();
            DontDestroyOnLoad(efManager);
        }
        else
        {
            GameObject go = new GameObject("EFManager");
            efManager = go.AddComponent<EF>();
            DontDestroyOnLoad(efManager);
        }


        // These are the default frames. Each sprite set has four entries, and the frame loop takes
        // its frame count from the array length.
        sprKillMonster = new Sprite[4];
        sprKillMonster[0] = Resources.Load<Sprite>("Animation/gameover1");
        sprKillMonster[1] = Resources.Load<Sprite>("Animation/gameover2");
        sprKillMonster[2] = Resources.Load<Sprite>("Animation/gameover3");
        sprKillMonster[3] = Resources.Load<Sprite>("Animation/gameover4");

        killMonsterQueue = new ArrayList();
        killMonsterQueue.Clear();

        bInitialized = true;
    }

    public bool IsActiveSelf()
    {
        return transform.parent.gameObject.activeSelf;
    }
    public void BindGameScene()
    {
    }


    public void DoKillMonsterAnimation(KILLMONSTERTYPE kmt = KILLMONSTERTYPE.Undefnied)
    {
        transform.parent.gameObject.SetActive(true);
        // Each Add boxes the enum value anew, so two requests of the same type are still distinct
        // entries.
        killMonsterQueue.Add(kmt);
        StartCoroutine(DoKillMonsterAnimationCR(kmt));
    }

    IEnumerator DoKillMonsterAnimationCR(KILLMONSTERTYPE kmt)
    {
        // This is the entry just added by DoKillMonsterAnimation. Because != on object compares
        // references, the wait ends only when this exact entry reaches the head, or when the queue
        // is empty.
        object queued = killMonsterQueue[killMonsterQueue.Count - 1];
        while (killMonsterQueue.Count > 0 && killMonsterQueue[0] != queued)
        {
            yield return new WaitForSeconds(0);
        }

        killMonsterType = kmt;
        switch (killMonsterType)
        {
            case KILLMONSTERTYPE.MonsterA:
                SetMonsterSpriteA();
                break;
            case KILLMONSTERTYPE.MonsterB:
                SetMonsterSpriteB();
                break;
            case KILLMONSTERTYPE.MonsterC:
                SetMonsterSpriteC();
                break;
            default:
                // InfiniteMove and Undefnied land here and get the default gameover frames back,
                // replacing any monster set loaded earlier.
                for (int i = 0; i < sprKillMonster.Length; i++) sprKillMonster[i] = Resources.Load<Sprite>("Animation/gameover" + (i + 1));
                break;
        }
        killMonsterAnimationIdx = 0;
        killMonsterImage.sprite = sprKillMonster[killMonsterAnimationIdx];

        ShowKillMonsterPanel();
        StartCoroutine(PlayKillMonsterEffect());
    }

    public void SetMonsterSpriteA()
    {
        sprKillMonster[0] = Resources.Load<Sprite>("Animation/kill_fire0");
        sprKillMonster[1] = Resources.Load<Sprite>("Animation/kill_fire1");
        sprKillMonster[2] = Resources.Load<Sprite>("Animation/kill_fire2");
        sprKillMonster[3] = Resources.Load<Sprite>("Animation/kill_fire3");
    }
    public void SetMonsterSpriteB()
    {
        sprKillMonster[0] = Resources.Load<Sprite>("Animation/kill_goblin0");
        sprKillMonster[1] = Resources.Load<Sprite>("Animation/kill_goblin1");
        sprKillMonster[2] = Resources.Load<Sprite>("Animation/kill_goblin2");
        sprKillMonster[3] = Resources.Load<Sprite>("Animation/kill_goblin3");
    }
    public void SetMonsterSpriteC()
    {
        sprKillMonster[0] = Resources.Load<Sprite>("Animation/kill_demon0");
        sprKillMonster[1] = Resources.Load<Sprite>("Animation/kill_demon1");
        sprKillMonster[2] = Resources.Load<Sprite>("Animation/kill_demon2");
        sprKillMonster[3] = Resources.Load<Sprite>("Animation/kill_demon3");
    }


    IEnumerator PlayKillMonsterEffect()
    {
        yield return new WaitForSeconds(0.5f);
    }


    public void KillMonsterContinueButtonClicked()
    {
        HideKillMonsterPanel();
    }



    public void ShowKillMonsterPanel()
    {
        transform.parent.gameObject.SetActive(true);
        // A local position of zero marks the panel as shown, and isKillMonsterPanelShowing tests
        // exactly this value.
        killMonsterPanel.transform.localPosition = Vector3.zero;
        killMonsterPanel.GetComponent<CanvasFadeIn>().RunCanvasFadeInScript(0.2f);
        // The frame loop starts 0.05 s later, once the 0.2 s fade has begun.
        Invoke("PlayAnimation", 0.05f);
    }

    void PlayAnimation()
    {
        timePassed = 0f;
        killMonsterAnimationIdx = 0;
        killMonsterAnimationStep = 0;
        bDoFrameAnimation = true;

        StartCoroutine(KillAnimationCR());
    }

    /// <summary>
    /// With four sprites, frames change at about 0.3, 0.6, 0.9 and 1.2 s. The sound plays when the
    /// index reaches 3, just after the third frame (index 2) is shown. After the fourth frame the
    /// index wraps and step 1 begins; since timePassed was just reset, the panel hides about 0.8 s
    /// later.
    /// </summary>
    IEnumerator KillAnimationCR()
    {
        while (bDoFrameAnimation)
        {
            // A wait of zero seconds resumes about once per frame, so the timing comes from summed
            // deltaTime.
            yield return new WaitForSeconds(0f);
            timePassed += Time.deltaTime;
            if (timePassed >= 0.3f)
            {
                if (killMonsterAnimationStep == 0) //do monster show animation
                {
                    timePassed = 0f;
                    killMonsterImage.sprite = sprKillMonster[killMonsterAnimationIdx];
                    killMonsterAnimationIdx++;

                    if (killMonsterAnimationIdx == 3)
                    {
                        //play sound
                        efManager.PlayEffect(EF.Effect.KillMonster);
                    }
                    if (killMonsterAnimationIdx >= sprKillMonster.Length)
                    {
                        killMonsterAnimationIdx = 0;
                        killMonsterAnimationStep++;
                    }
                }
                else if (killMonsterAnimationStep == 1)
                {
                    if (timePassed >= 0.8f)
                    {
                        killMonsterAnimationStep++;
                        // Hiding clears bDoFrameAnimation, which ends this loop.
                        HideKillMonsterPanel();
                    }
                }
            }
        }

    }


    public int GetKillMonsterQueueCount()
    {
        return killMonsterQueue.Count;
    }

    public void HideKillMonsterPanel()
    {
        // Moved off-screen to x = -1280, so the position test reports the panel as not showing.
        killMonsterPanel.transform.localPosition = new Vector3(-1280f, 0, 0);
        bDoFrameAnimation = false;
        killMonsterAnimationIdx = 0;
        killMonsterImage.sprite = sprKillMonster[killMonsterAnimationIdx];

        // Removing the head entry lets the next queued coroutine proceed. The parent is hidden
        // only when no request remains.
        if (killMonsterQueue.Count > 0)
        {
            killMonsterQueue.RemoveAt(0);
        }
        if (killMonsterQueue.Count == 0)
        {
            transform.parent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Returns true only while the panel sits exactly at the zero position set by
    /// ShowKillMonsterPanel.
    /// </summary>
    public bool isKillMonsterPanelShowing()
    {
        if (killMonsterPanel.transform.localPosition == Vector3.zero)
        {
            return true;
        }
        return false;
    }

    public enum KILLMONSTERTYPE
    {
        MonsterA = 0
    , MonsterB
    , MonsterC
    , InfiniteMove
    , Undefnied
    }
}
