using UnityEngine;
using System.Collections.Generic;

public class PRStar : PRSprite
{
	[SerializeField]
	private List<Sprite> Sprites = new List<Sprite>();

	/// <summary>
	/// Shared by all stars so they twinkle in step; advanced once per frame through
	/// animationCountOnce.
	/// </summary>
	private static float AnimeCount = 0;

	private int[] AnimeTable = new int[] {
		0,
		1,
		2,
		3
	};

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		// スプライトの切り替え
		renderer.sprite = Sprites[AnimeTable[(int)(AnimeCount / 0.125f)]];

		// ここでアニメーションのカウントを更新
		if (animationCountOnce) {
			AnimeCount += Time.deltaTime;
			// Wraps at 0.5 seconds so the frame index above stays 0 to 3 at 0.125 seconds each.
			AnimeCount %= 0.5f;
			animationCountOnce = false;
		}
	}
}
