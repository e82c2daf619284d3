// Stand-in for the Effekseer effect plug-in (an effect renderer): Play keeps the effect's name.
// Nothing is drawn.
using UnityEngine;

public class EffekseerEmitter : MonoBehaviour
{
	public string effectName;

	public void Play(string name) { effectName = name; }
}
