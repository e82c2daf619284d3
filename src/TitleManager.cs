/*
 * Runs the title menu. Update moves a wrapping highlight over the entries and, on confirm, loads
 * the stage-select or edit-select scene, opens the option menu, or quits. Start restores the last
 * highlighted entry from MainManager, starts two endless decorative animations, and on first
 * launch runs a sequence of option, key-config and name-entry windows. While any of those windows
 * is open, Update ignores input and UpdateKeyHelp shows help for the first open one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrameVex;

public class TitleManager : MonoBehaviour 
{
	protected static TitleManager instance;

	[SerializeField]
	private RectTransform Cursor;
	[SerializeField]
	private List<RectTransform> Contents;
	private List<Text> ContentTexts;
	[SerializeField]
	private Text Version;
	[SerializeField]
	private RectTransform Layout;
	private int SelectedIndex;
	[SerializeField]
	private PictoText KeyHelpText;

	[SerializeField]
	private OptionMenu OptionMenu;
	[SerializeField]
	private NameEntry NameEntryWindow;
	[SerializeField]
	private KeyConfigWindow KeyConfigWindow;
	[SerializeField]
	private DialogWindow DialogWindow;

	[SerializeField]
	private RectTransform TitleLogoTexture;
	[SerializeField]
	private RectTransform TitleRumia;

	private enum eIndex
	{
		PLAY = 0,
		EDIT,
		OPTION,
		EXIT,
	}

	public static TitleManager Instance 
	{
		get 
		{
			if (instance == null) 
			{
				instance = (TitleManager)FindObjectOfType(typeof(TitleManager));

				if (instance == null) 
				{
					Debug.LogWarning(typeof(TitleManager) + " is nothing");
				}
			}

			return instance;
		}
	}

	void Start () 
	{
		Version.text = BrameVex.Utility.Version;
		UpdateKeyHelp();
		SoundManager.Instance.PlayBGM(SoundManager.eBGM.TITLE);

		SelectedIndex = MainManager.Instance.TitleIndex;

		// The highlight is set a frame later, after ContentTexts below has been filled, because
		// MoveCursor recolours those texts.
		Utility.Invoke(this,
			() =>
			{
				MoveCursor(0);
			}, 1
		);

		ContentTexts = new List<Text>();
		foreach(RectTransform content in Contents)
		{
			ContentTexts.Add(content.GetComponent<Text>());
		}

		StartCoroutine(MoveRumia());
		StartCoroutine(MoveTitleTexture());

		// 初回起動
		if (SaveData.GetContent().first == false)
		{
			StartCoroutine(RunFirst());
		}
	}

	void Update()
	{
		if (OptionMenu.IsOpen() || NameEntryWindow.IsOpen() || KeyConfigWindow.IsOpen())
		{
			return;
		}

		if (InputEx.GetButtonDown(InputEx.Button.A))
		{
			switch((eIndex)SelectedIndex)
			{
			case eIndex.PLAY:
				MainManager.Instance.Shene = MainManager.eShene.STAGE_SELECT;
				FadeManager.Instance.LoadLevel("stage_select", 0.5f);
				// Remembered so the same entry is highlighted when the title scene is loaded
				// again.
				MainManager.Instance.TitleIndex = SelectedIndex;
				SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
				break;
			case eIndex.EDIT:
				MainManager.Instance.Shene = MainManager.eShene.EDIT_SELECT;
				FadeManager.Instance.LoadLevel("edit_select", 0.5f);
				MainManager.Instance.TitleIndex = SelectedIndex;
				SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
				break;
			case eIndex.OPTION:
				MainManager.Instance.Shene = MainManager.eShene.OPTION;
				OptionMenu.Open(true);
				UpdateKeyHelp();
				SoundManager.Instance.PlaySE(SoundManager.eSE.MENU);
				break;
			// Any index outside the first three quits.
			default:
			case eIndex.EXIT:
				Application.Quit();
				break;
			}
		}
		else if (InputEx.GetButtonRepeat(InputEx.Button.U) && !InputEx.GetButton(InputEx.Button.D))
		{
			MoveCursor(-1);
		}
		else if (InputEx.GetButtonRepeat(InputEx.Button.D) && !InputEx.GetButton(InputEx.Button.U))
		{
			MoveCursor(1);
		}
	}

	private void MoveCursor(int move = 0)
	{
		int nextIndex = SelectedIndex + move;
		int max = Contents.Count-1;

		if (nextIndex < 0)
		{
			nextIndex = max;
		}

		if (nextIndex > max)
		{
			nextIndex = 0;
		}

		SelectedIndex = nextIndex;

		if (!Cursor.gameObject.activeInHierarchy)
		{
			// The cursor first appears at the entry with width +64, and the tween below then
			// widens it to +128 over 0.1 s.
			Cursor.gameObject.SetActive(true);
			Cursor.anchoredPosition = new Vector2(Contents[nextIndex].localPosition.x, Contents[nextIndex].localPosition.y + Layout.localPosition.y);
			Cursor.sizeDelta = new Vector2(Contents[nextIndex].sizeDelta.x + 64, Contents[nextIndex].sizeDelta.y);
		}

		GUITween.ValueTo
			(
				Cursor,
				null,
				GUITween.Hash
				(
					"duration", 0.1f,
					"x", Contents[nextIndex].localPosition.x,
					"y", Contents[nextIndex].localPosition.y + Layout.localPosition.y,
					"width", Contents[nextIndex].sizeDelta.x + 128,
					"height", Contents[nextIndex].sizeDelta.y,
					"scale", new Vector3(1, 1, 1),
					"ease",GUITween.EaseType.easeInOutSine
				)
			);

		for(int i = 0; i < ContentTexts.Count; i++)
		{
			// Relies on ContentTexts sharing the order of Contents.
			ContentTexts[i].color = i == SelectedIndex ? Color.white : Color.black;
		}

		if (move != 0)
		{
			SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
		}
	}

	public void UpdateKeyHelp()
	{
		string helpText;
		// The first open window in this order decides the help; name entry and key config open
		// over the option menu in RunFirst.
		if (NameEntryWindow.IsOpen())
		{
			helpText = "[8]選択 [0]入力 [1]取消 [2]終了 [3]変換 [4][5]切替";
		}
		else if (DialogWindow.IsOpen())
		{
			helpText = "[14]選択 [0]決定 [1]取消";
		}
		else if (KeyConfigWindow.IsOpen())
		{
			helpText = "設定したいボタンを押してください";
		}
		else if (OptionMenu.IsOpen())
		{
			helpText = "[13]選択 [14]変更 [0]決定 [1]戻る";
		}
		else
		{
			helpText = "[13]選択 [0]決定";
		}
		helpText = Utility.KeyHelpConv(helpText);
		KeyHelpText.SetText(helpText);
	}

	/// <summary>
	/// Drifts the logo diagonally in a 60 s loop. It starts at (+512, −512) from its scene
	/// position, passes that position at t = 30 s, and reaches (−512, +512) before jumping back.
	/// </summary>
	private IEnumerator MoveTitleTexture()
	{
		float duration = 60.0f;
		float move = 1024.0f;
		Vector3 pos = TitleLogoTexture.localPosition;
		pos.x += move / 2;
		pos.y -= move / 2;

		for(float t = 0.0f; ; )
		{
			t += Time.deltaTime;
			if (t > duration) t -= duration;
			TitleLogoTexture.localPosition = pos + new Vector3((-t/duration) * move, (t/duration) * move, 0);
			yield return null;
		}
	}

	private IEnumerator MoveRumia()
	{
		// Bobs by up to 15 units on a sine with a 2 × 8 = 16 s period. Wrapping t at 16 keeps the
		// sine argument small.
		float duration = 8.0f;
		float move = 15.0f;
		Vector3 pos = TitleRumia.localPosition;
		for(float t = 0.0f; ; )
		{
			t += Time.deltaTime;
			if (t > duration * 2) t -= duration * 2;
			TitleRumia.localPosition = pos + new Vector3(0, Mathf.Sin(Mathf.PI * t/duration) * move,0);
			yield return null;
		}
	}

	/// <summary>
	/// After opening each window, the sequence waits a frame before polling IsOpen. The key-config
	/// step runs only when a gamepad is attached. The first flag is set only after the name entry
	/// closes.
	/// </summary>
	private IEnumerator RunFirst()
	{
		// オプション開く
		OptionMenu.Open(isWindow: false);
		yield return null;

		if (Input.GetJoystickNames().Length > 0)
		{
			// キーコン開く
			KeyConfigWindow.Open(isForce:true);
			UpdateKeyHelp();
			yield return null;
			while(KeyConfigWindow.IsOpen())
			{
				yield return null;
			}
			yield return null;
		}

		// なまえ登録
		NameEntryWindow.SetName(SaveData.GetContent().ownerName);
		NameEntryWindow.Open();
		UpdateKeyHelp();
		yield return null;
		while(NameEntryWindow.IsOpen())
		{
			yield return null;
		}

		SaveData.GetContent().first = true;

		// The option menu opened at the start stays behind the later windows until this point.
		OptionMenu.Close();
	}
}
