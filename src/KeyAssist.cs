/*
 * A key-help panel that starts hidden at zero scale and alpha. Open grows and fades it in with new
 * text and width, and Close shrinks it out, each over 0.2 s through GUITween; the tween callbacks
 * move State to its settled value.
 */
using UnityEngine;
using BrameVex;
using UnityEngine.Events;

public class KeyAssist : MonoBehaviour
{
	[SerializeField] private PictoText pictoText;

	private RectTransform rect;
	private CanvasGroup cg;
	private eState State;
	private Vector3 defaultScale;

	private enum eState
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
		rect = this.GetComponent<RectTransform>();
		cg = this.GetComponent<CanvasGroup>();
		cg.alpha = 0;
		// Open tweens back to this scale, so it relies on Start having run first.
		defaultScale = rect.localScale;
		rect.localScale = Vector3.zero;
	}
	
	// Update is called once per frame
	void Update ()
	{
	}

	public void Open(string text, int width)
	{
		State = eState.OPEN_START;
		pictoText.SetText(Utility.KeyHelpConv(text));

		Vector2 s = rect.sizeDelta;
		s.x = width;
		rect.sizeDelta = s;

		UnityAction callback = () =>
		{
			State = eState.OPEN;
		};

		GUITween.ValueTo(rect,
						cg,
						GUITween.Hash("duration", 0.2f,
						"scale", defaultScale,
						"alpha", 1f,
						"ease", GUITween.EaseType.easeInOutSine,
						"callback", callback));
	}

	public void Close()
	{
		State = eState.CLOSE_START;
		UnityAction callback = () =>
		{
			State = eState.CLOSE;
		};

		GUITween.ValueTo(rect,
						cg,
						GUITween.Hash("duration", 0.2f,
						              "scale", new Vector3(0f,0f,0f),
						              "alpha", 0f,
						              "ease", GUITween.EaseType.easeInOutSine,
						              "callback", callback));
	}

	public bool IsOpen()
	{
		// A panel that is still shrinking counts as open; only a finished close reports false.
		return ((State == eState.OPEN)||(State == eState.OPEN_START)||(State == eState.CLOSE_START));
	}
}
