/*
 * Drives the stage editor's pop-up menu. Open and Close are guarded against repeats and run a 0.2
 * s scale-and-fade tween, and the tween callbacks, not Update, set OPEN and CLOSE. While the menu
 * is OPEN and no name-entry or dialog window is shown, Update turns buttons into cursor moves,
 * test play, rename or leaving the editor. Left and right change water type, water height or map
 * size through PRGameManager, and each handler also rewrites its item's label.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections.Generic;

/// <summary>
/// エディタメニュー.
/// </summary>
public class PREditorMenu : MonoBehaviour
{
	[SerializeField]
	private RectTransform	Cursor;			///< カーソル
	[SerializeField]
	private List<RectTransform>	Contents;	///< 項目
	/// <summary>
	/// Wraps through every entry in Contents. MoveCursor is also called with 0 to re-place the
	/// cursor without moving it.
	/// </summary>
	private int				SelectedIndex;	///< 選択項目
	
	enum eIndex {
		TESTPLAY,
		NAME,
		TYPE,
		HEIGHT,
		SIZE,
		END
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
	private NameEntry		NameEntryWindow;		///< 名前入力 ウィンドウ
	
	[SerializeField]
	private DialogWindow	DialogWindow;	///< ダイアログウィンドウ
	
	// Use this for initialization
	void Start ()
	{
		GetComponent<CanvasGroup>().alpha	= 0;
		GetComponent<RectTransform>().localScale		= Vector3.zero;
	}
	
	// Update is called once per frame
	void Update()
	{
		// Every state except OPEN does nothing here. OPEN_START and CLOSE_START wait for the tween
		// callbacks in Open and Close.
		switch (State)
		{
		default:
		case eState.NONE:
			break;
			
		case eState.CLOSE_START:
			break;
			
		case eState.CLOSE:
			break;
			
		case eState.OPEN_START:
			break;
			
		case eState.OPEN:
			// A name-entry or dialog window shown over the menu takes all input.
			if (NameEntryWindow.IsOpen() == true || DialogWindow.IsOpen() == true) {
				break;
			}
			
			if (InputEx.GetButtonDown(InputEx.Button.A) == true) {
				// 決定
				switch (SelectedIndex) {
				default:
					break;
				case (int) eIndex.TESTPLAY:
					// When the stage can be played, it is saved first. After the 0.5 s fade delay,
					// put mode starts and the menu closes.
					if (PRGameManager.Instance.IsPlayable()) {
						PRGameManager.Instance.Save();
						
						FadeManager.Instance.CallFunc(() =>
							{
								PRGameManager.Instance.StartPutMode(null);
								Close();
							}
						, 0.5f);
						
						SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
					}
					else {
						// Lists a bracketed marker for each missing element; more than one can be
						// added to the same message.
						string message = "ステージに必要な要素が足りません\n";
						if (PRGameManager.Instance.IsPlayableStart() == false) {
							message += "[1]";
						}
						if (PRGameManager.Instance.IsPlayableGoal() == false) {
							message += "[2]";
						}
						if (PRGameManager.Instance.IsPlayableStar() == false) {
							message += "[3]";
						}
						if (PRGameManager.Instance.IsPlayableBlockPlate() == false) {
							message += "　[0]";
						}
						
						// The dialog's callback is empty, so confirming it only dismisses the
						// message.
						DialogWindow.Open(message, () =>
						{
						}, null, false);
						SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
					}
					break;
				case (int) eIndex.NAME:
					// The current stage name is not passed to the name-entry window before it
					// opens.
					NameEntryWindow.Open();
					PRGameManager.Instance.UpdateKeyHelp();
					SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
					break;
				case (int) eIndex.END:
					// Saves the stage before leaving, then sets the scene state and fades over 0.5
					// s to the edit_select level.
					PRGameManager.Instance.Save();
					
					MainManager.Instance.Shene = MainManager.eShene.EDIT_SELECT;
					FadeManager.Instance.LoadLevel("edit_select", 0.5f);
					
					SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
					break;
				}
			}
			else if (InputEx.GetButtonDown(InputEx.Button.B) == true || 
					 InputEx.GetButtonDown(InputEx.Button.X) == true) {
				// キャンセル
				Close();
				SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
			}
			else if (InputEx.GetButtonRepeat(InputEx.Button.U) == true && InputEx.GetButton(InputEx.Button.D) == false) {
				// B or X closes the menu. Up and down follow the same rule as before: nothing
				// happens while both are held.
				MoveCursor(-1);
			}
			else  if (InputEx.GetButtonRepeat(InputEx.Button.D) == true && InputEx.GetButton(InputEx.Button.U) == false) {
				MoveCursor( 1);
			}
			
			// 水タイプ
			if (SelectedIndex == (int)eIndex.TYPE) {
				// Left and right go only to the item under the cursor: water type, water height or
				// map size.
				if (InputEx.GetButtonRepeat(InputEx.Button.L) == true && InputEx.GetButton(InputEx.Button.R) == false) {
					MoveWaterType(-1);
				}
				else if (InputEx.GetButtonRepeat(InputEx.Button.R) == true && InputEx.GetButton(InputEx.Button.L) == false) {
					MoveWaterType( 1);
				}
			}
			// 高さ
			if (SelectedIndex == (int)eIndex.HEIGHT) {
				if (InputEx.GetButtonRepeat(InputEx.Button.L) == true && InputEx.GetButton(InputEx.Button.R) == false) {
					MoveWaterHeight(-1);
				}
				else if (InputEx.GetButtonRepeat(InputEx.Button.R) == true && InputEx.GetButton(InputEx.Button.L) == false) {
					MoveWaterHeight( 1);
				}
			}
			// 広さ
			if (SelectedIndex == (int)eIndex.SIZE) {
				if (InputEx.GetButtonRepeat(InputEx.Button.L) == true && InputEx.GetButton(InputEx.Button.R) == false) {
					MoveMapSize(-1);
				}
				else if (InputEx.GetButtonRepeat(InputEx.Button.R) == true && InputEx.GetButton(InputEx.Button.L) == false) {
					MoveMapSize( 1);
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
		// Same wrapping as elsewhere: past either end the index jumps to the other end.
		int move_index = SelectedIndex + move;
		int max_index = Contents.Count-1;
		if (move_index < 0) {
			move_index = max_index;
		}
		if (move_index > max_index) {
			move_index = 0;
		}
		SelectedIndex	= move_index;
		
		// 移動
		GUITween.ValueTo(Cursor, null, GUITween.Hash("duration",0.1f, "y",Contents[move_index].localPosition.y, "scale",new Vector3(1,1,1), "ease",GUITween.EaseType.easeInOutSine));
		
		// Plays the cursor sound even for a move of 0, which happens when Open's tween callback
		// places the cursor.
		SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
	}
	
	/// <summary>
	/// 水面の高さ
	/// </summary>
	private void MoveWaterHeight( int move )
	{
		// Water height is clamped to 1 to 9, and the label pads it to two characters.
		int last  = PRGameManager.Instance.GetWaterHeight();
		int value = last + move;
		value = Mathf.Clamp(value, 1, 9);
		
		// 表示
		PRGameManager.Instance.SetWaterHeight(value);
		Text text = Contents[(int)eIndex.HEIGHT].GetComponent<Text>();
		text.text = string.Format("　　水面の高さ[{0,2}]", value);
		
		if (last != value) {
			SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
		}
	}
	
	/// <summary>
	/// 水タイプ
	/// </summary>
	private void MoveWaterType( int move )
	{
		// Only two types, so the value wraps: 0 - 1 becomes 1, and 1 + 1 becomes 0.
		string[] type = new string[] { "　水　", "マグマ"};
		int last  = (int)PRGameManager.Instance.GetWatarType();
		int value = last + move;
		if (value < 0) {
			value = 1;
		}
		if (value >= 2) {
			value = 0;
		}
		
		// 表示
		PRGameManager.Instance.SetWaterType((PRGameManager.eWaterType)value);
		Text text = Contents[(int)eIndex.TYPE].GetComponent<Text>();
		text.text = string.Format("タイプ変更[{0}]", type[value]);
		
		if (last != value) {
			SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
		}
	}
	
	/// <summary>
	/// マップ広さ
	/// </summary>
	private void MoveMapSize( int move )
	{
		int[] sizes = new int[] { 5, 9, 15 };
		// Starting index 5 is past the three-entry table. If the current size is not 5, 9 or 15,
		// the clamp below turns any move into index 2 (size 15). For a known size, 9 + 1 step
		// gives 15, and 5 - 1 step stays 5.
		int index = 5;
		
		// 現在の広さ
		int last  = PRGameManager.Instance.GetMapSize();
		int value = PRGameManager.Instance.GetMapSize();
		for (int i = 0; i < sizes.Length; i++) {
			if (value == sizes[i]) {
				index = i;
			}
		}
		// 数値を動かす
		index = Mathf.Clamp(index+move, 0, sizes.Length-1);
		// The chosen size is always written back, even when it equals the current one; the sound
		// plays only on a change.
		int size = sizes[index];
		
		// 表示
		PRGameManager.Instance.SetMapSize(size);
		Text text = Contents[(int)eIndex.SIZE].GetComponent<Text>();
		text.text = string.Format("　マップの広さ[{0:00}]", size);
		
		if (last != size) {
			SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
		}
	}

	/// <summary>
	/// 開く.
	/// </summary>
	public void Open()
	{
		// 演出処理中なら何もしない
		if (State == eState.OPEN_START || 
			State == eState.OPEN) {
			// Repeated Open calls during the open tween or while already open are ignored, so the
			// settings are not reloaded.
			return;
		}
		
		State = eState.OPEN_START;
		
		// 設定読み込み
		MoveWaterHeight(0);
		MoveWaterType(0);
		MoveMapSize(0);
		
		// 表示
		Cursor.localScale	= Vector3.zero;
		// Runs when the 0.2 s open tween ends. It sets OPEN, and MoveCursor(0) tweens the cursor
		// from zero scale back to full size.
		UnityAction call_func = () =>  {
			State = eState.OPEN;
			
			MoveCursor( 0 );	// カーソル処理
		};
		GUITween.ValueTo(GetComponent<RectTransform>(), GetComponent<CanvasGroup>(), GUITween.Hash("duration",0.2f, "scale",new Vector3(1,1,1), "alpha",1f, "ease",GUITween.EaseType.easeInOutSine, "callback",call_func));
	}
	
	/// <summary>
	/// 閉じる.
	/// </summary>
	public void Close()
	{	
		// 演出処理中なら何もしない
		if (State == eState.CLOSE_START || 
			State == eState.CLOSE) {
			// Closing while already closing or closed does nothing, so the close callback fires
			// only once per close.
			return;
		}
		
		State = eState.CLOSE_START;
		
		// The state only becomes CLOSE, and the key help refreshes, once the shrink-and-fade tween
		// completes.
		UnityAction call_func = () =>  {
			State = eState.CLOSE;
			
			PRGameManager.Instance.UpdateKeyHelp();
		};
		GUITween.ValueTo(GetComponent<RectTransform>(), GetComponent<CanvasGroup>(), GUITween.Hash("duration",0.2f, "scale",new Vector3(0,0,0), "alpha",0f, "ease",GUITween.EaseType.easeInOutSine, "callback",call_func));
	}
	
	/// <summary>
	/// メニューが開かれているか.
	/// </summary>
	/// <returns><c>true</c>, if open was ised, <c>false</c> otherwise.</returns>
	public bool IsOpen () {
		// Counts OPEN_START and CLOSE_START as open, so during either 0.2 s tween the menu still
		// reports itself as open.
		return (State == eState.OPEN || State == eState.OPEN_START || State == eState.CLOSE_START);
	}
}
