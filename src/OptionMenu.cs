/*
 * Runs the title screen's option menu. Each frame, Update reads InputEx while the menu is open and
 * no name-entry or key-config window is up: up and down move a wrapping cursor, A opens a
 * sub-window, B closes the menu, and left and right change the setting under the cursor. The Move*
 * handlers read a value from SaveData, clamp it, show it on the screen and write it back. Open
 * calls each handler with 0 to show the stored values. Close applies the chosen resolution and
 * saves the data.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// オプションメニュー.
/// </summary>
public class OptionMenu : MonoBehaviour
{
	/// <summary>
	/// Cached by the Instance getter below, which looks it up with FindObjectOfType on first use
	/// and only logs a warning if none is found, so the getter can return null.
	/// </summary>
	protected static TitleManager instance;	///< シングルトンインスタンス
	
	[SerializeField]
	private RectTransform	Cursor;			///< カーソル
	[SerializeField]
	private List<RectTransform>	Contents;	///< 項目
	private int				SelectedIndex;	///< 選択項目
	
	enum eIndex {
		PLAYER_NAME,
		SCREEN,
		BGM,
		SE,
		DIRECTION,
		KEY
	};
	
	private eState 			State;			///< 画面状態
	enum eState {
		NONE,
		CLOSE,
		CLOSE_START,
		OPEN,
		OPEN_START
	};
	
	[SerializeField]
	private RectTransform	Window;				///< ウィンドウ
	[SerializeField]
	private Text			ResolutionText;		///< 解像度テキスト
	/// <summary>
	/// Windowed resolutions picked by SaveData screen indices 0 to 3; index Resolution.Count (4) is
	/// the extra full-screen choice.
	/// </summary>
	private List<Vector2>	Resolution = new List<Vector2>()
	{
		new Vector2(640, 360),
		new Vector2(960, 540),
		new Vector2(1280, 720),
		new Vector2(1600, 900),
	};
	
	[SerializeField]
	private Slider			BGMSlider;			///< BGM スライダー
	
	[SerializeField]
	private Slider			SESlider;			///< SE スライダー
	
	[SerializeField]
	private List<GameObject>			UpDirection;			///< 上画面の方向
	enum eUpDirection {
		LEFT_OFF,
		LEFT_ON,
		RIGHT_OFF,
		RIGHT_ON
	};
	
	[SerializeField]
	private NameEntry		NameEntryWindow;	///< 名前入力 ウィンドウ
	[SerializeField]
	private Text			NameText;			///< 名前入力 テキスト
	
	[SerializeField]
	private KeyConfigWindow KeyConfigWindow;	///< キーコンフィグ ウィンドウ
	
	/// <summary>
	/// シェーポインタの受け取り.
	/// </summary>
	/// <value>シェーのポインタ</value>
	public static TitleManager Instance
	{
		get {
			if (instance == null) {
				instance = (TitleManager)FindObjectOfType(typeof(TitleManager));
				if (instance == null) {
					Debug.LogWarning (typeof(TitleManager) + " is nothing");
				}
			}
			
			return instance;
		}
	}
	
	// Use this for initialization
	void Start ()
	{
		// Hides the menu and shrinks the inner window to zero scale, so it stays invisible until
		// Open tweens it in.
		GetComponent<CanvasGroup>().alpha	= 0;
		Window.GetComponent<CanvasGroup>().alpha	= 0;
		Window.localScale		= Vector3.zero;
		
		// Runs when the name-entry window closes. An empty name is ignored, so the label and the
		// saved owner name keep their earlier value.
		NameEntryWindow.SetOnCloseFunc(() =>
		{
			TitleManager.Instance.UpdateKeyHelp();
			
			string name = NameEntryWindow.GetName();
			if (name.Length > 0) {
				SetName(name);
				
				SaveData.GetContent().ownerName = name;
			}
		});
	}
	
	// Update is called once per frame
	void Update()
	{
		// OPEN_START and CLOSE_START each last one frame here before becoming OPEN or CLOSE.
		// IsOpen still reports true during that one CLOSE_START frame.
		switch (State)
		{
		default:
		case eState.NONE:
			break;
			
		case eState.CLOSE_START:
			State = eState.CLOSE;
			break;
			
		case eState.CLOSE:
			break;
			
		case eState.OPEN_START:
			State = eState.OPEN;
			break;
			
		case eState.OPEN:
			// While a sub-window is open it owns the input, so this menu ignores every button.
			if (NameEntryWindow.IsOpen() == true || KeyConfigWindow.IsOpen() == true) {
				break;
			}
			
			// The else-if chain lets only one of A, B, up or down act per frame. The left/right
			// blocks below are separate ifs and still run in the same frame.
			if (InputEx.GetButtonDown(InputEx.Button.A) == true) {
				// 決定
				switch (SelectedIndex) {
				default:
					break;
				case (int) eIndex.PLAYER_NAME:
					NameEntryWindow.SetName(SaveData.GetContent().ownerName);
					NameEntryWindow.Open();
					TitleManager.Instance.UpdateKeyHelp();
					SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
					break;
				case (int) eIndex.KEY:
					// Key config opens only when Unity reports at least one joystick name;
					// otherwise a cancel sound plays and nothing opens.
					if (Input.GetJoystickNames().Length > 0) {
						KeyConfigWindow.Open(false);
						TitleManager.Instance.UpdateKeyHelp();
						SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
					}
					else {
						SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
					}
					break;
				}
			}
			else if (InputEx.GetButtonDown(InputEx.Button.B) == true) {
				// キャンセル
				Close();
				SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
			}
			else if (InputEx.GetButtonRepeat(InputEx.Button.U) == true && InputEx.GetButton(InputEx.Button.D) == false) {
				// Up or down acts only when the opposite direction is not held, so pressing both
				// does nothing.
				MoveCursor(-1);
			}
			else  if (InputEx.GetButtonRepeat(InputEx.Button.D) == true && InputEx.GetButton(InputEx.Button.U) == false) {
				MoveCursor( 1);
			}
			
			if (SelectedIndex == (int)eIndex.SCREEN) {
				if (InputEx.GetButtonRepeat(InputEx.Button.L) == true && InputEx.GetButton(InputEx.Button.R) == false) {
					MoveScreenMode(-1);
				}
				else if (InputEx.GetButtonRepeat(InputEx.Button.R) == true && InputEx.GetButton(InputEx.Button.L) == false) {
					MoveScreenMode( 1);
				}
			}
			
			if (SelectedIndex == (int)eIndex.BGM) {
				if (InputEx.GetButtonRepeat(InputEx.Button.L) == true && InputEx.GetButton(InputEx.Button.R) == false) {
					MoveBGMVolume(-1);
				}
				else if (InputEx.GetButtonRepeat(InputEx.Button.R) == true && InputEx.GetButton(InputEx.Button.L) == false) {
					MoveBGMVolume( 1);
				}
			}
			
			if (SelectedIndex == (int)eIndex.SE) {
				if (InputEx.GetButtonRepeat(InputEx.Button.L) == true && InputEx.GetButton(InputEx.Button.R) == false) {
					MoveSEVolume(-1);
				}
				else if (InputEx.GetButtonRepeat(InputEx.Button.R) == true && InputEx.GetButton(InputEx.Button.L) == false) {
					MoveSEVolume( 1);
				}
			}
			
			if (SelectedIndex == (int)eIndex.DIRECTION) {
				if (InputEx.GetButtonRepeat(InputEx.Button.L) == true && InputEx.GetButton(InputEx.Button.R) == false) {
					MoveDirection(-1);
				}
				else if (InputEx.GetButtonRepeat(InputEx.Button.R) == true && InputEx.GetButton(InputEx.Button.L) == false) {
					MoveDirection( 1);
				}
			}
			
			break;
		}
	}
	
	/// <summary>
	/// カーソルを動かす.
	/// </summary>
	/// <param name='move'>動かす数</param>
	private void MoveCursor( int move )
	{
		// Wraps at both ends: with 6 items, index 0 moved by -1 becomes 5, and 5 moved by +1
		// becomes 0.
		int move_index = SelectedIndex + move;
		int max_index = Contents.Count-1;
		if (move_index < 0) {
			move_index = max_index;
		}
		if (move_index > max_index) {
			move_index = 0;
		}
		// The cursor tween then moves and resizes the cursor over 0.1 s to the chosen item's
		// position and size.
		SelectedIndex	= move_index;
		
		// 移動
		GUITween.ValueTo(Cursor, null, GUITween.Hash("duration",0.1f, "x",Contents[move_index].localPosition.x, "y",Contents[move_index].localPosition.y, "width",Contents[move_index].sizeDelta.x, "height",Contents[move_index].sizeDelta.y, "scale",new Vector3(1,1,1), "ease",GUITween.EaseType.easeInOutSine));
		
		SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
	}
	
	/// <summary>
	/// スクリーン・モードを動かす.
	/// </summary>
	/// <param name='move'>動かす数</param>
	private void MoveScreenMode( int move )
	{
		// Index 0 to 3 picks a windowed size and 4 means full screen. With the value at 4, a
		// further +1 is clamped back to 4.
		int screen = SaveData.GetContent().screen + move;
		screen = Mathf.Clamp(screen, 0, Resolution.Count);
		
		// 表示
		string value;
		if (screen < Resolution.Count) {
			// Pads both numbers to four characters, so 640x360 is shown as " 640x360 " and every
			// entry keeps the same width.
			value = string.Format("{0,4}x{1,-4}", Mathf.RoundToInt(Resolution[screen].x), Mathf.RoundToInt(Resolution[screen].y));
		}
		else {
			value = "フルスクリーン";
		}
		ResolutionText.text = value;
		
		// SaveData
		if (SaveData.GetContent().screen != screen) {
			// SaveData is written and the cursor sound played only on a real change, so pressing
			// at a limit, or the move 0 from Open, stays silent.
			SaveData.GetContent().screen = screen;
			SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
		}
	}
	
	/// <summary>
	/// BGM をボリュームを動かす.
	/// </summary>
	/// <param name='move'>動かす数</param>
	private void MoveBGMVolume( int move )
	{
		// Steps by 0.05 within 0 to 1: 0.95 + 0.05 becomes 1.0, and a further +1 is clamped to 1,
		// so nothing is saved and no sound plays.
		float value = (float)(SaveData.GetContent().BGMVolume + move*0.05f);
		value = Mathf.Clamp(value, 0, 1);
		
		// 表示
		BGMSlider.value = value;
		
		// SaveData
		if (SaveData.GetContent().BGMVolume != value) {
			SaveData.GetContent().BGMVolume  = value;
			SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
		}
		
		// Called even when the value did not change, so opening the menu also applies the saved
		// volume.
		SoundManager.Instance.UpdateVolume();
	}
	
	
	/// <summary>
	/// SE をボリュームを動かす.
	/// </summary>
	/// <param name='move'>動かす数</param>
	private void MoveSEVolume( int move )
	{
		// Same 0.05 step and 0 to 1 range as the BGM volume, stored in SEVolume.
		float value = (float)(SaveData.GetContent().SEVolume + move*0.05f);
		value = Mathf.Clamp(value, 0, 1);
		
		// 表示
		SESlider.value = value;
		
		// SaveData
		if (SaveData.GetContent().SEVolume != value) {
			SaveData.GetContent().SEVolume  = value;
			SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
		}
		
		SoundManager.Instance.UpdateVolume();
	}
	
	/// <summary>
	/// 上画面の方向を動かす.
	/// </summary>
	/// <param name='move'>動かす数</param>
	private void MoveDirection( int move )
	{
		// Only two directions, 0 and 1. The four objects below are switched on or off from that
		// one value.
		int direction = SaveData.GetContent().direction + move;
		direction = Mathf.Clamp(direction, 0, 1);
		
		// 表示
		UpDirection[(int)eUpDirection.LEFT_OFF].SetActive(direction==0);
		UpDirection[(int)eUpDirection.LEFT_ON].SetActive(direction!=0);
		UpDirection[(int)eUpDirection.RIGHT_OFF].SetActive(direction==1);
		UpDirection[(int)eUpDirection.RIGHT_ON].SetActive(direction!=1);
		
		// SaveData
		if (SaveData.GetContent().direction != direction) {
			SaveData.GetContent().direction  = direction;
			SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
		}
	}
	
	/// <summary>
	/// ウィンドウを開く.
	/// </summary>
	public void Open( bool isWindow=true)
	{
		// Open calls each handler with move 0, so the stored values are shown without changing
		// them.
		State = eState.OPEN_START;
		
		// 設定読み込み
		MoveScreenMode(0);
		MoveBGMVolume(0);
		MoveSEVolume(0);
		MoveDirection(0);
		SetName(SaveData.GetContent().ownerName);
		
		// ウィンドウ
		GUITween.ValueTo(GetComponent<RectTransform>(), GetComponent<CanvasGroup>(), GUITween.Hash("duration",0.2f, "alpha",1f, "ease",GUITween.EaseType.easeInOutSine));
		// With isWindow false only the outer canvas group fades in, and the inner window keeps its
		// current scale and alpha.
		if (isWindow == true) {
			GUITween.ValueTo(Window, Window.GetComponent<CanvasGroup>(), GUITween.Hash("duration",0.2f, "scale",new Vector3(1,1,1), "alpha",1f, "ease",GUITween.EaseType.easeInOutSine));
		}
	}
	
	/// <summary>
	/// ウィンドウを閉じる.
	/// </summary>
	public void Close()
	{
		// Both tweens fade the menu out over 0.2 s. The key help is refreshed only when the outer
		// fade finishes.
		State = eState.CLOSE_START;
		
		// ウィンドウを閉じる
		GUITween.ValueTo(GetComponent<RectTransform>(), GetComponent<CanvasGroup>(), GUITween.Hash("duration",0.2f, "alpha",0f, "ease",GUITween.EaseType.easeInOutSine, "callback",
		(UnityAction)(() =>
		{
			TitleManager.Instance.UpdateKeyHelp();
		})));
		// ウィンドウ
		GUITween.ValueTo(Window, Window.GetComponent<CanvasGroup>(), GUITween.Hash("duration",0.2f, "scale",new Vector3(0,0,0), "alpha",0f, "ease",GUITween.EaseType.easeInOutSine));
		
		// 解像度を変えて、上画面にて反映する
		if (SaveData.GetContent().screen < Resolution.Count) {
			// Screen indices 0 to 3 are applied as windowed resolutions.
			Vector2 resolution = Resolution[SaveData.GetContent().screen];
			Screen.SetResolution(Mathf.RoundToInt(resolution.x), Mathf.RoundToInt(resolution.y), false);
		}
		else {
			// 最大解像度
			Resolution max_resolution = new Resolution();
			// Keeps the last entry in Screen.resolutions whose width/16 equals height/9 under
			// integer division, for example 1920x1080 gives 120 and 120. If no entry matches,
			// 1920x1080 is used and full screen is requested.
			bool is_max_find = false;
			for (int i = 0; i < Screen.resolutions.Length; i++) {
				if (Screen.resolutions[i].width/16 == Screen.resolutions[i].height/9) {
					max_resolution = Screen.resolutions[i];
					is_max_find    = true;
				}
			}
			if (is_max_find == false) {
				max_resolution.width  = 1920;
				max_resolution.height = 1080;
			}
			Screen.SetResolution(max_resolution.width, max_resolution.height, true);
		}
		
		// 保存
		SaveData.Instance().Save();
	}
	
	/// <summary>
	/// ウィンドウが開かれているか.
	/// </summary>
	/// <returns><c>true</c>, if open was ised, <c>false</c> otherwise.</returns>
	public bool IsOpen () {
		// CLOSE_START counts as open, so callers see the menu as open for the frame in which it
		// starts closing.
		return (State == eState.OPEN || State == eState.OPEN_START || State == eState.CLOSE_START);
	}
	
	/// <summary>
	/// プレイヤー名を変更する.
	/// </summary>
	/// <param name='name'>プレイヤー名</param>
	public void SetName(string name)
	{
		// Only sets the label; the saved owner name is written by the name-entry close callback.
		NameText.text = name;
	}
}
