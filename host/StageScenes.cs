// The start: the scenes that show a stage: "stage_select" (challenge and World lists with a
// preview) and "main" (put, run and edit).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>
	/// Each KeyAssist gets its own window with one PictoText as pictoText; StageView makes two of
	/// them, or three in the full scene.
	/// </summary>
	static KeyAssist Assist(string name, Transform parent)
	{
		RectTransform rect = Build.Window(name, parent);
		KeyAssist assist = rect.gameObject.AddComponent<KeyAssist>();
		Build.Set(assist, "pictoText", Build.Picto("Text", rect));
		return assist;
	}

	/// <summary>
	/// The stage view PRGameManager drives; the fields it checks for null are set only when full
	/// (the "main" scene).
	/// </summary>
	static PRGameManager StageView(RectTransform canvas, bool full, DialogWindow dialog, NameEntry nameEntry)
	{
		GameObject cameraRoot = Build.Object("CameraRoot");
		GameObject camera = Build.Object("Main Camera", cameraRoot.transform);
		camera.AddComponent<Camera>().orthographic = true;
		// The camera is a child of CameraRoot, 10 up and 10 back and tilted 30 degrees down, so
		// moving CameraRoot carries this offset along.
		camera.transform.localPosition = new Vector3(0, 10, -10);
		camera.transform.localRotation = Quaternion.Euler(30, 0, 0);

		GameObject stageRoot = Build.Object("StageRoot");
		GameObject waterRoot = Build.Object("WaterRoot", stageRoot.transform);
		// Water and Magma both hang under WaterRoot, and PRGameManager is given all three.
		GameObject water = Build.Object("Water", waterRoot.transform);
		water.AddComponent<MeshRenderer>();
		GameObject magma = Build.Object("Magma", waterRoot.transform);
		magma.AddComponent<MeshRenderer>();

		// The cursor lives under StageRoot: a camera-facing 64 by 64 sprite, a Projector and four
		// sprites for PRCursor; its CursorCanvas child is filled only in the full scene.
		GameObject cursorObject = Build.Object("Cursor", stageRoot.transform);
		GameObject cursorSprite = Build.Object("Sprite", cursorObject.transform);
		cursorSprite.AddComponent<SpriteRenderer>().sprite = Build.Sprite(64, 64);
		cursorSprite.AddComponent<Billboard>();
		Projector projector = Build.Object("Projector", cursorObject.transform).AddComponent<Projector>();
		PRCursor cursor = cursorObject.AddComponent<PRCursor>();
		var cursorSprites = new List<Sprite>();
		for (int i = 0; i < 4; i++) cursorSprites.Add(Build.Sprite(64, 64));
		Build.Set(cursor, "Sprites", cursorSprites);
		RectTransform cursorCanvas = Build.Rect("CursorCanvas", cursorObject.transform);

		RectTransform worldCanvas = Build.Rect("WorldCanvas", canvas, -800, 300);

		RectTransform selectRect = Build.Window("SelectWindow", canvas, 1);
		PRSelectWindow select = selectRect.gameObject.AddComponent<PRSelectWindow>();
		RectTransform selectCursor = Build.Picture("Cursor", selectRect).rectTransform;
		selectCursor.gameObject.SetActive(false);
		// One KeyAssist on the canvas goes to both PRSelectWindow and PRGameManager as
		// BlockPlateKeyAssist, while the select window's CursorKeyAssist is a separate one under
		// its own window.
		KeyAssist blockPlateAssist = Assist("BlockPlateKeyAssist", canvas);
		Build.Set(select, "Cursor", selectCursor);
		Build.Set(select, "CursorKeyAssist", Assist("CursorKeyAssist", selectRect));
		Build.Set(select, "BlockPlateKeyAssist", blockPlateAssist);

		PRGameManager game = Build.Object("PRGameManager").AddComponent<PRGameManager>();
		Build.Set(game, "StageRoot", stageRoot);
		Build.Set(game, "CameraRoot", cameraRoot);
		Build.Set(game, "Cursor", cursor);
		Build.Set(game, "CursorProjector", projector);
		// CursorActiveColor is opaque cyan (0, 1, 1) and CursorInvalidColor opaque red.
		Build.Set(game, "CursorActiveColor", new Color(0, 1, 1, 1));
		Build.Set(game, "CursorInvalidColor", new Color(1, 0, 0, 1));
		Build.Set(game, "WaterRoot", waterRoot);
		Build.Set(game, "Water", water);
		Build.Set(game, "Magma", magma);
		Build.Set(game, "WorldCanvas", worldCanvas.gameObject);
		Build.Set(game, "SelectWindow", select);
		Build.Set(game, "BlockPlateKeyAssist", blockPlateAssist);
		// ListScene stops here with full false and passes null for dialog and nameEntry; both are
		// read only past this return, so those nulls never reach a Build.Set.
		if (!full) return game;

		Slider slider = Build.Rect("Slider", cursorCanvas).gameObject.AddComponent<Slider>();
		Image circle = Build.Picture("Circle", slider.transform);
		// The circle starts invisible at alpha 0; CursorSliderCanvasGroup is this same
		// CanvasGroup, fetched back with GetComponent.
		circle.gameObject.AddComponent<CanvasGroup>().alpha = 0;
		Build.Set(game, "CursorCanvasRoot", cursorCanvas.gameObject);
		Build.Set(game, "CursorSlider", slider);
		Build.Set(game, "CursorSliderCircle", circle);
		Build.Set(game, "CursorSliderCanvasGroup", circle.GetComponent<CanvasGroup>());
		Build.Set(game, "CursorKeyAssist", Assist("CursorKeyAssist", cursorCanvas));

		// StageTitle sits at (-700, 480), the spot ListScene uses for its Title label.
		Build.Set(game, "StageTitleText", Build.Label("StageTitle", canvas, string.Empty, -700, 480));
		Build.Set(game, "KeyHelpText", Build.Picto("KeyHelp", canvas, 0, -520));
		var stars = new List<RectTransform>();
		for (int i = 0; i < 3; i++)
		{
			// Three stars at x 600, 660 and 720 on y 480, each a picture with a ★ label.
			RectTransform star = Build.Picture("Star" + i, canvas, 600 + 60 * i, 480).rectTransform;
			Build.Label("Text", star, "★");
			stars.Add(star);
		}
		Build.Set(game, "Stars", stars);

		RectTransform warning = Build.Window("WorningWindow", canvas, 1);
		PRWorningWindow worning = warning.gameObject.AddComponent<PRWorningWindow>();
		Build.Set(worning, "text", Build.Label("Text", warning, string.Empty));
		Build.Set(game, "WorningWindow", worning);

		RectTransform menuRect = Build.Window("EditorMenu", canvas);
		PREditorMenu menu = menuRect.gameObject.AddComponent<PREditorMenu>();
		var items = new List<RectTransform>();
		string[] labels = { "テストプレイ", "ステージ名", "タイプ変更", "水面の高さ", "マップの広さ", "終了" };
		// Six editor items at y 250 to -250 in steps of 100, in the listed order.
		for (int i = 0; i < labels.Length; i++) items.Add(Build.Label(labels[i], menuRect, labels[i], 0, 250 - 100 * i).rectTransform);
		Build.Set(menu, "Cursor", Build.Picture("Cursor", menuRect).rectTransform);
		Build.Set(menu, "Contents", items);
		Build.Set(menu, "NameEntryWindow", nameEntry);
		Build.Set(menu, "DialogWindow", dialog);
		Build.Set(game, "EditorMenuWindow", menu);
		Build.Set(game, "NameEntryWindow", nameEntry);
		Build.Set(game, "DialogWindow", dialog);

		GameObject playBack = Build.Picture("BackGround", canvas).gameObject;
		// Each SetSiblingIndex(0) moves the picture to the front of the canvas's children, so it
		// is drawn first and stays behind the rest; after the second call EditBackGround is first
		// and BackGround second.
		playBack.transform.SetSiblingIndex(0);
		GameObject editBack = Build.Picture("EditBackGround", canvas).gameObject;
		editBack.transform.SetSiblingIndex(0);
		Build.Set(game, "BackGrounds", new List<GameObject> { playBack, editBack });
		Build.Set(game, "Effects", new List<string> { "Explosion", "Star", "Water", "Switch" });
		return game;
	}

	/// <summary>
	/// What both select scenes hold: the stage preview, the list of rows with its cursor, title,
	/// page and key help, the dialog, and the manager of type T with those fields set.
	/// </summary>
	static T ListScene<T>(string title, out RectTransform canvas) where T : MonoBehaviour
	{
		// Managers adds no camera here, because StageView below makes "Main Camera" under
		// CameraRoot. The PRGameManager that StageView returns is not kept, but it stays in the
		// scene as a root object.
		Managers(false);
		canvas = Canvas();
		StageView(canvas, false, null, null);

		// The list area is 600 by 900 at (-500, 400); the manager gets it as Layout.
		RectTransform layout = Build.Rect("List", canvas, -500, 400, 600, 900);
		RectTransform cursor = Build.Picture("Cursor", canvas).rectTransform;
		cursor.gameObject.SetActive(false);
		Text titleText = Build.Label("Title", canvas, title, -700, 480);
		Text page = Build.Label("Page", canvas, string.Empty, -300, 480);
		PictoText keyHelp = Build.Picto("KeyHelp", canvas, 0, -520);
		DialogWindow dialog = Dialog(canvas);

		// The object takes the type's name, e.g. "StageSelectManager"; each Build.Set below names
		// a field, so both managers carry fields with these names.
		T manager = Build.Object(typeof(T).Name).AddComponent<T>();
		Build.Set(manager, "Cursor", cursor);
		Build.Set(manager, "Layout", layout);
		Build.Set(manager, "KeyHelpText", keyHelp);
		// StageRow was built by Prefabs, which Register runs before any scene is registered, so it
		// is set by now.
		Build.Set(manager, "StageSelectItemPrefab", StageRow);
		Build.Set(manager, "PageNumText", page);
		Build.Set(manager, "SheneTitleText", titleText);
		Build.Set(manager, "DialogWindow", dialog);
		return manager;
	}

	static void StageSelect()
	{
		StageSelectManager manager = ListScene<StageSelectManager>(string.Empty, out RectTransform canvas);
		// NotFound label at (400, 0), handed over as a GameObject rather than a Text.
		Build.Set(manager, "NotFoundText", Build.Label("NotFound", canvas, "ステージが見つかりませんでした", 400, 0).gameObject);

		RectTransform info = Build.Window("InfoWindow", canvas);
		InfoWindow infoWindow = info.gameObject.AddComponent<InfoWindow>();
		Build.Set(infoWindow, "Text", Build.Label("Text", info, string.Empty));
		Build.Set(manager, "InfoWindow", infoWindow);

		RectTransform search = Build.Window("SearchWindow", canvas);
		SearchWindow searchWindow = search.gameObject.AddComponent<SearchWindow>();
		var orders = new List<RectTransform>();
		string[] labels = { "新しい順", "古い順", "遊ばれている順", "そーなのかー順" };
		// Order rows at y 150, 50, -50 and -150, so i = 3 (そーなのかー順, GOOD) lands at -150.
		for (int i = 0; i < labels.Length; i++) orders.Add(Build.Label(labels[i], search, labels[i], 0, 150 - 100 * i).rectTransform);
		Build.Set(searchWindow, "Cursor", Build.Picture("Cursor", search).rectTransform);
		Build.Set(searchWindow, "Contents", orders);
		Build.Set(manager, "SearchWindow", searchWindow);
	}

	static void EditSelect()
	{
		// The manager and canvas are not used further; the edit list needs nothing beyond
		// ListScene's fields.
		ListScene<EditSelectManager>("エディット", out RectTransform canvas);
	}

	static void MainScene()
	{
		Managers(false);
		RectTransform canvas = Canvas();
		// Dialog and name entry are built before StageView so they can be passed in, but StageView
		// then adds more canvas children after them.
		DialogWindow dialog = Dialog(canvas);
		NameEntry nameEntry = NameEntryWindow(canvas);
		StageView(canvas, true, dialog, nameEntry);
		// Drawn over the stage view.
		dialog.transform.SetAsLastSibling();
		// Moved last after the dialog, the name entry ends above it.
		nameEntry.transform.SetAsLastSibling();
	}
}
