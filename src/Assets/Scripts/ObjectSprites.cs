/*
 * Holds sprite references assigned in the Unity Inspector, so other scripts can take ground,
 * stone, hero, monster, save-point, quest and sword images from one component.
 */
using UnityEngine;


public class ObjectSprites : MonoBehaviour {

    public Sprite sprWhiteMask;
    public Sprite sprAlpha;

    public Sprite[] sprGroundOff;

    public Sprite[] sprStone;

    public Sprite[] sprHero;

    public Sprite[] sprHeroRest;

    public Sprite[] sprHeroBack;


    public Sprite[] sprHeroHB;

    public Sprite[] sprHeroRestHB;

    public Sprite[] sprHeroBackHB;


    public Sprite[] sprMonsterA;

    public Sprite[] sprMonsterB;

    public Sprite[] sprMonsterC;

    public Sprite[] sprSavePoint;

    public Sprite[] sprQuestEffect;

    public Sprite sprEmpty;

    public Sprite sprInfinite;

    public Sprite sprQuestBoxCurrent;
    public Sprite sprQuestBoxComplete;
    public Sprite sprQuestBoxIncomplete;


    public Sprite sprSword;
    public Sprite sprSword00;

    /// <summary>
    /// Becomes true in Awake, so other code can tell whether this component has woken; the public
    /// setter lets callers change it.
    /// </summary>
    bool bInitialized = false;

    public bool Initialized
    {
        get { return bInitialized; }
        set { bInitialized = value; }
    }

	// Use this for initialization
	void Awake ()
    {
        bInitialized = true;
    }
}
