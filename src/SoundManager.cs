/*
 * Plays SE and BGM cues through two CriAtomSource components added at runtime, one for each cue
 * sheet. Cue numbers come from the enum values. The current BGM is tracked so a repeated request
 * does nothing, and volumes come from the save data.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SoundManager : SingletonMonoBehaviour<SoundManager> 
{
	[SerializeField]
	private string cueSheetSE;

	[SerializeField]
	private string cueSheetBGM;

	private CriAtomSource atomSourceSE;
	private CriAtomSource atomSourceBGM;

	public enum eBGM : int {
		NONE = -1,
	    TITLE = 0,
		PLAY,
		EDIT,
		
		CLEAR,
	}

	public enum eSE : int {
			CURSOR = 0,
			OK,
			CANCEL,
			MENU,
			PUT,
			DELETE,
			SWITCH,
			EXPLOSION,
			WATER,
	        JUMP,
		    LANDING,
			MAGMA,
			STAR,
		}

	private CriAtomExPlayback playback;
	private eBGM currentBGM = eBGM.NONE;
	
	void Start() 
	{
		Init();
	}

	private void Init()
	{
		// Each source is created once, and PlaySE and PlayBGM can call this before Start.
		if( atomSourceSE == null )
		{
			atomSourceSE = gameObject.AddComponent<CriAtomSource>();
			atomSourceSE.cueSheet = cueSheetSE;
			atomSourceSE.use3dPositioning = false;
		}
		
		if( atomSourceBGM == null )
		{
			atomSourceBGM = gameObject.AddComponent<CriAtomSource>();
			atomSourceBGM.cueSheet = cueSheetBGM;
			atomSourceBGM.use3dPositioning = false;
		}

		// Init runs on every PlaySE and BGM change, so volumes are refreshed there as well.
		UpdateVolume();
	}
	
	void Update () 
	{
	}

	public void UpdateVolume()
	{
		atomSourceSE.volume = (float)SaveData.GetContent().SEVolume;
		atomSourceBGM.volume = (float)SaveData.GetContent().BGMVolume;
	}
	
	public void PlaySE(eSE index) {
		Init();
		atomSourceSE.Play((int)index);
	}

	public void PlaySE(eSE index, float delay)
	{
		// Waits delay seconds in a coroutine, so this component must be active.
		StartCoroutine( PlaySEDelay( index, delay ) );
	}
	
	private IEnumerator PlaySEDelay(eSE index, float delay)
	{
		yield return new WaitForSeconds( delay );
		PlaySE( index );
	}

	public void PlayBGM(eBGM index) {
		// Asking for the BGM already playing keeps it going instead of restarting it.
		if( index == currentBGM )
		{
			return;
		}
		
		Init();
		// 一旦止める
		if( currentBGM != eBGM.NONE )
		{
			// Stops the previous track through its playback handle before the new cue starts.
			playback.Stop ();
		}

		playback = atomSourceBGM.Play((int)index);

		currentBGM = index;
	}

	public void StopBGM()
	{
		if( currentBGM != eBGM.NONE )
		{
			playback.Stop ();
		}

		// Reset to NONE so the next PlayBGM starts again.
		currentBGM = eBGM.NONE;
	}
}
