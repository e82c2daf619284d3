// Stand-in for the CRI ADX2 audio plug-in (an audio device): CriAtomSource keeps its cue sheet,
// volume and the cues playing; Play and Stop change that state. No sound is made.
using System.Collections.Generic;
using UnityEngine;

public class CriAtomSource : MonoBehaviour
{
	public string cueSheet = string.Empty;
	public float volume = 1f;
	public bool use3dPositioning = true;
	/// <summary>Cue ids started and not stopped, oldest first.</summary>
	public readonly List<int> playing = new List<int>();

	public CriAtomExPlayback Play(int cueId)
	{
		playing.Add(cueId);
		return new CriAtomExPlayback(this, cueId);
	}

	public void Stop() { playing.Clear(); }
}

public struct CriAtomExPlayback
{
	readonly CriAtomSource source;
	readonly int cueId;

	public CriAtomExPlayback(CriAtomSource source, int cueId)
	{
		this.source = source;
		this.cueId = cueId;
	}

	public void Stop()
	{
		if (source != null) source.playing.Remove(cueId);
	}
}
