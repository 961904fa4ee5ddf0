/*
 * Holds sprite arrays for the hero and NPCs and returns one sprite, looked up either by an NPC key
 * string or by a numeric NPC index. Both lookups pick an array and then index it with sprIdx. A
 * key that matches no case falls back to sprAlpha. Awake sets the Initialized flag so other code
 * can check readiness before looking sprites up.
 */
using UnityEngine;

public class CharacterSprites : MonoBehaviour {
    public Sprite sprAlpha;
    public Sprite[] sprHero;
    public Sprite[] sprHeroHB;
    public Sprite[] sprNPCApple;
    public Sprite[] sprNPCDemon;
    public Sprite[] sprNPCKnight;
    public Sprite[] sprNPCMaster;
    public Sprite[] sprNPCPriest;
    public Sprite[] sprNPCPrincess;
    public Sprite[] sprNPCGoblin;
    public Sprite[] sprNPCGirl;
    public Sprite[] sprNPCGirlDead;
    public Sprite[] sprNPCGobler;
    public Sprite[] sprNPCAppleNo;
    public Sprite[] sprNPCMasterNo;
    public Sprite[] sprNPCEco;
    public Sprite[] sprNPCCreature;
    public Sprite[] sprNPCBonusStage;

    private bool bInitialized = false;
    public bool Initialized {
        get { return bInitialized; }
        set { bInitialized = value; }
    }
    
    /// <summary>
    /// Marks the component ready as soon as Unity wakes it.
    /// </summary>
    void Awake() {
        bInitialized = true;
    }

    /// <summary>
    /// Several keys differ from their field names: "npc_king" returns sprNPCEco, "shop_goblin02"
    /// returns sprNPCGobler and "mon_b_goblin01" returns sprNPCGoblin. sprIdx must be within the
    /// chosen array's length, or the indexer throws IndexOutOfRangeException.
    /// </summary>
    public Sprite GetNPCSpriteByNPCName(string npcName, int sprIdx = 0) {
        switch (npcName) {
            case "npc_bonus":
                return sprNPCBonusStage[sprIdx];

            case "npc_priest":
                return sprNPCPriest[sprIdx];

            case "npc_apple":
                return sprNPCApple[sprIdx];

            case "npc_girl":
                return sprNPCGirl[sprIdx];

            case "npc_knight":
                return sprNPCKnight[sprIdx];

            case "npc_girl_dead":
                return sprNPCGirlDead[sprIdx];

            case "npc_master":
                return sprNPCMaster[sprIdx];

            case "mon_b_goblin01":
                return sprNPCGoblin[sprIdx];

            case "npc_demon":
                return sprNPCDemon[sprIdx];

            case "hero01":
                return sprHero[sprIdx];

            case "npc_princess":
                return sprNPCPrincess[sprIdx];

            case "shop_goblin02":
                return sprNPCGobler[sprIdx];
                
            case "npc_king":
                return sprNPCEco[sprIdx];

            case "npc_creature":
                return sprNPCCreature[sprIdx];

            case "npc_master_no":
                return sprNPCMasterNo[sprIdx];
        }

        // Unknown names, including null, return sprAlpha instead of throwing.
        return sprAlpha;
    }

    /// <summary>
    /// The index order follows the name lookup with "npc_bonus" left out. Index 0 is the priest and
    /// index 13 is the "npc_master_no" array, so index 8 returns sprHero.
    /// </summary>
    public Sprite GetNPCSpriteByNPCIdx(int npcIdx, int sprIdx = 0) {
        switch (npcIdx) {            
            case 0:
                return sprNPCPriest[sprIdx];
            case 1:
                return sprNPCApple[sprIdx];
            case 2:
                return sprNPCGirl[sprIdx];
            case 3:
                return sprNPCKnight[sprIdx];
            case 4:
                return sprNPCGirlDead[sprIdx];
            case 5:
                return sprNPCMaster[sprIdx];
            case 6:
                return sprNPCGoblin[sprIdx];
            case 7:
                return sprNPCDemon[sprIdx];
            case 8:
                return sprHero[sprIdx];
            case 9:
                return sprNPCPrincess[sprIdx];
            case 10:
                return sprNPCGobler[sprIdx];                
            case 11:
                return sprNPCEco[sprIdx];
            case 12:
                return sprNPCCreature[sprIdx];
            case 13:
                return sprNPCMasterNo[sprIdx];
        }

        // Any index outside 0 to 13, including a negative one, returns sprAlpha.
        return sprAlpha;
    }
}
