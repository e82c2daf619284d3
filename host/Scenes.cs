// The start: the scenes as the Unity editor laid them out, with every serialized field the
// scripts use set. Labels that the scene itself shows (menu entries) are short placeholders, and
// art is blank.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Prefabs must come first, because its BuildPrefab calls fill the prefab table and StageRow,
	/// and the scene builders read both when a scene loads. Application.LoadLevel and
	/// Engine.LoadScene look up the names registered here.
	/// </summary>
	public static void Register()
	{
		Prefabs();
		Engine.RegisterScene("title", Title);
		Engine.RegisterScene("stage_select", StageSelect);
		Engine.RegisterScene("edit_select", EditSelect);
		Engine.RegisterScene("main", MainScene);
	}

	/// <summary>The managers every scene carries; duplicates remove themselves.</summary>
	public static void Managers(bool camera = true)
	{
		Build.Object("MainManager").AddComponent<MainManager>();

		GameObject sound = Build.Object("SoundManager");
		SoundManager soundManager = sound.AddComponent<SoundManager>();
		Build.Set(soundManager, "cueSheetSE", "SE");
		Build.Set(soundManager, "cueSheetBGM", "BGM");
		// The SE cue sheet is named twice: as SoundManager's cueSheetSE and on the CriAtomSource
		// that SEManager plays through.
		CriAtomSource se = sound.AddComponent<CriAtomSource>();
		se.cueSheet = "SE";
		Build.Set(sound.AddComponent<SEManager>(), "atomSourceSe", se);

		RectTransform fade = Build.Window("FadeManager", null);
		fade.gameObject.AddComponent<Image>().color = Color.black;
		// FadeManager fades through GetComponent<CanvasGroup>() on its own object, so it has to
		// sit on the same window as the black Image it shows.
		fade.gameObject.AddComponent<FadeManager>();

		RectTransform loading = Build.Window("Loading", null);
		loading.gameObject.AddComponent<Loading>();
		Build.Label("Text", loading, "Loading...");

		// WWWManager trims trailing slashes before adding "/stages", so a base ending in "/" gives
		// one slash, not two.
		Build.Set(Build.Object("WWWManager").AddComponent<WWWManager>(), "ServerURL", Host.ServerUrl);

		// Scenes that call StageView pass false, since StageView makes its own "Main Camera" under
		// CameraRoot; the title scene uses this one.
		if (camera) Build.Object("Main Camera").AddComponent<Camera>().orthographic = true;
	}

	public static RectTransform Canvas()
	{
		return Build.Rect("Canvas", null, 0, 0, 1920, 1080);
	}

	public static DialogWindow Dialog(Transform parent)
	{
		RectTransform window = Build.Window("DialogWindow", parent);
		DialogWindow dialog = window.gameObject.AddComponent<DialogWindow>();
		PictoText text = Build.Picto("Text", window, 0, 60);
		RectTransform layout = Build.Rect("Layout", window, 0, -100, 600, 100);
		Build.Set(dialog, "Cursor", Build.Picture("Cursor", window).rectTransform);
		// Contents is ordered はい then いいえ, so index 0 is the left choice at x -150 and index 1 the
		// right at x 150.
		Build.Set(dialog, "Contents", new List<RectTransform>
		{
			Build.Label("Yes", layout, "はい", -150).rectTransform,
			Build.Label("No", layout, "いいえ", 150).rectTransform,
		});
		Build.Set(dialog, "Text", text);
		Build.Set(dialog, "Layout", layout);
		return dialog;
	}

	static NameEntry NameEntryWindow(Transform parent)
	{
		RectTransform window = Build.Window("NameEntry", parent);
		NameEntry entry = window.gameObject.AddComponent<NameEntry>();
		Build.Set(entry, "MaxNum", 16);
		Build.Set(entry, "Font", Build.Font);
		Build.Set(entry, "Cursor", Build.Picture("Cursor", window).rectTransform);
		Build.Set(entry, "NameCursor", Build.Picture("NameCursor", window).rectTransform);
		Build.Set(entry, "BG", Build.Sprite(90, 90));
		var types = new List<Image>();
		string[] labels = { "ひらがな", "カタカナ", "英数", "用語", "東方", "その他" };
		for (int i = 0; i < labels.Length; i++)
		{
			// Tabs run from x -500 to 500 in steps of 200 (i = 5 gives 500) on y 400, and TypeList
			// keeps the order of labels.
			Image tab = Build.Picture("Type" + i, window, -500 + i * 200, 400);
			Build.Label("Text", tab.transform, labels[i]);
			types.Add(tab);
		}
		Build.Set(entry, "TypeList", types);
		Build.Set(entry, "SelectedColor", Color.white);
		Build.Set(entry, "UnselectedColor", Color.black);
		return entry;
	}

	static KeyConfigWindow KeyConfig(Transform parent, DialogWindow dialog)
	{
		RectTransform window = Build.Window("KeyConfigWindow", parent);
		KeyConfigWindow keyConfig = window.gameObject.AddComponent<KeyConfigWindow>();
		var buttons = new List<RectTransform>();
		for (int i = 0; i < 12; i++)
		{
			// Twelve buttons from x -550 to 550 (i = 11 gives -550 + 1100); each gets a
			// CanvasGroup at alpha 0, so it starts unseen.
			RectTransform button = Build.Picture("Button" + i, window, -550 + i * 100, 0).rectTransform;
			button.gameObject.AddComponent<CanvasGroup>().alpha = 0;
			buttons.Add(button);
		}
		Build.Set(keyConfig, "Buttons", buttons);
		Build.Set(keyConfig, "ButtonName", Build.Picto("ButtonName", window, 0, -200));
		// The dialog comes from the caller; in the title scene it is the same DialogWindow that
		// TitleManager holds.
		Build.Set(keyConfig, "DialogWindow", dialog);
		return keyConfig;
	}

	static void Title()
	{
		Managers();
		RectTransform canvas = Canvas();
		RectTransform logo = Build.Picture("TitleLogo", canvas, 0, 200).rectTransform;
		RectTransform character = Build.Picture("Character", canvas, 500, -100).rectTransform;
		Text version = Build.Label("Version", canvas, string.Empty, 800, -500);
		RectTransform layout = Build.Rect("Menu", canvas, 0, -200, 400, 400);
		var contents = new List<RectTransform>();
		string[] labels = { "Play", "Edit", "Option", "Exit" };
		// Menu entries step down 80 each inside the Menu rect: Play at y 0, Edit -80, Option -160,
		// Exit -240; Contents keeps that order.
		for (int i = 0; i < labels.Length; i++) contents.Add(Build.Label(labels[i], layout, labels[i], 0, -80 * i).rectTransform);
		RectTransform cursor = Build.Picture("Cursor", canvas).rectTransform;
		cursor.gameObject.SetActive(false);
		PictoText keyHelp = Build.Picto("KeyHelp", canvas, 0, -520);

		DialogWindow dialog = Dialog(canvas);
		NameEntry nameEntry = NameEntryWindow(canvas);
		KeyConfigWindow keyConfig = KeyConfig(canvas, dialog);

		RectTransform option = Build.Window("OptionMenu", canvas);
		OptionMenu optionMenu = option.gameObject.AddComponent<OptionMenu>();
		RectTransform window = Build.Window("Window", option);
		var items = new List<RectTransform>();
		string[] names = { "なまえ", "画面サイズ", "BGM", "SE", "上画面の方向", "キーコンフィグ" };
		// Six rows at y 250 to -250 in steps of 100; each control below sits on its row's y:
		// NameText 250 (なまえ), ResolutionText 150, BGMSlider 50, SESlider -50 and the direction
		// arrows -150.
		for (int i = 0; i < names.Length; i++) items.Add(Build.Label(names[i], window, names[i], -200, 250 - 100 * i).rectTransform);
		Build.Set(optionMenu, "Cursor", Build.Picture("Cursor", window).rectTransform);
		Build.Set(optionMenu, "Contents", items);
		Build.Set(optionMenu, "Window", window);
		Build.Set(optionMenu, "ResolutionText", Build.Label("Resolution", window, string.Empty, 200, 150));
		Build.Set(optionMenu, "BGMSlider", Build.Rect("BGMSlider", window, 200, 50).gameObject.AddComponent<Slider>());
		Build.Set(optionMenu, "SESlider", Build.Rect("SESlider", window, 200, -50).gameObject.AddComponent<Slider>());
		string[] arrows = { "◁", "◀", "▷", "▶" };
		var directions = new List<GameObject>();
		// The four arrows sit at x 150, 200, 250 and 300, kept in the listed order.
		for (int i = 0; i < arrows.Length; i++) directions.Add(Build.Label("Direction" + i, window, arrows[i], 150 + 50 * i, -150).gameObject);
		Build.Set(optionMenu, "UpDirection", directions);
		Build.Set(optionMenu, "NameEntryWindow", nameEntry);
		Build.Set(optionMenu, "NameText", Build.Label("Name", window, string.Empty, 200, 250));
		Build.Set(optionMenu, "KeyConfigWindow", keyConfig);

		// Being added last does not matter for Awake: ApplySceneLoad sets DeferAwake while this
		// builder runs and calls Awake on the new hierarchies only after it returns, by which time
		// every field below is set.
		TitleManager title = Build.Object("TitleManager").AddComponent<TitleManager>();
		Build.Set(title, "Cursor", cursor);
		Build.Set(title, "Contents", contents);
		Build.Set(title, "Version", version);
		Build.Set(title, "Layout", layout);
		Build.Set(title, "KeyHelpText", keyHelp);
		Build.Set(title, "OptionMenu", optionMenu);
		Build.Set(title, "NameEntryWindow", nameEntry);
		Build.Set(title, "KeyConfigWindow", keyConfig);
		Build.Set(title, "DialogWindow", dialog);
		Build.Set(title, "TitleLogoTexture", logo);
		Build.Set(title, "TitleRumia", character);
	}
}
