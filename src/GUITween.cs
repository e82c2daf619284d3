/*
 * Animates a UI element's RectTransform layout, rotation and scale, plus an optional CanvasGroup
 * alpha, from their current values to target values over time. A caller builds a Hashtable of
 * options with Hash or Position and passes it to ValueTo, which normalises the table in CleanArgs
 * and resolves each target, falling back to the element's current value. ValueTo then adds a new
 * GUITween component to the element and calls Init. Init snapshots the start state and runs the
 * TweenStart coroutine, which eases every property each frame, invokes the callback and removes
 * the component. OpenDialog and CloseDialog are preset calls for showing and hiding a dialog.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.Events;

public class GUITween : MonoBehaviour {
	/// <summary>
	/// Pairs a snapshot of the element's present state with the requested end state and starts the
	/// coroutine, so the start values are the ones held at the moment ValueTo runs, even when a
	/// delay is set.
	/// </summary>
	private void Init(RectTransform rect, CanvasGroup canvas, Vector2 anchorMin, Vector2 anchorMax, Vector2 pivot, Quaternion rotation, Vector3 scale,
		float x_left, float w_right, float y_top, float h_bottom, float alpha, EaseType ease, float delay, float duration, UnityAction callback) {


		RectTransformValue fromRect = new RectTransformValue();
		fromRect.anchoredPosition = rect.anchoredPosition;
		fromRect.sizeDelta = rect.sizeDelta;
		fromRect.anchorMin = rect.anchorMin;
		fromRect.anchorMax = rect.anchorMax;
		fromRect.pivot = rect.pivot;
		fromRect.rotation = rect.localRotation;
		fromRect.scale = rect.localScale;
		// Without a CanvasGroup the start alpha stays 0, but TweenStart never writes alpha in that
		// case.
		if (canvas != null) {
			fromRect.alpha = canvas.alpha;
		}

		RectTransformValue toRect = new RectTransformValue();
		toRect.anchoredPosition = new Vector2(x_left, y_top);
		toRect.sizeDelta = new Vector2(w_right, h_bottom);
		toRect.anchorMin = anchorMin;
		toRect.anchorMax = anchorMax;
		toRect.pivot = pivot;
		toRect.rotation = rotation;
		toRect.scale = scale;
		toRect.alpha = alpha;

		StartCoroutine(TweenStart(rect, canvas, fromRect, toRect, ease, delay, duration, callback));
	}

	private IEnumerator TweenStart(RectTransform rect, CanvasGroup canvas, RectTransformValue fromRect, RectTransformValue toRect, EaseType easeType, float delayTime, float duration, UnityAction callback) {
		// The delay only postpones the motion; a property changed by other code during the delay
		// still jumps back toward the captured start value on the first frame.
		if (delayTime > 0) {
			yield return new WaitForSeconds(delayTime);
		}

		float t = 0;
		float time = 0;
		float v = 0;
		float s = 1.0f;
		bool isContinue = true;
		while (isContinue) {
			// time is the normalised progress from 0 to 1: with duration 0.3 and frames of 0.016 s
			// it grows by about 0.053 per frame and needs about 19 frames, while a duration of 0
			// or less finishes in a single frame at time 1.
			if (duration > 0) {
				time += Time.deltaTime / duration;
			} else {
				time = 1;
			}
			// Clamping makes the last frame evaluate every curve at exactly 1, and clearing the
			// flag makes that frame the final one.
			if (time >= 1.0f){
				time = 1.0f;
				isContinue = false;
			}
			// Maps progress time to the blend factor t; any ease value without its own case shares
			// the linear branch through default.
			switch(easeType) {
			default:
			case EaseType.linear:
				t = time;
				break;
			case EaseType.easeInQuad:
				t = time * time;
				break;
			// At time 0.5 this gives -0.5 * (0.5 - 2) = 0.75, so the move starts fast and slows
			// down.
			case EaseType.easeOutQuad:
				t = -time * (time-2);
				break;
			// The in-out curves rescale time to v in 0..2 and use the first half of the curve
			// while v < 1; at time 0.75, v becomes 1.5, then 0.5, and t = -0.5 * (0.5 * -1.5 - 1)
			// = 0.875.
			case EaseType.easeInOutQuad:
				v = time / 0.5f;
				if (v < 1) {
					t = 0.5f * v * v;
				} else {
					v--;
					t = -0.5f * ((v) * (v-2) - 1);
				}
				break;
			case EaseType.easeInCubic:
				t = time * time * time;
				break;
			case EaseType.easeOutCubic:
				v = time - 1;
				t = v * v * v + 1;
				break;
			case EaseType.easeInOutCubic:
				v = time / 0.5f;
				if (v < 1) {
					t = 0.5f * v * v * v;
				} else {
					v = v - 2;
					t = 0.5f * ((v) * (v) * (v) + 2);
				}
				break;
			case EaseType.easeInQuart:
				t = time * time * time * time;
				break;
			case EaseType.easeOutQuart:
				v = time - 1;
				t = -(v * v * v * v - 1);
				break;
			case EaseType.easeInOutQuart:
				v = time / 0.5f;
				if (v < 1) {
					t = 0.5f * v * v * v * v;
				} else {
					v = v - 2;
					t = -0.5f * (v * v * v * v - 2);
				}
				break;
			case EaseType.easeInQuint:
				t = time * time * time * time * time;
				break;
			case EaseType.easeOutQuint:						
				v = time - 1;
				t = v * v * v * v * v + 1;
				break;
			case EaseType.easeInOutQuint:
				v = time / 0.5f;
				if (v < 1) {
					t = 0.5f * v * v * v * v * v;
				} else {
					v = v - 2;
					t = 0.5f * (v * v * v * v * v + 2);
				}
				break;
			case EaseType.easeInSine:					
				t = -1f * Mathf.Cos(time * (Mathf.PI * 0.5f)) + 1f;
				break;
			case EaseType.easeOutSine:					
				t = Mathf.Sin(time * (Mathf.PI * 0.5f));
				break;
			case EaseType.easeInOutSine:					
				t = -0.5f * (Mathf.Cos(Mathf.PI * time) - 1);
				break;
			case EaseType.easeInExpo:
				t = Mathf.Pow(2, 10 * (time - 1));
				break;
			case EaseType.easeOutExpo:
				t = -Mathf.Pow(2, -10 * (time)) + 1;
				break;
			case EaseType.easeInOutExpo:
				v = time / 0.5f;
				if (v < 1) {
					t = 0.5f * Mathf.Pow(2, 10 * (v - 1));
				} else {
					v--;
					t = 0.5f * (-Mathf.Pow(2, -10 * v) + 2);
				}
				break;
			case EaseType.easeInCirc:
				t = -1f * (Mathf.Sqrt(1 - time * time) - 1f);
				break;
			case EaseType.easeOutCirc:
				v = time - 1;
				t = Mathf.Sqrt(1 - v * v);
				break;
			case EaseType.easeInOutCirc:
				v = time / 0.5f;
				if (v < 1) {
					t =  -0.5f * (Mathf.Sqrt(1 - v * v) - 1);
				} else {
					v = v - 2;
					t = 0.5f * (Mathf.Sqrt(1 - v * v) + 1);
				}
				break;
			// At v = 1 both the sine term and the damping factor (1 - v) vanish, so t lands
			// exactly on 1, while earlier values can exceed 1 and overshoot the target.
			case EaseType.spring:								
				v = Mathf.Clamp01(time);
				t = (Mathf.Sin(v * Mathf.PI * (.2f + 2.5f * v * v * v)) * Mathf.Pow(1f - v, 2.2f) + v) * (1f + (1.2f * (1f - v)));
				break;
			// This curve goes below 0 before rising: at time 0.2, t = 0.04 * (2.70158 * 0.2 -
			// 1.70158) ≈ -0.046, so the value first moves slightly away from the target.
			case EaseType.easeInBack:
				v = time / 1;
				s = 1.70158f;
				t = v * v * ((s + 1) * v - s);
				break;
			case EaseType.easeOutBack:
				v = (time / 1) - 1;
				s = 1.70158f;
				t = v * v * ((s + 1) * v + s) + 1;
				break;
			case EaseType.easeInOutBack:
				s = 1.70158f; 
				v = time / 0.5f; 
				if (v < 1) {
					s *= (1.525f);
					t = 0.5f * (v * v * (((s) + 1) * v - s));
				} else {
					v -= 2;
					s *= (1.525f);
					t = 0.5f * (v * v * (((s) + 1) * v + s) + 2);
				}
				break;
			}

			// Each property is start + (end - start) * t, so a t outside 0..1 from the spring or
			// back curves pushes values past either end.
			if (rect != null) {
				rect.anchoredPosition = (toRect.anchoredPosition - fromRect.anchoredPosition) * t + fromRect.anchoredPosition;
				rect.sizeDelta = (toRect.sizeDelta - fromRect.sizeDelta) * t + fromRect.sizeDelta;
				rect.anchorMin = (toRect.anchorMin - fromRect.anchorMin) * t + fromRect.anchorMin;
				rect.anchorMax = (toRect.anchorMax - fromRect.anchorMax) * t + fromRect.anchorMax;
				rect.pivot = (toRect.pivot - fromRect.pivot) * t + fromRect.pivot;
				// Rotation is blended one quaternion component at a time, and the four results go
				// straight into a new Quaternion.
				float rotx = (toRect.rotation.x - fromRect.rotation.x) * t + fromRect.rotation.x; 
				float roty = (toRect.rotation.y - fromRect.rotation.y) * t + fromRect.rotation.y;
				float rotz = (toRect.rotation.z - fromRect.rotation.z) * t + fromRect.rotation.z;
				float rotw = (toRect.rotation.w - fromRect.rotation.w) * t + fromRect.rotation.w;
				rect.localRotation = new Quaternion(rotx, roty, rotz, rotw);
				rect.localScale = (toRect.scale - fromRect.scale) * t + fromRect.scale;
			}
			if (canvas != null) {
				canvas.alpha = (toRect.alpha - fromRect.alpha) * t + fromRect.alpha;
			}

			// Yielding null resumes the loop on the next frame, so each pass applies one animation
			// step.
			yield return null;
		}
	
		// The callback runs only after the final values are written. Destroy(this) then removes
		// only this tween component, not the GameObject.
		if (callback != null) {
			callback.Invoke();
		}
		Destroy(this);
	}


	/// <summary>
	/// Each call adds a separate GUITween component, so several tweens on one element run side by
	/// side. Keys are matched case-insensitively because CleanArgs lowercases them. The element
	/// must have a RectTransform, and canvas may be null.
	/// </summary>
	public static void ValueTo(RectTransform rect, CanvasGroup canvas, Hashtable hash) {
		GUITween item = rect.gameObject.AddComponent<GUITween>();

		float x = 0;
		float w = 0;
		float y = 0;
		float h = 0;
		Vector2 anchorMin = Vector2.zero;
		Vector2 anchorMax = Vector2.zero;
		Vector2 pivot = Vector2.zero;
		Quaternion rotation = Quaternion.identity;
		Vector3 scale = Vector3.zero;
		float alpha = 0;

		EaseType ease = EaseType.linear;
		float delay = 0;
		float duration = 0;
		UnityAction callback = null;

		// clean args
		hash = CleanArgs(hash);

		// to params
		if (hash.Contains("anchormin")) {
			// For every key, a missing entry keeps the element's current value, so the tween
			// leaves that property where it is.
			anchorMin = (Vector2)hash["anchormin"];
		} else {
			anchorMin = rect.anchorMin;
		}

		if (hash.Contains("anchormax")) {
			anchorMax = (Vector2)hash["anchormax"];
		} else {
			anchorMax = rect.anchorMax;
		}

		if (hash.Contains("pivot")) {
			pivot = (Vector2)hash["pivot"];
		} else {
			pivot = rect.pivot;
		}

		// Position and size mode: a given x or width moves that axis to a single anchor point.
		// When the horizontal anchors differ, both are set to their midpoint, so anchors of 0 and
		// 1 both become 0.5 before the tween.
		if (hash.Contains("x") || hash.Contains("width")) {
			if (hash.Contains("x")) {
				x += (float)hash["x"];
			} else {
				x += rect.anchoredPosition.x;
			}

			if (hash.Contains("width")) {
				w += (float)hash["width"];
			} else {
				w += rect.sizeDelta.x;
			}

			if (anchorMin.x != anchorMax.x) {
				float centerX = (anchorMin.x + anchorMax.x) / 2.0f;
				anchorMin = new Vector2(centerX, anchorMin.y);
				anchorMax = new Vector2(centerX, anchorMax.y);
			}
		} else {
			// Edge mode: left becomes anchoredPosition.x, and a given right is stored negated as
			// sizeDelta.x; for example, right = 20 gives a sizeDelta.x of -20.
			if (hash.Contains("left")) {
				x += (float)hash["left"];
			} else {
				x += rect.anchoredPosition.x;
			}

			if (hash.Contains("right")) {
				w -= (float)hash["right"];
			} else {
				w += rect.sizeDelta.x;
			}
		}

		// Same as the horizontal case: y or height collapses the vertical anchors to their
		// midpoint.
		if (hash.Contains("y") || hash.Contains("height")) {
			if (hash.Contains("y")) {
				y += (float)hash["y"];
			} else {
				y += rect.anchoredPosition.y;
			}

			if (hash.Contains("height")) {
				h += (float)hash["height"];
			} else {
				h += rect.sizeDelta.y;
			}

			if (anchorMin.y != anchorMax.y) {
				float centerY = (anchorMin.y + anchorMax.y) / 2.0f;
				anchorMin = new Vector2(anchorMin.x, centerY);
				anchorMax = new Vector2(anchorMax.x, centerY);
			}
		} else {
			// Here top is used as anchoredPosition.y and bottom as sizeDelta.y, both unchanged in
			// sign.
			if (hash.Contains("top")) {
				y += (float)hash["top"];
			} else {
				y += rect.anchoredPosition.y;
			}

			if (hash.Contains("bottom")) {
				h += (float)hash["bottom"];
			} else {
				h += rect.sizeDelta.y;
			}
		}

		if (hash.Contains("rotation")) {
			rotation = (Quaternion)hash["rotation"];
		} else {
			rotation = rect.localRotation;
		}

		if (hash.Contains("scale")) {
			scale = (Vector3)hash["scale"];
		} else {
			scale = rect.localScale;
		}
		// With neither an alpha key nor a canvas, alpha stays 0, which has no effect because
		// nothing is written without a canvas.
		if (hash.Contains("alpha")) {
			alpha += (float)hash["alpha"];
		} else if (canvas != null) {
			alpha += canvas.alpha;
		}

		if (hash.Contains("ease")) {
			ease = (EaseType)hash["ease"];
		} else {
			ease = EaseType.linear;
		}

		if (hash.Contains("delay")) {
			delay = (float)hash["delay"];
		} else {			
			delay = 0;
		}

		if (hash.Contains("duration")) {
			duration = (float)hash["duration"];
		} else {
			duration = 0;
		}
		
		// The value must be a UnityAction, or the unboxing cast throws.
		if (hash.Contains("callback")) {
			callback = (UnityAction)hash["callback"];
		}

		item.Init(rect, canvas, anchorMin, anchorMax, pivot, rotation, scale, x, w, y, h, alpha, ease, delay, duration, callback);
	}
	/// <summary>
	/// Builds a table holding only the x and y keys, for a move that keeps the current size.
	/// </summary>
	public static Hashtable Position (float x, float y) {
		Hashtable hash = new Hashtable(2);
		hash.Add("x", x);
		hash.Add("y", y);
		return hash;
	}

	/// <summary>
	/// Accepts either one or more Hashtables, which are merged, or alternating key and value
	/// arguments. For example, Hash("x", 1, "y", 2) yields {x: 1, y: 2}. An empty call throws on
	/// args[0].
	/// </summary>
	public static Hashtable Hash(params object[] args) {
		Hashtable hashTable;
		// When the first argument is a Hashtable, arguments of any other type are skipped, keys
		// are stored as strings, and a key repeated across tables makes Add throw.
		if (args[0].GetType() == typeof(Hashtable)) {
			hashTable = new Hashtable(args.Length);
			for (int i = 0; i < args.Length; i++) {
				if (args[i].GetType() == typeof(Hashtable)) {
					Hashtable subTable = (Hashtable)args[i];
					foreach (DictionaryEntry entry in subTable) {
						hashTable.Add(entry.Key.ToString(), entry.Value);
					}
				}
			}
		} else {

			// An odd count such as ("x", 1, "y") logs an error and returns null, which ValueTo
			// cannot handle.
			if (args.Length % 2 != 0) {
				Debug.LogError("Tween Error: Hash requires an even number of arguments!");
				return null;
			} else {
				hashTable = new Hashtable(args.Length/2);
				for(int i = 0; i < args.Length - 1; i += 2)
					hashTable.Add(args[i], args[i + 1]);
			}
		}

        return hashTable;
    }
	
	/// <summary>
	/// Writes float versions of int and double values back into the caller's table, then returns a
	/// new table with lowercased keys. This lets ValueTo unbox numbers with (float) casts, since
	/// unboxing an int as float would throw.
	/// </summary>
	private static Hashtable CleanArgs(Hashtable args) {
		Hashtable hash1 = new Hashtable(args.Count);
		Hashtable hash2 = new Hashtable(args.Count);
		// The loop runs over a copy because changing a Hashtable while enumerating it throws.
		foreach (DictionaryEntry entry in args) {
			hash1.Add(entry.Key, entry.Value);
		}
        foreach (DictionaryEntry entry in hash1) {
            if(entry.Value.GetType() == typeof(int)){
				int original = (int)entry.Value;
				float casted = (float)original;
				args[entry.Key] = casted;
			}
			if(entry.Value.GetType() == typeof(double)){
				double original = (double)entry.Value;
				float casted = (float)original;
				args[entry.Key] = casted;
			}
		}
		// Two keys that differ only in case collide here and make Add throw.
		foreach (DictionaryEntry entry in args) {
			hash2.Add(entry.Key.ToString().ToLower(), entry.Value);
		}
		args = hash2;
		return args;
	}

	/// <summary>
	/// Values are numbered from 0 in this order; ValueTo reads them back with an (EaseType) cast.
	/// </summary>
	public enum EaseType {
		easeInQuad = 0,
		easeOutQuad,
		easeInOutQuad,
		easeInCubic,
		easeOutCubic,
		easeInOutCubic,
		easeInQuart,
		easeOutQuart,
		easeInOutQuart,
		easeInQuint,
		easeOutQuint,
		easeInOutQuint,
		easeInSine,
		easeOutSine,
		easeInOutSine,
		easeInExpo,
		easeOutExpo,
		easeInOutExpo,
		easeInCirc,
		easeOutCirc,
		easeInOutCirc,
		linear,
		spring,
		easeInBounce,
		easeOutBounce,
		easeInOutBounce,
		easeInBack,
		easeOutBack,
		easeInOutBack,
		easeInElastic,
		easeOutElastic,
		easeInOutElastic
	};

	/// <summary>
	/// A value-type snapshot of every animated property, used for the start and end states.
	/// </summary>
	private struct RectTransformValue {
		public Vector2 anchoredPosition;
		public Vector2 sizeDelta;
		public Vector2 anchorMin;
		public Vector2 anchorMax;
		public Vector2 pivot;
		public Quaternion rotation;
		public Vector3 scale;
		public float alpha;
	}

	/// <summary>
	/// The target needs both a RectTransform and a CanvasGroup. It is flattened to zero height and
	/// made transparent first, then grows to full size with the overshooting spring curve over 0.3
	/// s.
	/// </summary>
	public static void OpenDialog(GameObject target, UnityAction callback = null) {
		RectTransform rect = target.GetComponent<RectTransform>();
		CanvasGroup canvas = target.GetComponent<CanvasGroup>();
		rect.localScale = new Vector3(1, 0);
		canvas.alpha = 0;
		// The int 1 for alpha becomes a float in CleanArgs.
		Hashtable arg = Hash(
			"scale", new Vector3(1, 1),
			"alpha", 1,
			"duration", 0.3f,
			"ease", EaseType.spring);
		if (callback != null) {
			arg.Add("callback", callback);
		}

		GUITween.ValueTo(
			rect,
			canvas,
			arg
		);
	}

	/// <summary>
	/// Starts from the target's current scale and alpha and shrinks it to zero height. With
	/// easeInBack it first grows slightly before collapsing.
	/// </summary>
	public static void CloseDialog(GameObject target, UnityAction callback = null) {
		RectTransform rect = target.GetComponent<RectTransform>();
		CanvasGroup canvas = target.GetComponent<CanvasGroup>();
		Hashtable arg = Hash(
			"scale", new Vector3(1, 0),
			"alpha", 0,
			"duration", 0.3f,
			"ease", EaseType.easeInBack);
		if (callback != null) {
			arg.Add("callback", callback);
		}

		GUITween.ValueTo(
			rect,
			canvas,
			arg
		);
	}
}
