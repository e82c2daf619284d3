/*
 * Maps each abstract Button onto up to three sources (a joystick KeyCode, a keyboard KeyCode and a
 * named axis with a sign) and answers held, pressed, released, auto-repeat and long-press queries
 * from them. GetButton is the base check that every timed query calls. The timed queries keep
 * per-button timers in repeatTime and pressTime, indexed by the enum value and advanced by
 * Time.deltaTime on each call. Init must run before any timed query, because it creates those
 * timer entries and installs the default layout; Set then overlays a saved joystick layout.
 */
using UnityEngine;
using System.Collections.Generic;

public class InputEx
{
	/// <summary>
	/// These are times in seconds. The first repeat comes once the held time passes REP_FIRST + REP
	/// (0.32), later repeats come every REP (0.12), and a long press fires after LONG (1.2).
	/// </summary>
	private const float REP_FIRST = 0.2f;
	private const float REP = 0.12f;
	private const float LONG = 1.2f;

	// 리모컨의 추상화를 위해 버튼의 정의
	public enum Button
	{
		/// <summary>
		/// The numeric values index the timer lists and the saved key config entries, and
		/// IsSameType splits the set at OK, so reordering affects all three.
		/// </summary>
		U = 0,		// ↑
		R,			// →
		D,			// ↓
		L,			// ←

		A,			// a
		B,			// b
		X,			// x
		Y,			// y

		L1,			// L1
		R1,			// R1
		L2,			// L2
		R2,			// R2

		OK,			// OK
		CANCEL,		// CANCEL

		MAX,
	}

	// 조이스틱
	private static Dictionary<Button, KeyCode>	joyList = new Dictionary<Button, KeyCode>();
	// 키보드
	private static Dictionary<Button, KeyCode>	keyList = new Dictionary<Button, KeyCode>();
	// 연속 입력.
	private static List<float>	repeatTime = new List<float>();
	// 장기 누름.
	private static List<float>	pressTime = new List<float>();

	// 축 정의.
	private struct Axis
	{
		public string	Name;
		public bool		IsPositive;

		public Axis(string name, bool isPositive) { Name = name;  IsPositive = isPositive; }
	}
	private static Dictionary<Button, Axis>	axisList = new Dictionary<Button, Axis>();

	////////////////////////////////////////////////////////////////
	///		버튼
	////////////////////////////////////////////////////////////////
	// 조이스틱
	public static void SetJoy(Button btn, KeyCode key)
	{
		if (joyList.ContainsKey(btn)) {
			joyList.Remove(btn);
		}
		joyList.Add(btn, key);
	}
	public static KeyCode GetJoy(Button btn)
	{
		if (joyList.ContainsKey(btn)) {
			return joyList[btn];
		}
		return KeyCode.None;
	}

	// 키보드.
	public static void SetKey(Button btn, KeyCode key)
	{
		if (keyList.ContainsKey(btn)) {
			keyList.Remove(btn);
		}
		keyList.Add(btn, key);
	}
	public static KeyCode GetKey(Button btn)
	{
		if (keyList.ContainsKey(btn)) {
			return keyList[btn];
		}
		return KeyCode.None;
	}
	// 축.
	public static void SetAxis(Button btn, string name, bool isPositive)
	{
		Axis axis = new Axis(name, isPositive);

		if (axisList.ContainsKey(btn)) {
			axisList.Remove(btn);
		}
		axisList.Add(btn, axis);
	}
	public static void SetAxis(Button btn, int num, bool isPositive)
	{
		SetAxis(btn, string.Format("Axis{0}", num), isPositive);
	}

	// 방향끼리, 결정끼리 정리(충돌이 있으면 곤란한 동작이 일어나므로)
	static bool IsSameType(Button btn1, Button btn2)
	{
		if (btn1 < Button.OK && btn2 < Button.OK) {
			return true;
		}
		if (btn1 >= Button.OK && btn2 >= Button.OK) {
			return true;
		}
		return false;
	}

	public static float GetAxisHorizontal()
	{
		return Input.GetAxis("Horizontal");
	}

	public static float GetAxisVertical()
	{
		return Input.GetAxis("Vertical");
	}

	public static float GetAxisRawHorizontal()
	{
		return Input.GetAxisRaw("Horizontal");
	}
	
	public static float GetAxisRawVertical()
	{
		return Input.GetAxisRaw("Vertical");
	}

	public static bool GetButton(Button btn)
	{
		// An axis only counts at full deflection: a raw value of 1.0 or more for a positive
		// binding, or -1.0 or less for a negative one. A half-tilted stick falls through to the
		// key checks below.
		if (axisList.ContainsKey(btn)) {
			if (axisList[btn].Name.Length > 0) {
				if (axisList[btn].IsPositive) {
					if (Input.GetAxisRaw(axisList[btn].Name) >= 1.0f) {
						return true;
					}
				} else {
					if (Input.GetAxisRaw(axisList[btn].Name) <= -1.0f) {
						return true;
					}
				}
			}
		}
		return	(joyList.ContainsKey(btn) && Input.GetKey(joyList[btn])) ||
				(keyList.ContainsKey(btn) && Input.GetKey(keyList[btn])) ;
	}
	
	public static bool GetButtonDown(Button btn)
	{
		if (axisList.ContainsKey(btn)) {
			if (axisList[btn].Name.Length > 0) {
				// For a button with a named axis, the press edge comes from the repeatTime timer,
				// not from Input.GetKeyDown: it is true only on the first held call, while the
				// timer is still zero. The timer is shared with GetButtonUp and GetButtonRepeat,
				// and each call adds Time.deltaTime, so calling several of them for one button in
				// a frame advances it more than once.
				bool ret = false;

				if (GetButton(btn)) {
					float	time = repeatTime[(int)btn];

					if (time == 0.0f) {
						ret = true;
					} else if (time > REP_FIRST + REP) {
						time -= REP;
					}
					repeatTime[(int)btn] = time + Time.deltaTime;
				} else {
					repeatTime[(int)btn] = 0.0f;
				}

				return ret;
			}
		}
		return	(joyList.ContainsKey(btn) && Input.GetKeyDown(joyList[btn])) ||
				(keyList.ContainsKey(btn) && Input.GetKeyDown(keyList[btn])) ;
	}
	
	public static bool GetButtonUp(Button btn)
	{
		if (axisList.ContainsKey(btn)) {
			if (axisList[btn].Name.Length > 0) {
				bool	ret = false;

				if (GetButton(btn)) {
					float	time = repeatTime[(int)btn];

					if (time > REP_FIRST + REP) {
						time -= REP;
					}
					repeatTime[(int)btn] = time + Time.deltaTime;
				} else {
					// A positive timer means the button was held on an earlier call, so the first
					// call after release reports true and resets the timer.
					if (repeatTime[(int)btn] > 0.0f) {
						repeatTime[(int)btn] = 0.0f;
						ret = true;
					}
				}

				return ret;
			}
		}
		return	(joyList.ContainsKey(btn) && Input.GetKeyUp(joyList[btn])) ||
				(keyList.ContainsKey(btn) && Input.GetKeyUp(keyList[btn])) ;
	}

	public static bool GetButtonRepeat(Button btn)
	{
		bool	ret = false;

		if (GetButton(btn)) {
			float	time = repeatTime[(int)btn];

			// Trace: the query is true on the first held call, then the timer grows until it
			// passes 0.32 s, loses 0.12 and fires again, so from then on it fires about every 0.12
			// s while the button is held.
			if (time == 0.0f) {
				ret = true;
			} else if (time > REP_FIRST + REP) {
				time -= REP;
				ret = true;
			}
			repeatTime[(int)btn] = time + Time.deltaTime;
		} else {
			repeatTime[(int)btn] = 0.0f;
		}
		return ret;
	}

	public static bool GetButtonLong(Button btn)
	{
		bool	ret = false;

		if (GetButton(btn)) {
			float	time = pressTime[(int)btn];
			// A negative time marks a long press that has already fired. It is set to -1 and gains
			// only one more deltaTime, so it stays negative and fires once per hold until release
			// resets it to zero.
			if (time >= 0.0f) {
				if (time > LONG) {
					time = -1.0f;
					ret = true;
				}
				pressTime[(int)btn] = time + Time.deltaTime;
			}
		} else {
			pressTime[(int)btn] = 0.0f;
		}
		return ret;
	}

	public static void ResetButtonLong()
	{
		for (Button btn = Button.U; btn < Button.MAX; btn++) {
			repeatTime[(int)btn] = 0.0f;
			pressTime[(int)btn] = 0.0f;
		}
	}

	public static float GetButtonLongProgress(Button btn)
	{
		float	ret = 0.0f;

		if (GetButton(btn)) {
			float	time = pressTime[(int)btn];
			if (time >= 0.0f) {
				// For example, 0.6 s held gives 0.5; once the long press has fired, the time is
				// negative and this reports 0.
				ret = Mathf.Clamp01(pressTime[(int)btn] / LONG);
			}
		} else {
			ret = 0.0f;
		}
		return ret;
	}
	
	public static void Init()
	{
		// Starts from no bindings, so a refused key config leaves none of its own behind.
		joyList.Clear();
		keyList.Clear();
		axisList.Clear();

		// 축
		SetAxis(Button.U, "Vertical", true);
		SetAxis(Button.D, "Vertical", false);
		SetAxis(Button.L, "Horizontal", false);
		SetAxis(Button.R, "Horizontal", true);

		// 조이스틱(ProControllerとベースキー配置を合わせている)
		SetJoy(Button.OK, KeyCode.Joystick1Button0);
		SetJoy(Button.CANCEL, KeyCode.Joystick1Button1);
		SetJoy(Button.A, KeyCode.Joystick1Button0);		// 決定
		SetJoy(Button.B, KeyCode.Joystick1Button1);		// キャンセル
		SetJoy(Button.X, KeyCode.Joystick1Button2);		// 行動
		SetJoy(Button.Y, KeyCode.Joystick1Button3);		// ズーム切替
		SetJoy(Button.L2, KeyCode.Joystick1Button6);	// ブロック切替
		SetJoy(Button.R2, KeyCode.Joystick1Button7);
		// L2 and R2 are also bound to the two directions of one Trigger axis, so their press and
		// release go through the timer path.
		SetAxis(Button.L2, "Trigger", false);
		SetAxis(Button.R2, "Trigger", true);
		SetJoy(Button.L1, KeyCode.Joystick1Button4);	// ステージ回転
		SetJoy(Button.R1, KeyCode.Joystick1Button5);

		// キーボード(ProControllerとベースキー配置を合わせている)
		SetKey(Button.U, KeyCode.UpArrow);
		SetKey(Button.D, KeyCode.DownArrow);
		SetKey(Button.L, KeyCode.LeftArrow);
		SetKey(Button.R, KeyCode.RightArrow);
		SetKey(Button.OK, KeyCode.Z);
		SetKey(Button.CANCEL, KeyCode.X);
		SetKey(Button.A, KeyCode.Z);	// 決定
		SetKey(Button.B, KeyCode.X);	// キャンセル
		SetKey(Button.X, KeyCode.C);	// 行動
		SetKey(Button.Y, KeyCode.V);	// ズーム切替
		SetKey(Button.L2, KeyCode.Q);	// ブロック切替
		SetKey(Button.R2, KeyCode.W);
		SetKey(Button.L1, KeyCode.A);	// ステージ回転
		SetKey(Button.R1, KeyCode.S);

		// The lists are appended to, not cleared, so a later Init keeps the first MAX entries with
		// their current values.
		for (Button btn = Button.U; btn < Button.MAX; btn++) {
			repeatTime.Add(0.0f);
			pressTime.Add(0.0f);
		}
	}

	public static void Set(List<SaveData.Key> keyConfig)
	{
		for (int i = 0; i < keyConfig.Count; i++) {
			// Entry i configures Button i; keyboard keys and buttons past the list's end keep
			// their bindings. A positive key becomes the joystick binding, and its empty axis name
			// makes the axis checks skip. Otherwise the joystick key is cleared and the stored
			// axis number becomes the name AxisN through the int overload.
			if (keyConfig[i].key > 0)
			{
				SetJoy((Button)i, (KeyCode)keyConfig[i].key);
				SetAxis((Button)i, string.Empty, keyConfig[i].positive);
			}
			else
			{
				SetJoy((Button)i, KeyCode.None);
				SetAxis((Button)i, keyConfig[i].axis, keyConfig[i].positive);
			}
		}
	}

	public static KeyCode GetInputKeycode(bool isJoystick=false)
	{
		if (isJoystick)
		{
			// Returns the first held key in KeyCode enum order, so when several are held the
			// lowest value wins.
			for (KeyCode key = KeyCode.JoystickButton0 ; key <= KeyCode.JoystickButton19 ; key++ )
			{
				if (Input.GetKey(key))
				{
					return key;
				}
			}
		}
		else
		{

			for (KeyCode key = KeyCode.Backspace ; key <= KeyCode.Z ; key++ )
			{
				if (Input.GetKey(key))
				{
					return key;
				}
			}
		}
		return KeyCode.None;
	}

	public static SaveData.Key GetInputAxis()
	{
		SaveData.Key ret = new SaveData.Key();
		// Checks Axis1 to Axis16 for full deflection and returns the first one found with its
		// direction, or null when none is at the limit.
		for (int i = 0; i < 16; i++) {
			float f = Input.GetAxisRaw(string.Format("Axis{0}", i+1));
			if (f >= 1.0f)
			{
				ret.axis = i+1;
				ret.positive = true;
				return ret;
			}
			else if (f <= -1.0f)
			{
				ret.axis = i+1;
				ret.positive = false;
				return ret;
			}
		}
		return null;
	}
	
}
