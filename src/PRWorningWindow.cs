using UnityEngine;
using UnityEngine.UI;

public class PRWorningWindow : MonoBehaviour {
	[SerializeField]
	Text text;

	//表示する文章
	string[] messages = {
		"",//NONE
		"ここには設置出来ません",//NOT_PUT
		"これ以上高くには設置出来ません",

	};

	//種類
	public enum eType
    {
		NONE,
		NOT_PUT,
        NOT_PUT_HEIGHT,
	}

	//状態
	eType type;

	// Use this for initialization
	void Start () {
        gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update () {
		
	}

	//開く
	public void Open(eType type)
    {
		//コンポーネントを取得
		GUITween tween = GetComponent<GUITween>();
		//取得出来たら破棄(終了時の設定を取得するため)
		if (tween != null)
		{
			//破棄する
			Object.Destroy(tween);
		}

		this.type = type;
		gameObject.SetActive(true);
		// messages is indexed by enum value, so its order must match eType.
		text.text = messages[(int)type];

		//開くアニメーション
		GUITween.OpenDialog(gameObject);
	}

	//閉じる
	public void Close()
	{
		// Reset first so the close callback can see whether Open ran during the animation; if so,
		// the panel stays visible.
		type = eType.NONE;
		//非表示なら何もしない
		if (!gameObject.activeSelf)
		{
			return;
		}
		//閉じるアニメーション
		GUITween.CloseDialog(gameObject, () =>
		{
			//閉じている間に再度開かれていなければ
			if (type == eType.NONE)
			{
				//閉じたら非表示にする
				gameObject.SetActive(false);
			}
		});
	}

	//種類を取得
	public eType GetType()
	{
		return type;
	}
}
