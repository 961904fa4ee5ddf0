/*
 * Plays the game's sound effects. On Awake it adds its own AudioSource to the GameObject and loads
 * one clip for each Effect value from Resources. PlayEffect maps an Effect to its clip and plays
 * it as a one-shot on that shared source, unless the stored EffectOn setting turns effects off.
 * isPlaying reports whether that source is sounding. Awake must have run before either public
 * method, since both rely on the source it creates.
 */
using UnityEngine;

public class EF : MonoBehaviour {

	/// <summary>
	/// Each value pairs with one clip field and one switch case in PlayEffect; a new value with no
	/// case falls to default and plays nothing.
	/// </summary>
	public enum Effect
	{
		Gesture,
		Move1,
		Move2,
		MonsterCUnited,
		WrongMove,
		Select,
		Close,
		GameOver,
		GetItem,
		GetItem2,
		MonsterAttack,
		KillMonster,
		GoToNextLevel,
		GetTrophy,
		QuestComplete,
		GetQuestItem,
		GoblinTalks,
		LastLevel

	};

	AudioSource efSource;




	AudioClip efGesture;
	AudioClip efMove1;
	AudioClip efMove2;
	AudioClip efMonsterCUnited;
	AudioClip efWrongMove;
	AudioClip efSelect;
	AudioClip efClose;
	AudioClip efGameOver;
	AudioClip efGetItem;
	AudioClip efGetItem2;
	AudioClip efMonsterAttack;
	AudioClip efKillMonster;
	AudioClip efGoToNextLevel;
	AudioClip efGetTrophy;
	AudioClip efQuestComplete;
	AudioClip efGetQuestItem;
	AudioClip efGoblinTalks;
	AudioClip efLastLevel;

	/// <summary>
	/// Set to true only as the last step of Awake, after every clip load has been attempted;
	/// nothing here resets it.
	/// </summary>
	public bool bInitialized=false;

	/// <summary>
	/// True while any one-shot started on this source is still sounding.
	/// </summary>
	public bool isPlaying()
	{
		if (efSource.isPlaying){
			return true;
		}
		return false;
	}

	void Awake()
	{
		efSource = gameObject.AddComponent<AudioSource>();
		// Keeps the new source silent until PlayEffect starts a clip.
		efSource.playOnAwake = false;
		// A path not found under a Resources folder leaves its field null.
		efGesture = Resources.Load<AudioClip>("Audio/drag");
		efMove1=Resources.Load<AudioClip>("Audio/Footstep_Dirt_00");;
		efMove2=Resources.Load<AudioClip>("Audio/Footstep_Dirt_01");;
		efMonsterCUnited=Resources.Load<AudioClip>("Audio/move");;
		efWrongMove=Resources.Load<AudioClip>("Audio/wrong_move");;
		efSelect=Resources.Load<AudioClip>("Audio/ok");;
		efClose=Resources.Load<AudioClip>("Audio/close");;
		efGameOver=Resources.Load<AudioClip>("Audio/gameover");;
		efGetItem=Resources.Load<AudioClip>("Audio/item_added");;
		efGetItem2=Resources.Load<AudioClip>("Audio/FX_item_get");;
		efMonsterAttack=Resources.Load<AudioClip>("Audio/monster_attack");;
		efKillMonster=Resources.Load<AudioClip>("Audio/sword-unsheathe3");;
		efGoToNextLevel=Resources.Load<AudioClip>("Audio/next_level");;
		efGetTrophy=Resources.Load<AudioClip>("Audio/earn_jewel");;
		efQuestComplete=Resources.Load<AudioClip>("Audio/quest_complete");;
		efGetQuestItem=Resources.Load<AudioClip>("Audio/quest_item");;
		efGoblinTalks=Resources.Load<AudioClip>("Audio/goblin_chat");;
		efLastLevel=Resources.Load<AudioClip>("Audio/last_level");;


		bInitialized=true;
	}

	public void PlayEffect(Effect ef)
	{
		// A missing key reads as 1, so effects are on by default; any stored value other than 1
		// mutes every effect.
		if (SecuredPlayerPrefs.GetInt ("EffectOn", 1) != 1)
			return;

		// Volume is set back to full on every call.
		efSource.volume=1.0f;
		switch (ef) {
		case Effect.Gesture:
				// PlayOneShot layers clips on the one source, so rapid calls overlap instead of
				// cutting each other off.
				efSource.PlayOneShot (efGesture);
				break;
		case Effect.Move1:
			efSource.PlayOneShot (efMove1);
			break;
		case Effect.Move2:
			efSource.PlayOneShot (efMove2);
			break;
		case Effect.MonsterCUnited:
			efSource.PlayOneShot (efMonsterCUnited);
			break;
		case Effect.WrongMove:
			efSource.PlayOneShot (efWrongMove);
			break;
		case Effect.Select:
			efSource.PlayOneShot (efSelect);
			break;
		case Effect.Close:
			efSource.PlayOneShot (efClose);
			break;
		case Effect.GameOver:
			efSource.PlayOneShot (efGameOver);
			break;		
		case Effect.GetItem:
			efSource.PlayOneShot (efGetItem);
			break;
		case Effect.GetItem2:
			efSource.PlayOneShot (efGetItem2);
			break;
		case Effect.MonsterAttack:
			efSource.PlayOneShot (efMonsterAttack);
			break;
		case Effect.KillMonster:
			efSource.PlayOneShot (efKillMonster);
			break;

		case Effect.GoToNextLevel:
			efSource.PlayOneShot (efGoToNextLevel);
			break;
		case Effect.GetTrophy:
			efSource.PlayOneShot (efGetTrophy);
			break;

		case Effect.QuestComplete:
			efSource.PlayOneShot (efQuestComplete);
			break;

		case Effect.GetQuestItem:
			efSource.PlayOneShot (efGetQuestItem);
			break;
		case Effect.GoblinTalks:
			efSource.PlayOneShot (efGoblinTalks);
			break;
		case Effect.LastLevel:
			efSource.PlayOneShot (efLastLevel);
			break;
		// Reached only by an int cast to Effect that matches no named value; nothing is played.
		default:
			break;
		}
	}


}
