using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// PR カーソル
/// </summary>
public class PRCursor : PRSprite
{
	[SerializeField]
	private List<Sprite> Sprites	= new List<Sprite>();
	
	private float AnimeCount = 0;	///< フレーム
	
	private const float	AnimeMax = 1.0f;	///< アニメ最大
	
	/// <summary>
	/// Two passes over four frames, so the sprite loops twice while the hue goes round once.
	/// </summary>
	private int[]			AnimeTable = new int[]{0, 1, 2, 3,  0, 1, 2, 3};
	
	/// <summary>
	/// Start this instance.
	/// </summary>
	void Start () 
	{	
	}

	/// <summary>
	/// Update this instance.
	/// </summary>
	void Update () 
	{
		// 表示切り替え
		int index = (int)(AnimeCount/(AnimeMax/AnimeTable.Length));
		// AnimeCount stays below AnimeMax after the modulo, so index stays in 0..7. With 1.0 and 8
		// entries, each frame lasts 0.125 s.
		renderer.sprite = Sprites[AnimeTable[index]];
		// Hue goes 0..360 over AnimeMax seconds.
		material.SetFloat("_Hue", 360.0f*AnimeCount/AnimeMax);
		
		// COUNT
		AnimeCount += Time.deltaTime;
		// The modulo keeps the remainder, so a long frame does not reset the cycle.
		AnimeCount %= AnimeMax;
	}
}
