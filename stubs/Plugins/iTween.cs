// Stand-in for the iTween asset-store plug-in: MoveTo, ScaleTo and RotateTo really move, scale and
// turn the object over "time" after "delay" (local when "islocal"); a new tween of one kind
// replaces the running one of that kind on the object. Written from the scripts' calls.
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour
{
	public enum EaseType
	{
		linear,
		easeInOutSine,
	}

	enum eKind { MOVE, SCALE, ROTATE }

	eKind kind;
	bool isLocal;
	float delay;
	float time;
	float elapsed;
	EaseType ease;
	Vector3 from;
	Vector3 to;
	bool begun;

	public static Hashtable Hash(params object[] args)
	{
		var hash = new Hashtable(args.Length / 2);
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, eKind.MOVE, (Vector3)args["position"], args); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, eKind.SCALE, (Vector3)args["scale"], args); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, eKind.ROTATE, (Vector3)args["rotation"], args); }
	public static void RotateTo(GameObject target, Vector3 rotation, float time) { RotateTo(target, Hash("rotation", rotation, "time", time)); }

	public static void Stop(GameObject target)
	{
		foreach (iTween t in target.GetComponentsInChildren<iTween>(true))
		{
			if (t.gameObject == target) t.Finish();
		}
	}

	/// <summary>
	/// Keys other than the target vector, islocal, delay, time and easetype are ignored, so iTween
	/// callbacks such as "oncomplete" never run here.
	/// </summary>
	static void Launch(GameObject target, eKind kind, Vector3 to, Hashtable args)
	{
		if (target == null) return;
		foreach (iTween old in target.GetComponentsInChildren<iTween>(true))
		{
			if (old.gameObject == target && old.kind == kind) old.Finish();
		}
		iTween t = target.AddComponent<iTween>();
		t.kind = kind;
		t.to = to;
		t.isLocal = kind == eKind.SCALE || (args.ContainsKey("islocal") && (bool)args["islocal"]);
		t.delay = args.ContainsKey("delay") ? Convert.ToSingle(args["delay"]) : 0f;
		t.time = args.ContainsKey("time") ? Convert.ToSingle(args["time"]) : 1f;
		// With no "easetype" this tweens linearly, whereas iTween defaults to easeOutExpo; only
		// linear and easeInOutSine are known here.
		t.ease = args.ContainsKey("easetype") ? (EaseType)args["easetype"] : EaseType.linear;
	}

	void Finish()
	{
		enabled = false;
		Destroy(this);
	}

	Vector3 Read()
	{
		switch (kind)
		{
		case eKind.MOVE: return isLocal ? transform.localPosition : transform.position;
		case eKind.SCALE: return transform.localScale;
		default: return isLocal ? transform.localRotation.eulerAngles : transform.rotation.eulerAngles;
		}
	}

	void Write(Vector3 v)
	{
		switch (kind)
		{
		case eKind.MOVE:
			if (isLocal) transform.localPosition = v; else transform.position = v;
			break;
		case eKind.SCALE:
			transform.localScale = v;
			break;
		default:
			if (isLocal) transform.localRotation = Quaternion.Euler(v); else transform.rotation = Quaternion.Euler(v);
			break;
		}
	}

	static float Turn(float from, float to)
	{
		// The shortest way round, so 350 to 10 turns 20 degrees.
		float d = ((to - from) % 360 + 540) % 360 - 180;
		return from + d;
	}

	void Update()
	{
		elapsed += Time.deltaTime;
		if (elapsed < delay) return;
		if (!begun)
		{
			begun = true;
			from = Read();
			if (kind == eKind.ROTATE) to = new Vector3(Turn(from.x, to.x), Turn(from.y, to.y), Turn(from.z, to.z));
		}
		float t = time > 0 ? Mathf.Clamp01((elapsed - delay) / time) : 1f;
		float e = ease == EaseType.easeInOutSine ? -0.5f * (Mathf.Cos(Mathf.PI * t) - 1) : t;
		Write(from + (to - from) * e);
		if (t >= 1f) Finish();
	}
}
