// Stand-in for Unity's engine: the frame loop, scenes, prefab assets and input state, with the
// control surface (Engine) that the host and the tests drive it through; Time, Application,
// Screen, Resources and Debug.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> Objects = new List<GameObject>();
		internal static bool DeferAwake;
		internal static bool BuildingAsset;
		static readonly List<KeyValuePair<Object, double>> destroyQueue = new List<KeyValuePair<Object, double>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		internal static readonly Dictionary<string, Object> Prefabs = new Dictionary<string, Object>();
		static string pendingScene;

		internal static readonly HashSet<KeyCode> Held = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> Current = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> Previous = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, KeyValuePair<KeyCode, KeyCode>> AxisKeys = new Dictionary<string, KeyValuePair<KeyCode, KeyCode>>();
		internal static readonly Dictionary<string, float> AxisValues = new Dictionary<string, float>();
		internal static readonly List<string> Pads = new List<string>();

		/// <summary>The scene loaded last.</summary>
		public static string SceneName { get; private set; }
		/// <summary>Exceptions the scripts threw (logged, as Unity does, and the frame went on).</summary>
		public static int Exceptions;
		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }
		/// <summary>Application.persistentDataPath.</summary>
		public static string DataPath = Path.GetTempPath();
		/// <summary>The game's Resources folder, read by Resources.Load for text assets.</summary>
		public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");

		/// <summary>Destroys every object and clears scenes, prefabs, keys and settings, so a test
		/// starts clean (a destroyed singleton == null, as after a new start).</summary>
		public static void Reset()
		{
			foreach (GameObject go in Objects.ToArray()) DestroyNow(go);
			foreach (Object prefab in Prefabs.Values) prefab.destroyed = true;
			Objects.Clear();
			destroyQueue.Clear();
			scenes.Clear();
			Prefabs.Clear();
			pendingScene = null;
			SceneName = null;
			Held.Clear();
			Current.Clear();
			Previous.Clear();
			AxisKeys.Clear();
			AxisValues.Clear();
			Pads.Clear();
			QuitRequested = false;
			Exceptions = 0;
			DeferAwake = false;
			BuildingAsset = false;
			Time.frameCount = 0;
			Screen.width = 1280;
			Screen.height = 720;
			Screen.fullScreen = false;
		}

		/// <summary>The objects of the scene (and those kept from earlier scenes), in creation order.</summary>
		public static GameObject[] SceneObjects() { return Objects.ToArray(); }

		/// <summary>Registers the builder that makes a scene's objects.</summary>
		public static void RegisterScene(string name, Action builder) { scenes[name] = builder; }

		/// <summary>Builds a prefab asset: never awakened, not in any scene.</summary>
		public static GameObject BuildPrefab(string path, Func<GameObject> builder)
		{
			BuildingAsset = true;
			try
			{
				GameObject go = builder();
				Prefabs[path] = go;
				return go;
			}
			finally
			{
				BuildingAsset = false;
			}
		}

		/// <summary>Loads a scene at once (the first scene of a start).</summary>
		public static void LoadScene(string name)
		{
			pendingScene = name;
			ApplySceneLoad();
		}

		internal static void RequestScene(string name) { pendingScene = name; }

		public static void HoldKey(KeyCode key)
		{
			Held.Add(key);
			Held.Add(PadTwin(key));
		}

		public static void ReleaseKey(KeyCode key)
		{
			Held.Remove(key);
			Held.Remove(PadTwin(key));
		}

		static KeyCode PadTwin(KeyCode key)
		{
			if (key >= KeyCode.JoystickButton0 && key <= KeyCode.JoystickButton19) return key + 20;
			if (key >= KeyCode.Joystick1Button0 && key <= KeyCode.Joystick1Button19) return key - 20;
			return key;
		}

		/// <summary>An input setting: the axis reads -1 on its negative key and +1 on its positive key.</summary>
		public static void DefineAxis(string name, KeyCode negative, KeyCode positive)
		{
			AxisKeys[name] = new KeyValuePair<KeyCode, KeyCode>(negative, positive);
		}

		/// <summary>A pad's stick or trigger value, kept until changed.</summary>
		public static void SetAxis(string name, float value) { AxisValues[name] = value; }

		public static void ConnectPad(string name) { Pads.Add(name); }

		/// <summary>Runs one frame of 1/60 s: Start, Update, coroutines, LateUpdate, then the
		/// destroys and the scene load that the frame asked for.</summary>
		public static void Frame()
		{
			Time.frameCount++;
			Previous = Current;
			Current = new HashSet<KeyCode>(Held);

			foreach (MonoBehaviour b in Behaviours())
			{
				if (!b.started && b.awakened && Live(b))
				{
					b.started = true;
					b.Call("Start");
				}
			}
			foreach (MonoBehaviour b in Behaviours())
			{
				if (b.started && Live(b)) b.Call("Update");
			}
			foreach (MonoBehaviour b in Behaviours())
			{
				foreach (Coroutine co in b.coroutines.ToArray())
				{
					if (!co.finished && Live(b) && co.Ready) co.Step();
				}
			}
			foreach (MonoBehaviour b in Behaviours())
			{
				if (b.started && Live(b)) b.Call("LateUpdate");
			}

			foreach (KeyValuePair<Object, double> d in destroyQueue.ToArray())
			{
				if (d.Value <= Time.time + 1e-6)
				{
					destroyQueue.Remove(d);
					DestroyNow(d.Key);
				}
			}
			ApplySceneLoad();
		}

		static bool Live(MonoBehaviour b) { return !b.destroyed && b.enabled && b.gameObject.activeInHierarchy; }

		static List<MonoBehaviour> Behaviours()
		{
			var list = new List<MonoBehaviour>();
			foreach (GameObject go in Objects.ToArray())
			{
				if (go.destroyed) continue;
				foreach (Component c in go.components)
				{
					if (c is MonoBehaviour b && !b.destroyed) list.Add(b);
				}
			}
			return list;
		}

		static void ApplySceneLoad()
		{
			if (pendingScene == null) return;
			string name = pendingScene;
			pendingScene = null;
			foreach (GameObject go in Objects.ToArray())
			{
				if (go.transform.parent == null && !go.persistent) DestroyNow(go);
			}
			SceneName = name;
			var before = new HashSet<GameObject>(Objects);
			DeferAwake = true;
			try
			{
				scenes[name]();
			}
			finally
			{
				DeferAwake = false;
			}
			foreach (GameObject go in Objects.ToArray())
			{
				if (!before.Contains(go) && go.transform.parent == null) AwakeHierarchy(go);
			}
		}

		internal static void AwakeHierarchy(GameObject go)
		{
			if (go.isAsset || go.destroyed || !go.activeInHierarchy) return;
			foreach (MonoBehaviour b in go.GetComponentsInChildren<MonoBehaviour>(false))
			{
				if (!b.awakened && !b.destroyed && b.gameObject.activeInHierarchy) CallAwake(b);
			}
		}

		internal static void CallAwake(MonoBehaviour b)
		{
			b.awakened = true;
			b.Call("Awake");
		}

		internal static void ScheduleDestroy(Object obj, float t) { destroyQueue.Add(new KeyValuePair<Object, double>(obj, Time.time + t)); }

		static void DestroyNow(Object obj)
		{
			if (obj.destroyed) return;
			if (obj is GameObject go)
			{
				foreach (Transform child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
				go.transform.SetParent(null, false);
				foreach (Component c in go.components)
				{
					if (c is MonoBehaviour b) b.StopAllCoroutines();
					c.destroyed = true;
				}
				go.destroyed = true;
				Objects.Remove(go);
			}
			else if (obj is Component c && !(c is Transform))
			{
				if (c is MonoBehaviour b) b.StopAllCoroutines();
				c.gameObject.components.Remove(c);
				c.destroyed = true;
			}
		}
	}

	public static class Time
	{
		public static int frameCount { get; internal set; }
		/// <summary>
		/// deltaTime is fixed at 1/60 s and time is frameCount / 60, so every Engine.Frame advances
		/// exactly one sixtieth of a second, whereas Unity measures real frame times.
		/// </summary>
		public static float deltaTime { get { return 1f / 60f; } }
		public static float time { get { return frameCount / 60f; } }
	}

	public static class Debug
	{
		/// <summary>
		/// All three levels print the same plain line to the console, with no severity or stack
		/// trace, unlike Unity's console.
		/// </summary>
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine(message); }
		public static void LogError(object message) { Console.WriteLine(message); }
		public static void LogException(Exception exception)
		{
			Engine.Exceptions++;
			string trace = exception.StackTrace ?? string.Empty;
			Console.WriteLine(exception.GetType().Name + ": " + exception.Message + " " + trace.Split('\n')[0].Trim());
		}
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Screen
	{
		public static int width { get; internal set; } = 1280;
		public static int height { get; internal set; } = 720;
		public static bool fullScreen { get; internal set; }

		public static Resolution[] resolutions
		{
			get
			{
				// Always these two sizes, 1280 by 720 and 1920 by 1080, whereas Unity lists what
				// the display supports.
				return new Resolution[]
				{
					new Resolution { width = 1280, height = 720 },
					new Resolution { width = 1920, height = 1080 },
				};
			}
		}

		public static void SetResolution(int w, int h, bool full)
		{
			// The new size applies at once; in Unity a resolution change takes effect after the
			// current frame.
			width = w;
			height = h;
			fullScreen = full;
		}
	}

	public static class Application
	{
		public static string persistentDataPath { get { return Engine.DataPath; } }

		/// <summary>
		/// Only sets Engine.QuitRequested and nothing stops, whereas Unity closes the player (and
		/// ignores the call in the editor).
		/// </summary>
		public static void Quit() { Engine.QuitRequested = true; }

		/// <summary>
		/// Prints the URL instead of opening it in a browser as Unity does.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("OpenURL " + url); }

		public static void LoadLevel(string name) { Engine.RequestScene(name); }

		/// <summary>Writes a blank PNG of the screen's size: nothing is drawn here.</summary>
		public static void CaptureScreenshot(string filename)
		{
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
			{
				var row = new byte[1 + Screen.width * 3];
				for (int i = 0; i < Screen.height; i++) z.Write(row, 0, row.Length);
			}
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var header = new byte[13];
			Big(header, 0, (uint)Screen.width);
			Big(header, 4, (uint)Screen.height);
			header[8] = 8;
			header[9] = 2;
			Chunk(png, "IHDR", header);
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			File.WriteAllBytes(filename, png.ToArray());
		}

		static void Big(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			var head = new byte[8];
			Big(head, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8);
			s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			var tail = new byte[4];
			Big(tail, 0, ~crc);
			s.Write(tail, 0, 4);
		}
	}

	public class TextAsset : Object
	{
		public string text { get; private set; }
		public TextAsset(string text) { this.text = text; }
	}

	public static class Resources
	{
		public static Object Load(string path)
		{
			if (Engine.Prefabs.TryGetValue(path, out Object prefab)) return prefab;
			return Load<TextAsset>(path);
		}

		public static T Load<T>(string path) where T : Object
		{
			if (typeof(T) == typeof(TextAsset))
			{
				// Only a .txt file under ResourcesPath is found, whereas Unity's text assets also
				// come from .json, .bytes, .xml and other extensions.
				string file = Path.Combine(Engine.ResourcesPath, path + ".txt");
				return File.Exists(file) ? (T)(Object)new TextAsset(File.ReadAllText(file)) : null;
			}
			// Any other type is found only among prefabs built with Engine.BuildPrefab, so a
			// sprite, texture or material path gives null here, where Unity would load that asset.
			return Engine.Prefabs.TryGetValue(path, out Object prefab) ? prefab as T : null;
		}
	}
}
