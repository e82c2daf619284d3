/*
 * Pop-up list for choosing a search type, shown and hidden by GUITween scale and alpha tweens.
 * Open and Close set a *_START state, and the tween callback moves it to OPEN or CLOSE. Input is
 * read only in OPEN: up and down move a wrapping cursor, A passes the chosen index to
 * StageSelectManager and closes, B closes. Closing refreshes key help on both managers.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class SearchWindow : MonoBehaviour 
{
		[SerializeField]
		private RectTransform Cursor;

		[SerializeField]
		private List<RectTransform> Contents;

		private int SelectedIndex;

		/// <summary>
		/// Starts as NONE, so Update ignores input until Open has finished.
		/// </summary>
		private eState State;

		private enum eState
		{
			NONE,
			CLOSE,
			CLOSE_START,
			OPEN,
			OPEN_START,
		}
		void Start () 
		{
				// Starts invisible and at zero scale until Open tweens it in.
				GetComponent<CanvasGroup>().alpha = 0.0f;
				GetComponent<RectTransform>().localScale = Vector3.zero;
		}
		
		void Update () 
		{
				switch(State)
				{
				case eState.NONE:
				default:
					break;

				case eState.CLOSE_START:
					break;

				case eState.CLOSE:
					break;

				case eState.OPEN_START:
					break;

				case eState.OPEN:
					if(InputEx.GetButtonDown(InputEx.Button.A))
					{
						// The index is cast to WWWManager.eType, so the order of Contents must
						// follow that enum.
						StageSelectManager.Instance.SetSearchType((WWWManager.eType)SelectedIndex);
						Close();

						SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
					}
					else if(InputEx.GetButtonDown(InputEx.Button.B))
					{
						Close();

						SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
					}
					else if(InputEx.GetButtonRepeat(InputEx.Button.U) && !InputEx.GetButton(InputEx.Button.D))
					{
						MoveCursor(-1);
					}
					else if(InputEx.GetButtonRepeat(InputEx.Button.D) && !InputEx.GetButton(InputEx.Button.U))
					{
						MoveCursor(1);
					}
					break;
				}
		}

		private void MoveCursor(int move)
		{
			int selectedIndex = SelectedIndex + move;
			int maxIndex = Contents.Count-1;

			// Wraps around: with three items, index -1 becomes 2 and index 3 becomes 0.
			if(selectedIndex < 0)
			{
				selectedIndex = maxIndex;
			}
			if(selectedIndex > maxIndex)
			{
				selectedIndex = 0;
			}

			SelectedIndex = selectedIndex;

			// The cursor slides to the chosen row's y position and grows to full scale.
			GUITween.ValueTo(Cursor, null, GUITween.Hash("duration", 0.1f, "y", Contents[selectedIndex].localPosition.y, "scale", new Vector3(1, 1, 1), "ease", GUITween.EaseType.easeInOutSine));

			SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
		}

		public void Open()
		{
			// A repeated Open while opening or open is ignored.
			if(State == eState.OPEN_START ||State == eState.OPEN )
			{
				return;
			}

			State = eState.OPEN_START;

			// The cursor stays hidden until the callback calls MoveCursor(0), which scales it back
			// to 1.
			Cursor.localScale = Vector3.zero;

			UnityEngine.Events.UnityAction callback = delegate()
			{
				State = eState.OPEN;
				MoveCursor(0);//Cursor更新
			};			

			GUITween.ValueTo(GetComponent<RectTransform>(), GetComponent<CanvasGroup>(), GUITween.Hash("duration", 0.2f, "scale", new Vector3(1, 1, 1), "alpha", 1.0f, "ease", GUITween.EaseType.easeInOutSine, "callback", callback ));


		}

		public void Close()
		{
			if(State == eState.CLOSE_START ||State == eState.CLOSE )
			{
				return;
			}

			State = eState.CLOSE_START;

			UnityEngine.Events.UnityAction callback = delegate()
			{
				State = eState.CLOSE;
				PRGameManager.Instance.UpdateKeyHelp();
				StageSelectManager.Instance.UpdateKeyHelp();
			};			
			
			GUITween.ValueTo(GetComponent<RectTransform>(), GetComponent<CanvasGroup>(), GUITween.Hash("duration", 0.2f, "scale", new Vector3(0, 0, 0), "alpha", 0.0f, "ease", GUITween.EaseType.easeInOutSine, "callback", callback ));
		}


		public bool IsOpen()
		{
			// CLOSE_START counts as open, so the window reports open until its close tween
			// finishes.
			return State == eState.OPEN || State == eState.OPEN_START || State == eState.CLOSE_START;
		}
}
