/*
 * Holds dungeon-mode sprites assigned in the Unity Inspector as public fields. Awake sets
 * Initialized true as soon as the component loads, and its public setter lets other code change
 * that flag.
 */
using UnityEngine;

public class DungeonModeSprites : MonoBehaviour {
	public Sprite sprExitRoom;
	public Sprite sprTrophy;
	public Sprite sprTreasure;
	public Sprite sprTreasureBoxAnimation1;
	public Sprite sprTreasureBoxAnimation2;
	public Sprite sprGoblerPopUp;
	public Sprite[] sprGobler;
	public Sprite sprGold;	
	public Sprite sprSword;
	public Sprite sprSword00;
	public Sprite sprSwordMax;
	public Sprite sprSwordMax00;
	public Sprite sprLife;
	public Sprite sprLife00;
	public Sprite sprLifeMax;
	public Sprite sprLifeMax00;
	public Sprite sprScroll;
	public Sprite sprPortal;
	
	bool bInitialized;
	public bool Initialized{
		get{return bInitialized;}
		set{bInitialized = value;}
	}

	// Use this for initialization
	void Awake () {
		bInitialized = true;
	}
}
