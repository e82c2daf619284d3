/*
 * Runs a yes/no confirmation popup. Open stores the text and callbacks, hides the No entry when no
 * No callback is given, and tweens the window in. When that tween ends, the state becomes OPEN and
 * the cursor snaps to Yes. While OPEN, Update reads A, B, L and R: A runs the selected entry's
 * callback, B runs the No callback, and L and R move the cursor. A or B then calls Close, which
 * tweens the window out and refreshes the game manager's key help when it finishes.
 */
using UnityEngine;
using System.Collections.Generic;

public class DialogWindow : MonoBehaviour
{
    [SerializeField]
    RectTransform Cursor;
    [SerializeField]
    List<RectTransform> Contents;
    [SerializeField]
    PictoText Text;
    [SerializeField]
    RectTransform Layout;
    /// <summary>
    /// Index into Contents, cast to eIndex, so 0 is Yes and 1 is No.
    /// </summary>
    int SelectedIndex;
    enum eIndex
    {
        YES, NO,
    }

    /// <summary>
    /// Starts as NONE, and Update acts only in OPEN.
    /// </summary>
    eState State;
    enum eState
    {
        NONE, CLOSE, CLOSE_START, OPEN, OPEN_START,
    }

    UnityEngine.Events.UnityAction OnYesFunc;
    UnityEngine.Events.UnityAction OnNoFunc;

    // Use this for initialization
    void Start()
    {
        // The window starts transparent and at zero scale until Open tweens it up.
        GetComponent<CanvasGroup>().alpha = 0.0f;
        GetComponent<RectTransform>().localScale = Vector3.zero;
    }
    
    // Update is called once per frame
    void Update()
    {
        switch (State)
        {
            case eState.NONE:
                break;
            case eState.CLOSE:
                break;
            case eState.CLOSE_START:
                break;
            case eState.OPEN:
                // Input is read only in OPEN, so presses during the open and close tweens are
                // ignored.
                if (InputEx.GetButtonDown(InputEx.Button.A))
                {
                    switch ((eIndex)SelectedIndex)
                    {
                        case eIndex.YES:
                            // If the chosen callback is null, no sound plays, but the window still
                            // closes below.
                            if (OnYesFunc != null)
                            {
                                OnYesFunc();
                                SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
                            }
                            break;
                        case eIndex.NO:
                        // Any index other than 0 is handled as No.
                        default:
                            if (OnNoFunc != null)
                            {
                                OnNoFunc();
                                SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
                            }
                            break;
                    }

                    Close();
                }
                else if (InputEx.GetButtonDown(InputEx.Button.B))
                {
                    // B cancels wherever the cursor is, the same as choosing No.
                    if (OnNoFunc != null)
                    {
                        OnNoFunc();
                        SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
                    }

                    Close();
                }
                else if (InputEx.GetButtonRepeat(InputEx.Button.L) && !InputEx.GetButton(InputEx.Button.R))
                {
                    // Each direction moves only while the other is not held, so holding both does
                    // nothing.
                    MoveCursor(-1);
                }
                else if (InputEx.GetButtonRepeat(InputEx.Button.R) && !InputEx.GetButton(InputEx.Button.L))
                {
                    MoveCursor(1);
                }
                break;
            case eState.OPEN_START:
                break;
        }
    }

    void MoveCursor(int move)
    {
        int newIndex = SelectedIndex + move;
        // The last selectable index drops by one when the No entry (Contents[1]) is hidden; with
        // two entries and No hidden, max is 0, so every move lands back on Yes.
        int max = Contents.Count - 1 - ((Contents[1].gameObject.activeInHierarchy) ? 0 : 1);

        // Wraps both ways: -1 from 0 goes to max, and past max goes back to 0.
        if (newIndex < 0)
        {
            newIndex = max;
        }
        if (newIndex > max)
        {
            newIndex = 0;
        }

        SelectedIndex = newIndex;
        // Tweens the cursor to the entry's position, offset by Layout's y, and to its size,
        // growing it from the zero scale set in Open.
        GUITween.ValueTo(Cursor, null, GUITween.Hash("duration", 0.1f,
             "x", Contents[newIndex].localPosition.x,
             "y", Contents[newIndex].localPosition.y + Layout.localPosition.y,
             "width", Contents[newIndex].sizeDelta.x,
             "height", Contents[newIndex].sizeDelta.y,
             "scale", new Vector3(1.0f, 1.0f, 1.0f),
             "ease", GUITween.EaseType.easeInOutSine));
        SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
    }

    /// <summary>
    /// Calls made while opening or already open are ignored. With isNoEqualYes, onYes is stored as
    /// the No callback too, so A on either entry and B all run onYes.
    /// </summary>
    public void Open(string text, UnityEngine.Events.UnityAction onYes, UnityEngine.Events.UnityAction onNo, bool isNoEqualYes = false)
    {
        if(State == eState.OPEN)
        {
            return;
        }
        else if(State == eState.OPEN_START)
        {
            return;
        }

        State = eState.OPEN_START;
        Text.SetText(text);
        OnYesFunc = onYes;
        if (!isNoEqualYes)
        {
            OnNoFunc = onNo;
        }
        else
        {
            OnNoFunc = onYes;
        }
        // The No entry is shown only for a non-null onNo, whatever isNoEqualYes is; MoveCursor
        // reads this to set its range.
        Contents[1].gameObject.SetActive(onNo != null);
        Cursor.localScale = Vector3.zero;
        // Runs when the open tween ends: it enables input, selects Yes, and MoveCursor(0) restores
        // the cursor's scale and position.
        UnityEngine.Events.UnityAction resetFunc = () =>
        {
            State = eState.OPEN;
            SelectedIndex = 0;
            MoveCursor(0);
        };
        GUITween.ValueTo(GetComponent<RectTransform>(), GetComponent<CanvasGroup>(), GUITween.Hash("duration", 0.2f,
            "scale", new Vector3(1.0f, 1.0f, 1.0f),
            "alpha", 1.0f,
            "ease", GUITween.EaseType.easeInOutSine,
            "callback", resetFunc));
    }
    /// <summary>
    /// Ignored while closing or already closed.
    /// </summary>
    public void Close()
    {
        if(State == eState.CLOSE)
        {
            return;
        }
        else if(State == eState.CLOSE_START)
        {
            return;
        }

        State = eState.CLOSE_START;
        // Runs after the fade-out; the null check lets the dialog finish closing where no game
        // manager instance exists.
        UnityEngine.Events.UnityAction closeFunc = () =>
        {
            State = eState.CLOSE;
            if (PRGameManager.Instance != null)
            {
                PRGameManager.Instance.UpdateKeyHelp();
            }
        };
        GUITween.ValueTo(GetComponent<RectTransform>(), GetComponent<CanvasGroup>(), GUITween.Hash("duration", 0.2f,
            "scale", new Vector3(0.0f, 0.0f, 0.0f),
            "alpha", 0.0f,
            "ease", GUITween.EaseType.easeInOutSine,
            "callback", closeFunc));
    }

    public bool IsOpen()
    {
        // CLOSE_START counts as open, so callers keep blocking input until the close tween ends;
        // NONE and CLOSE count as closed.
        return State == eState.OPEN || State == eState.OPEN_START || State == eState.CLOSE_START;
    }
}
