/*
 * Fades this object's CanvasGroup to opaque over interval seconds, runs one action, waits a frame
 * and fades back, with isFading letting only one such sequence run at a time.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

/// <summary>
/// 画面のフェード. フェードアウトしてからシーンの読み込みや関数を呼び、フェードインする.
/// フェード中の呼び出しは無視されるので、ボタンの連打で二度読み込まれない.
/// </summary>
public class FadeManager : SingletonMonoBehaviour<FadeManager>
{
	private bool isFading = false;

	public void LoadLevel(string scene, float interval)
	{
		CallFunc(() =>
		{
			Application.LoadLevel(scene);
		}, interval);
	}

	public void CallFunc(UnityAction func, float interval)
	{
		if (isFading)
		{
			return;
		}
		// Cleared only after the fade-in, so calls until then are dropped, not queued.
		isFading = true;
		StartCoroutine(Fade(func, interval));
	}

	private IEnumerator Fade(UnityAction func, float interval)
	{
		CanvasGroup canvas = GetComponent<CanvasGroup>();
		// フェードアウト
		for (float t = 0; t < interval; t += Time.deltaTime)
		{
			// With interval 0.5 at 60 frames a second, alpha climbs about 1/30 a frame for some 30
			// frames; an interval of 0 skips the loop and jumps to 1.
			canvas.alpha = t / interval;
			yield return null;
		}
		canvas.alpha = 1;

		func();
		// シーンの読み込みはフレームの終わりなので、1フレーム待つ
		yield return null;

		// フェードイン
		for (float t = 0; t < interval; t += Time.deltaTime)
		{
			canvas.alpha = 1 - t / interval;
			yield return null;
		}
		canvas.alpha = 0;
		isFading = false;
	}
}
