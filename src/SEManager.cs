/*
 * Plays sound-effect cues from the attached CriAtomSource and copies the saved SE volume onto it
 * every frame.
 */
using UnityEngine;

[RequireComponent(typeof(CriAtomSource))]
public class SEManager : SingletonMonoBehaviour<SEManager>
{
		[SerializeField]
		private CriAtomSource atomSourceSe;

	public enum eSE : int {
			CURSOR = 0,
			OK,
			CANCEL,
			MENU,
			PUT,
			DELETE,
			SWITCH,
			EXPLOSION,
			STAR,
		}
	
	void Start () {
	}
	
	void Update () {
        // Volume is reread each frame, so a changed SEVolume takes effect on the next frame.
        atomSourceSe.volume = (float)SaveData.GetContent().SEVolume;
	}

	public void Play(eSE index) {
		atomSourceSe.Play((int)index);
	}
}
