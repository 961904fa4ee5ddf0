/*
 * Plays looping background music from one AudioSource that Awake adds to this GameObject, choosing
 * between two clips loaded from Resources. PlayBGM records the choice in lastBGM so PlayLastBGM
 * can replay it, and SetVolume keeps the volume for later plays.
 */
using UnityEngine;

public class BG : MonoBehaviour
{
	AudioSource bgSource;

	AudioClip bgMain, bgDefault;

	float volume = 1.0f;
	public enum BGM { Main = 0, Default };
	BGM lastBGM = BGM.Default;
	public bool bInitialized = false;

	#region Methods

	void Awake()
	{
		bgSource = this.gameObject.AddComponent<AudioSource> ();
		bgSource.playOnAwake = false;

		bgMain = Resources.Load<AudioClip>("Audio/BG/golucky");
		bgDefault = Resources.Load<AudioClip>("Audio/BG/Timeworn_Pagoda");

		bInitialized = true;
	}

	public void SetVolume(float vol)
	{
		volume = vol;
		bgSource.volume = vol;
	}

	public void PlayLastBGM()
	{
		switch (lastBGM) {
		case BGM.Main: bgSource.clip = bgMain; break;
		case BGM.Default: bgSource.clip = bgDefault; break;
		}
		bgSource.volume = volume;
		bgSource.loop = true;
		bgSource.Play ();
	}

	public void StopBGM()
	{
		if(bgSource.isPlaying)
		{
			bgSource.Stop();
		}
	}

	/// <summary>
	/// Does nothing unless the stored MusicOn value is 1, which is also its default. Asking for
	/// Default while Default is already playing keeps it going without a restart, because the clip
	/// name saved before the swap matches. Main is always stopped and played from the start.
	/// </summary>
	public void PlayBGM(BGM bgm)
	{
		if(SecuredPlayerPrefs.GetInt("MusicOn", 1) != 1)
			return;

		string currentName = string.Empty;
		if (bgSource.clip != null)
			currentName = bgSource.clip.name;

		if(bgm != BGM.Default)
		{
			if(bgSource.isPlaying)
			{
				bgSource.Stop ();
			}
		}
		
		switch(bgm)
		{
		case BGM.Main: bgSource.clip = bgMain; break;
		case BGM.Default: bgSource.clip = bgDefault; break;
		}
		bgSource.volume = volume;
		bgSource.loop = true;

		lastBGM = bgm;

		if (bgm == BGM.Default) {
			if (currentName.Equals (bgSource.clip.name) && bgSource.isPlaying) {
				// Do nothing, let it keep playing
			} else {
				bgSource.Play ();	
			}
		} else {
			bgSource.Play ();
		}
	}
	#endregion
}
