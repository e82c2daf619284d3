// The start: plays the part of the Unity player. It gives the engine stand-in the project's input
// settings, registers the scenes, loads "title", and runs frames for the commands it is given:
//   KEY [N]            hold a key (Unity's KeyCode name) for N frames (default 1), then one frame released
//   wait N             N frames with nothing held
//   axis NAME VALUE    set a pad's stick or trigger axis until changed
//   pad NAME           connect a pad
//   show               print the scene name and every visible text
//   # ...              a comment
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public static class Host
{
	/// <summary>The stage service address WWWManager is pointed at.</summary>
	public static string ServerUrl = string.Empty;

	public static void Start(string dataPath, string serverUrl)
	{
		Engine.Reset();
		Directory.CreateDirectory(dataPath);
		Engine.DataPath = Path.GetFullPath(dataPath);
		ServerUrl = serverUrl ?? string.Empty;

		// The project's input settings (Unity's InputManager asset).
		Engine.DefineAxis("Horizontal", KeyCode.LeftArrow, KeyCode.RightArrow);
		Engine.DefineAxis("Vertical", KeyCode.DownArrow, KeyCode.UpArrow);
		Engine.DefineAxis("Trigger", KeyCode.Q, KeyCode.W);
		for (int i = 1; i <= 16; i++) Engine.DefineAxis("Axis" + i, KeyCode.None, KeyCode.None);

		Scenes.Register();
		Engine.LoadScene("title");
		Engine.Frame();
	}

	/// <summary>Runs one command line; false when it is not understood.</summary>
	public static bool Execute(string line)
	{
		string[] words = line.Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#")) return true;
		int count;
		switch (words[0])
		{
		case "show":
			Console.Write(Show());
			return true;
		case "wait":
			Frames(words.Length > 1 && int.TryParse(words[1], out count) ? count : 1);
			return true;
		case "pad":
			Engine.ConnectPad(words.Length > 1 ? words[1] : "pad");
			return true;
		case "axis":
			if (words.Length < 3 || !float.TryParse(words[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float value)) return false;
			Engine.SetAxis(words[1], value);
			return true;
		}
		if (!Enum.TryParse(words[0], true, out KeyCode key) || key == KeyCode.None) return false;
		count = words.Length > 1 && int.TryParse(words[1], out int n) ? n : 1;
		Engine.HoldKey(key);
		Frames(count);
		Engine.ReleaseKey(key);
		Frames(1);
		return true;
	}

	static void Frames(int count)
	{
		for (int i = 0; i < count && !Engine.QuitRequested; i++) Engine.Frame();
	}

	/// <summary>The scene name, then each visible text one a line (a PictoText as its whole text).</summary>
	public static string Show()
	{
		var screen = new StringBuilder();
		screen.Append('[').Append(Engine.SceneName).Append(']').Append('\n');
		foreach (GameObject go in Roots()) Visit(go.transform, screen);
		return screen.ToString();
	}

	static GameObject[] Roots()
	{
		var roots = new System.Collections.Generic.List<GameObject>();
		foreach (GameObject go in Engine.SceneObjects())
		{
			if (go.transform.parent == null) roots.Add(go);
		}
		return roots.ToArray();
	}

	static void Visit(Transform t, StringBuilder screen)
	{
		if (!t.gameObject.activeSelf) return;
		CanvasGroup group = t.GetComponent<CanvasGroup>();
		if (group != null && group.alpha <= 0) return;
		PictoText picto = t.GetComponent<PictoText>();
		Text text = t.GetComponent<Text>();
		if (picto != null)
		{
			Line(picto.text, screen);
			return;
		}
		if (text != null) Line(text.text, screen);
		for (int i = 0; i < t.childCount; i++) Visit(t.GetChild(i), screen);
	}

	static void Line(string text, StringBuilder screen)
	{
		text = Regex.Replace(text ?? string.Empty, "<[^>]*>", string.Empty).Replace("\n", " ").Trim();
		if (text.Length > 0) screen.Append(text).Append('\n');
	}
}
