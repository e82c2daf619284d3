// Stand-in for Unity's engine: GameObject, Component, MonoBehaviour and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.UI;

namespace UnityEngine
{
	/// <summary>
	/// Unlike Unity, a coroutine that yields an IEnumerator does not run it as a nested coroutine.
	/// The yielded value is only stored in waitingFor, and Ready then lets the outer routine go on
	/// after one frame. Only a yielded Coroutine, WaitForSeconds or WWW holds it back longer. The
	/// Engine calls that wake behaviours are not shown, so nothing is claimed about OnEnable or
	/// OnDisable on activation.
	/// </summary>
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool persistent;
		internal bool isAsset;
		Transform transformValue;

		public GameObject() : this("New Game Object") { }

		public GameObject(string name) : this(name, false) { }

		internal GameObject(string name, bool rect)
		{
			this.name = name;
			Attach(rect ? new RectTransform() : new Transform());
			isAsset = Engine.BuildingAsset;
			if (!isAsset) Engine.Objects.Add(this);
		}

		public Transform transform { get { return transformValue; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return activeSelfValue; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transformValue; t != null; t = t.parentValue)
				{
					if (!t.gameObject.activeSelfValue) return false;
				}
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfValue == value) return;
			bool was = activeInHierarchy;
			activeSelfValue = value;
			if (was && !activeInHierarchy)
			{
				foreach (MonoBehaviour b in GetComponentsInChildren<MonoBehaviour>(true)) b.StopAllCoroutines();
			}
			else if (!was && activeInHierarchy && !isAsset)
			{
				Engine.AwakeHierarchy(this);
			}
		}

		internal void Attach(Component c)
		{
			c.gameObjectValue = this;
			if (c is Transform t)
			{
				transformValue = t;
				components.Insert(0, c);
			}
			else
			{
				components.Add(c);
			}
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type type)
		{
			if (type == typeof(RectTransform) || typeof(Graphic).IsAssignableFrom(type) || typeof(HorizontalOrVerticalLayoutGroup).IsAssignableFrom(type))
			{
				if (!(transformValue is RectTransform)) transformValue.ChangeToRect();
				if (type == typeof(RectTransform)) return transformValue;
			}
			var c = (Component)Activator.CreateInstance(type, true);
			Attach(c);
			if (c is MonoBehaviour b && !isAsset && !Engine.DeferAwake && activeInHierarchy) Engine.CallAwake(b);
			return c;
		}

		internal void ReplaceTransform(Transform t)
		{
			components[0] = t;
			t.gameObjectValue = this;
			transformValue = t;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && c is T found) return found;
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			}
			return null;
		}

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return default(T);
			T found = GetComponent<T>();
			if (found != null) return found;
			foreach (Transform child in transformValue.children)
			{
				found = child.gameObject.GetComponentInChildren<T>(includeInactive);
				if (found != null) return found;
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			var list = new List<T>();
			Collect(list, includeInactive);
			return list.ToArray();
		}

		void Collect<T>(List<T> list, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components)
			{
				if (!c.destroyed && c is T found) list.Add(found);
			}
			foreach (Transform child in transformValue.children) child.gameObject.Collect(list, includeInactive);
		}
	}

	public class Component : Object
	{
		internal GameObject gameObjectValue;

		public GameObject gameObject { get { return gameObjectValue; } }
		public Transform transform { get { return gameObjectValue.transform; } }

		public override string name
		{
			get { return gameObjectValue.name; }
			set { gameObjectValue.name = value; }
		}

		public T GetComponent<T>() { return gameObjectValue.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObjectValue.GetComponent(type); }
		public T GetComponentInChildren<T>() { return gameObjectValue.GetComponentInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		bool enabledValue = true;

		public bool enabled
		{
			get { return enabledValue; }
			// Setting enabled here only stores the flag, whereas in Unity it also calls OnEnable
			// or OnDisable on the behaviour.
			set { enabledValue = value; }
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awakened;
		internal bool started;
		internal readonly List<Coroutine> coroutines = new List<Coroutine>();

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			coroutines.Add(co);
			co.Step();
			return co;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine == null) return;
			routine.finished = true;
			coroutines.Remove(routine);
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in coroutines) co.finished = true;
			coroutines.Clear();
		}

		internal void Call(string method)
		{
			for (Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				if (m != null)
				{
					try
					{
						m.Invoke(this, null);
					}
					catch (TargetInvocationException e)
					{
						// As in Unity: the exception is logged and the frame goes on.
						Debug.LogException(e.InnerException);
					}
					return;
				}
			}
		}

		internal bool Has(string method)
		{
			for (Type t = GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				if (t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null) return true;
			}
			return false;
		}
	}

	public class YieldInstruction { }

	public class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		readonly MonoBehaviour owner;
		readonly IEnumerator routine;
		internal bool finished;
		int resumeFrame;
		double resumeTime;
		object waitingFor;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
		}

		internal bool Ready
		{
			get
			{
				if (Time.frameCount < resumeFrame || Time.time + 1e-6 < resumeTime) return false;
				if (waitingFor is WWW www) www.Wait();
				if (waitingFor is Coroutine co) return co.finished;
				return true;
			}
		}

		internal void Step()
		{
			if (finished) return;
			bool more;
			try
			{
				more = routine.MoveNext();
			}
			catch (Exception e)
			{
				// As in Unity: the exception is logged and only this coroutine ends.
				Debug.LogException(e);
				more = false;
			}
			if (!more)
			{
				finished = true;
				owner.coroutines.Remove(this);
				return;
			}
			object current = routine.Current;
			waitingFor = current;
			resumeFrame = Time.frameCount + 1;
			resumeTime = 0;
			if (current is WaitForSeconds w) resumeTime = Time.time + w.seconds;
		}
	}
}
