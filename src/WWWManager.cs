/*
 * Each public call builds a URL under ServerURL, starts a WWW and runs Request as a coroutine.
 * Request waits for the WWW, logs any error and hands it to a callback that turns it into a list
 * of stages or a success flag. UpdateStageData passes no callback, so its outcome is only logged.
 */
using UnityEngine;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 投稿ステージのサーバーとの通信. 失敗した場合も例外にせず、コールバックに false や空のリストを返す.
/// </summary>
public class WWWManager : SingletonMonoBehaviour<WWWManager>
{
	/// <summary>
	/// 検索条件. SearchWindow の項目と StageSelectManager.SetSearchType の文字列はこの順番.
	/// </summary>
	public enum eType
	{
		NEW = 0,	// 新しい順
		OLD,		// 古い順
		PLAY,		// 遊ばれている順
		GOOD,		// そーなのかー順
	}

	[Serializable]
	public class StageItem
	{
		public string uid;
		public string data;
		public int play;
		public int good;
	}

	[Serializable]
	private class StageList
	{
		public List<StageItem> stages = new List<StageItem>();
	}

	/// <summary>
	/// サーバーのアドレス.
	/// </summary>
	[SerializeField]
	private string ServerURL = string.Empty;

	public void GetStageData(UnityAction<List<StageItem>> callback, int offset, eType type, int num)
	{
		// For offset 14, num 14 and GOOD the query reads "/stages?offset=14&num=14&type=3";
		// TrimEnd keeps a ServerURL ending in "/" from doubling the slash.
		string url = string.Format("{0}/stages?offset={1}&num={2}&type={3}", ServerURL.TrimEnd('/'), offset, num, (int)type);
		StartCoroutine(Request(new WWW(url), (www) =>
		{
			List<StageItem> list = new List<StageItem>();
			if (string.IsNullOrEmpty(www.error))
			{
				try
				{
					// A body that is not valid JSON throws ArgumentException, which is logged and
					// leaves list empty for the callback.
					list = JsonUtility.FromJson<StageList>(www.text).stages;
				}
				catch (ArgumentException e)
				{
					Debug.LogWarning("GetStageData " + e.Message);
				}
			}
			callback(list);
		}));
	}

	public void PostStageData(BrameVex.Stage stage, UnityAction<bool> callback)
	{
		WWWForm form = new WWWForm();
		form.AddField("data", JsonUtility.ToJson(stage));
		StartCoroutine(Request(new WWW(ServerURL.TrimEnd('/') + "/stages", form), (www) =>
		{
			// Success means only that WWW reported no error; the reply body is not read.
			callback(string.IsNullOrEmpty(www.error));
		}));
	}

	/// <summary>
	/// 遊ばれた回数とそーなのかーを加える.
	/// </summary>
	public void UpdateStageData(string uid, int play, int good)
	{
		WWWForm form = new WWWForm();
		form.AddField("uid", uid);
		form.AddField("play", play);
		form.AddField("good", good);
		StartCoroutine(Request(new WWW(ServerURL.TrimEnd('/') + "/stages/update", form), null));
	}

	private IEnumerator Request(WWW www, UnityAction<WWW> onDone)
	{
		yield return www;
		if (!string.IsNullOrEmpty(www.error))
		{
			Debug.LogWarning("WWW error " + www.error);
		}
		if (onDone != null)
		{
			onDone(www);
		}
	}
}
