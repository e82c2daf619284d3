// Stand-in for Unity's engine: Input (keys held by the host, axes from the input settings) and
// KeyCode with Unity's values.
using System;

namespace UnityEngine
{
	/// <summary>
	/// KeyCode lists only part of Unity's keys.
	/// </summary>
	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4,
		JoystickButton5, JoystickButton6, JoystickButton7, JoystickButton8, JoystickButton9,
		JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14,
		JoystickButton15, JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19,
		Joystick1Button0 = 350, Joystick1Button1, Joystick1Button2, Joystick1Button3, Joystick1Button4,
		Joystick1Button5, Joystick1Button6, Joystick1Button7, Joystick1Button8, Joystick1Button9,
		Joystick1Button10, Joystick1Button11, Joystick1Button12, Joystick1Button13, Joystick1Button14,
		Joystick1Button15, Joystick1Button16, Joystick1Button17, Joystick1Button18, Joystick1Button19,
	}

	public static class Input
	{
		public static bool GetKey(KeyCode key) { return Engine.Current.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return Engine.Current.Contains(key) && !Engine.Previous.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !Engine.Current.Contains(key) && Engine.Previous.Contains(key); }

		public static float GetAxisRaw(string axisName)
		{
			bool keyed = Engine.AxisKeys.TryGetValue(axisName, out var keys);
			if (Engine.AxisValues.TryGetValue(axisName, out float value) && value != 0) return value;
			if (!keyed)
			{
				if (Engine.AxisValues.ContainsKey(axisName)) return 0;
				throw new ArgumentException("Input Axis " + axisName + " is not setup.");
			}
			return (GetKey(keys.Value) ? 1 : 0) - (GetKey(keys.Key) ? 1 : 0);
		}

		/// <summary>
		/// Unlike Unity, which smooths key-driven axes over time by sensitivity and gravity,
		/// GetAxis here returns the raw value at once.
		/// </summary>
		public static float GetAxis(string axisName) { return GetAxisRaw(axisName); }

		public static string[] GetJoystickNames() { return Engine.Pads.ToArray(); }
	}
}
