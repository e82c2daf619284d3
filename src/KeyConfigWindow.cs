/*
 * Shows a window that records a new joystick layout one button at a time and asks for confirmation
 * before saving it. Open fades the window in and starts the KeyConfig coroutine. After half a
 * second, that coroutine polls InputEx every frame for each prompt until it sees a joystick button
 * or a fully deflected axis that is not already taken. The recorded list is applied to InputEx
 * straight away, saved on acceptance and rolled back on refusal; Close fades the window out and
 * refreshes the title's key help.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using BrameVex;
using UnityEngine.Events;

public class KeyConfigWindow : MonoBehaviour
{
	[SerializeField] private List<RectTransform> Buttons;
	[SerializeField] private eState State;
	[SerializeField] private PictoText ButtonName;
	[SerializeField] private DialogWindow DialogWindow;

	/// <summary>
	/// Indexed by position in Buttons, so there must be at least as many names as Buttons entries.
	/// The twelve prompts follow the enum from U to R2, which leaves OK and CANCEL with their
	/// current bindings.
	/// </summary>
	readonly string[] BUTTON_NAMES = new string[]
	{
		"[9]カーソルの移動",
		"[12]カーソルの移動",
		"[10]カーソルの移動",
		"[11]カーソルの移動",
		"[0]決定・ブロックの設置",
		"[1]キャンセル・ブロックを戻す",
		"[2]行動開始・エディターメニューを開く",
		"[3]ズーム切替",
		"[4]ブロック切替・ブロック選択を開く",
		"[5]ブロック切替・向きの変更",
		"[6]ステージを回転",
		"[7]ステージを回転",
	};

	enum eState
	{
		NONE = 0,
		CLOSE,
		CLOSE_START,
		OPEN,
		OPEN_START,
	}

	// Use this for initialization
	void Start ()
	{
		this.GetComponent<CanvasGroup>().alpha = 0;
		this.GetComponent<RectTransform>().localScale = Vector3.zero;
	}

	// Update is called once per frame
	void Update ()
	{
		switch (State)
		{

		case eState.NONE: break;
		case eState.CLOSE_START:
			break;

		case eState.CLOSE:
			break;

		case eState.OPEN_START:			
			break;

		case eState.OPEN:
			if (DialogWindow.IsOpen()){
				return;
			}
			break;
		}
	}

	IEnumerator KeyConfig(bool isForce)
	{
		List<SaveData.Key> keyConfig = new List<SaveData.Key>();

		yield return new WaitForSeconds(0.5f);

		// キーコンフィグ設定開始
		for (int i = 0 ; i < Buttons.Count ; i++)
		{
			GUITween.ValueTo(Buttons[i],
				Buttons[i].GetComponent<CanvasGroup>(),
				GUITween.Hash("duration", 0.2f,
				              "scale", new Vector3(1f,1f,1f),
				              "alpha", 1f,
				              "ease", GUITween.EaseType.easeInOutSine));
			ButtonName.SetText(BUTTON_NAMES[i]);

			while (true)
			{
				KeyCode code = InputEx.GetInputKeycode(true);
				SaveData.Key axisKey = InputEx.GetInputAxis();
				bool overlap = false;

				// If a joystick button has already been recorded, or the same axis and direction
				// has, this frame's input is rejected and polling continues.
				foreach (SaveData.Key key in keyConfig)
				{
					// 同じボタンを入力していないか？
					if ((code != KeyCode.None)&&(key.key == (int)code))
					{
						overlap = true;
					}

					if (axisKey != null)
					{
						// 同じボタンを入力していないか？
						if ((key.axis == axisKey.axis)&&(key.positive == axisKey.positive))
						{
							overlap = true;
						}
					}
				}

				// When a button and an axis are both held in the same frame, the button is taken.
				if ((code != KeyCode.None)&&(!overlap))
				{
					SaveData.Key add = new SaveData.Key();
					add.key = (int)code;
					keyConfig.Add(add);
					SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
					break;
				}
				if ((axisKey != null)&&(!overlap))
				{
					keyConfig.Add(axisKey);
					SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
					break;
				}
				yield return null;
			}
			GUITween.ValueTo(Buttons[i],
				Buttons[i].GetComponent<CanvasGroup>(),
		     GUITween.Hash("duration", 0.2f,
		                   "scale", new Vector3(1f,1f,1f),
		                   "alpha", 0f,
		                   "ease", GUITween.EaseType.easeInOutSine));
			yield return null;
		}

		ButtonName.SetText(string.Empty);

		// backup
		List<SaveData.Key> keyConfigBack = SaveData.GetContent().keyConfig;
		InputEx.Set(keyConfig);

		DialogWindow.Open("この設定でよろしいですか？", () =>
		{
			SaveData.GetContent().keyConfig = keyConfig;
			Close();
		}
		,() =>
		{
			// On refusal the default layout and the old one over it come back; in forced mode
			// recording starts again instead of closing.
			InputEx.Init();
			InputEx.Set(keyConfigBack);
			if (isForce){
				StartCoroutine(KeyConfig(true));
			}else{
				Close();
			}
		},false);
	}

	public void Open(bool isForce = false)
	{
		// Open calls made while the window is opening or open are ignored, so only one recording
		// coroutine starts per opening.
		if (State == eState.OPEN_START)
		{
			return;
		}
		if (State == eState.OPEN)
		{
			return;
		}
		State = eState.OPEN_START;

		UnityAction callback = () =>
		{
			State = eState.OPEN;

		};

		GUITween.ValueTo(this.GetComponent<RectTransform>(),
			this.GetComponent<CanvasGroup>(),
						GUITween.Hash("duration", 0.2f,
			"scale", new Vector3(1f,1f,1f),
							"alpha", 1f,
							"ease", GUITween.EaseType.easeInOutSine,
						"callback", callback));

		StartCoroutine(KeyConfig(isForce));
	}

	public void Close()
	{
		if (State == eState.CLOSE_START)
		{
			return;
		}
		if (State == eState.CLOSE)
		{
			return;
		}
		State = eState.CLOSE_START;

		UnityAction callback = () =>
		{
			State = eState.CLOSE;
			TitleManager.Instance.UpdateKeyHelp();
		};

		GUITween.ValueTo(this.GetComponent<RectTransform>(),
			this.GetComponent<CanvasGroup>(),
						GUITween.Hash("duration", 0.2f,
						              "scale", new Vector3(0f,0f,0f),
						              "alpha", 0f,
						              "ease", GUITween.EaseType.easeInOutSine,
						              "callback", callback));
	}

	public bool IsOpen()
	{
		return ((State == eState.OPEN)||(State == eState.OPEN_START)||(State == eState.CLOSE_START));
	}

}
