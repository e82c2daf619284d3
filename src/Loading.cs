using UnityEngine;

/// <summary>
/// 通信中の表示. シーンでは閉じた状態(CanvasGroup の alpha が 0)で置く.
/// </summary>
public class Loading : SingletonMonoBehaviour<Loading>
{
	public void Open()
	{
		GetComponent<CanvasGroup>().alpha = 1;
	}

	public void Close()
	{
		GetComponent<CanvasGroup>().alpha = 0;
	}
}
