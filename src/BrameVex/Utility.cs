/*
 * Shared helpers: a version label, rewriting of bracketed key-help tags depending on whether any
 * gamepad is attached, quadratic Bezier evaluation for three value types, and delayed calls run as
 * coroutines on a caller-supplied MonoBehaviour.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

namespace BrameVex
{
	public static class Utility
	{
		private static float version = 1.00f;
		/// <summary>
		/// Read by the managers in this document to trim the preset stage list, cap online search
		/// results and pick trial-only messages.
		/// </summary>
		public static readonly Boolean isTryal = true;

		public static string Version
		{
			get
			{
				// With version 1.00 this yields "Ver1.00", followed by the trial suffix while
				// isTryal is true.
				return "Ver" + version.ToString("0.00") + (isTryal ? " 体験版":string.Empty);
			}
		}

		public static float VersionNum
		{
			get
			{
				return version;
			}
		}

		// テキスト中のキー(L1、 L2、 M1、 M2はそのまま)を、パッド数によって置き換える
		public static string KeyHelpConv(string text)
		{
			if (Input.GetJoystickNames().Length == 0)
			{
				// With no joystick names reported, each tag [0] to [15] becomes [16] to [31]. The
				// new tags are all 16 or above, so later passes never rewrite them again, and the
				// brackets keep [1] from matching inside [13].
				for(int i = 0; i < 16; i++)
				{
					text = text.Replace("[" + i + "]", "[" + (i + 16) + "]" );
				}
			}
			return text;
		}
		//-------------------------------------------------
		//-------------------------------------------------
		// ベジェ曲線化する
		//-------------------------------------------------
		//-------------------------------------------------
		public static Vector3 GetBezier(Vector3 p0, Vector3 p1, Vector3 p2, float t) 
	    {
	        // At t=0 this gives p0, at t=1 it gives p2, and at t=0.5 it gives 0.25·p0 + 0.5·p1 +
	        // 0.25·p2. t is not clamped.
	        return (1 - t) * (1 - t) * p0 + 2 * (1 - t) * t * p1 + t * t * p2;
	    }

		public static Vector2 GetBezier(Vector2 p0, Vector2 p1, Vector2 p2, float t) 
		{
			return (1 - t) * (1 - t) * p0 + 2 * (1 - t) * t * p1 + t * t * p2;
		}

		public static float GetBezier(float p0, float p1, float p2, float t) 
		{
			return (1 - t) * (1 - t) * p0 + 2 * (1 - t) * t * p1 + t * t * p2;
		}
		//-------------------------------------------------
		//-------------------------------------------------
		// 指定した秒数後に指定した関数をInvokeする
		//-------------------------------------------------
		//-------------------------------------------------
		public static void Invoke(MonoBehaviour obj, UnityAction func, float duration)
		{
			obj.StartCoroutine(InvokeCoroutine(func, duration));
		}

		private static IEnumerator InvokeCoroutine(UnityAction func, float duration)
		{
			yield return new WaitForSeconds(duration);

			func();
		}
		//-------------------------------------------------
		//-------------------------------------------------
		// 指定したフレーム後に指定した関数をInvokeする
		//-------------------------------------------------
		//-------------------------------------------------
		public static void Invoke(MonoBehaviour obj, UnityAction func, uint frame)
		{
			obj.StartCoroutine(InvokeCoroutine(func, frame));
		}

		private static IEnumerator InvokeCoroutine(UnityAction func, uint frame)
		{
			// With frame 0 the loop yields nothing, so func runs inside the StartCoroutine call.
			for (int i = 0; i < frame; i++)
			{
				yield return null;
			}

			func();
		}
	}
}
