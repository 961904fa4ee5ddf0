/*
 * Holds the sprites for story mode, assigned per phase. It looks up quest item and quest-complete
 * sprites by a 1-based quest phase.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Analytics;

public class StoryModeSprites : MonoBehaviour {
	public Sprite[] sprQuestItem1;
	public Sprite[] sprQuestItem2;
	public Sprite[] sprQuestItem3;
	public Sprite[] sprQuestItem4;
	public Sprite[] sprQuestItem5;
	public Sprite[] sprQuestItem6;
	public Sprite sprQuestionMark;
	public Sprite[] sprQuestComplete;
	public Sprite sprBGUp;
	public Sprite sprBGDown;
	public Sprite sprBGLeft;
	public Sprite sprBGRight;
	public Sprite sprBGStoryCommon;

	public Sprite sprTileUp;
	public Sprite sprTileDown;
	public Sprite sprTileLeft;
	public Sprite sprTileRight;
	public Sprite sprNPCQuestionMark;
	bool bInitialized = false;
	/// <summary>
	/// This property is set to true in Awake.
	/// </summary>
	public bool Initialized
	{
		set{ bInitialized = value;}
		get{ return bInitialized;}
	}
	void Awake()
	{
		bInitialized = true;
	}
	/// <summary>
	/// Phases 1 to 6 index their own array with idx. Any other phase falls back to the first sprite
	/// of set 1 and ignores idx.
	/// </summary>
	public Sprite GetQuestItemSprite(int questPhase, int idx = 0)
	{
		switch(questPhase)
		{
		case 1:
			return sprQuestItem1[idx];
		case 2:
			return sprQuestItem2[idx];
		case 3:
			return sprQuestItem3[idx];
		case 4:
			return sprQuestItem4[idx];
		case 5:
			return sprQuestItem5[idx];
		case 6:
			return sprQuestItem6[idx];
		default:
			return sprQuestItem1[0];
		}
	}

	public Sprite GetQuestCompleteSprite(int questPhase)
	{
		// The phase is 1-based, so phase 1 reads index 0.
		return sprQuestComplete[questPhase - 1];
	}
}
