/*
 * Tests the edit list, the editor and test play through a Session that sends key commands and
 * reads the screen as text lines, the first of which names the current screen in brackets.
 * SaveFile and ReadFile write and read stage files as the editor does: JSON encoded with the key
 * held in PRGameManager's private static EncryptKey. A test can therefore prepare a stage on disk
 * and then open it through the menus.
 */
using System.IO;
using BrameVex;
using UnityEngine;
using Xunit;
using Id = PRGameManager.eBlockId;

public class EditTests
{
	static Session OpenEditList()
	{
		return Session.Ready().Do("DownArrow", "Z", "wait 60");
	}

	/// <summary>
	/// GetField returns null if the field is renamed or removed. GetValue then throws inside the
	/// static initializer, so every test in this class fails with a TypeInitializationException.
	/// </summary>
	static readonly string Key = (string)typeof(PRGameManager).GetField("EncryptKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);

	/// <summary>Writes a stage file as the editor saves it.</summary>
	public static void SaveFile(Session game, string file, Stage stage)
	{
		File.WriteAllText(Path.Combine(game.DataPath, file), SaveData.encode(JsonUtility.ToJson(stage), Key));
	}

	public static Stage ReadFile(Session game, string file)
	{
		return JsonUtility.FromJson<Stage>(SaveData.decode(File.ReadAllText(Path.Combine(game.DataPath, file)), Key));
	}

	[Fact]
	public void EditOpensTheEditListAndBackReturnsToTheTitle()
	{
		var game = OpenEditList();
		Assert.Equal("[edit_select]", game.Screen()[0]);
		Assert.Contains("新規作成", game.Screen());
		game.Do("X", "wait 60");
		Assert.Equal("[title]", game.Screen()[0]);
	}

	[Fact]
	public void EditListShowsSavedStagesANewSlotAndPages()
	{
		var game = OpenEditList().Do("Z", "wait 60");
		Assert.True(File.Exists(Path.Combine(game.DataPath, "stage0000.dat")));
		Assert.Equal(9, PRGameManager.Instance.GetMapSize());
		game.Do("C", "wait 20", "UpArrow", "Z", "wait 60");
		string[] screen = game.Screen();
		Assert.Equal("[edit_select]", screen[0]);
		Assert.Contains("食べてもいい人類のステージ", screen);
		Assert.Contains("新規作成", screen);

		game.Do("DownArrow", "Z", "wait 60");
		Assert.True(File.Exists(Path.Combine(game.DataPath, "stage0001.dat")));
		game.Do("C", "wait 20", "UpArrow", "Z", "wait 60");

		// Files 0000 to 0013 make fourteen stages. After leaving and reopening, the list shows
		// page 1 of 2 without the new entry, and page 2 shows the new entry but no copied title,
		// so all the copies fit on page 1.
		for (int i = 2; i < 14; i++) File.Copy(Path.Combine(game.DataPath, "stage0000.dat"), Path.Combine(game.DataPath, string.Format("stage{0:0000}.dat", i)));
		game.Do("X", "wait 60", "Z", "wait 60");
		Assert.Contains("1/ 2", game.Screen());
		Assert.DoesNotContain("新規作成", game.Screen());
		game.Do("RightArrow", "wait 5");
		screen = game.Screen();
		Assert.Contains("2/ 2", screen);
		Assert.Contains("新規作成", screen);
		Assert.DoesNotContain("食べてもいい人類のステージ", screen);
	}

	[Fact]
	public void EditorPlacesTurnsDeletesUsesThePaletteAndTheMenu()
	{
		var game = OpenEditList().Do("Z", "wait 60");
		PRGameManager manager = PRGameManager.Instance;
		Assert.Contains("[24]移動 [16]配置 [17]消す [18]メニュー [19]ズーム [20]ブロック選択 [21]向き [22][23]回転", game.Screen());

		game.Do("Z", "S");
		Assert.Equal(Id.START, manager.GetBlockId(4, 4, 1));
		Assert.Equal(PRPlayer.eDirection.TL, Session.Get<PRPlayer>(manager, "Player").GetDirection());

		// Palette: START, GOAL, STAR, ARROW_BL, TILE_00.
		game.Do("A", "wait 20", "LeftArrow", "LeftArrow", "C", "S", "Z", "wait 20");
		Assert.Equal(new[] { Id.TILE_00, Id.ARROW_BL }, Stages.Plates(manager));
		// The palette's S turned its arrow to TL; S on the stage turns the placed one on.
		game.Do("RightArrow", "Z", "S");
		Assert.Equal(Id.ARROW_TR, manager.GetBlockId(5, 4, 1));
		game.Do("X", "wait 5");
		Assert.Equal(Id.NONE, manager.GetBlockId(5, 4, 1));
		// A second X on the emptied cell leaves the floor tile at layer 0, so X does not reach the
		// floor here.
		game.Do("X");
		Assert.Equal(Id.TILE_00, manager.GetBlockId(5, 4, 0));

		game.Do("A", "wait 20", "S", "V", "X", "wait 20");
		Assert.Equal(new[] { Id.TILE_00 }, Stages.Plates(manager));
		game.Do("Z");
		Assert.Equal(Id.ARROW_TR, manager.GetBlockId(5, 4, 1));

		// The camera turns the plates' 3D previews, whichever palette entry is chosen.
		int errors = Engine.Exceptions;
		game.Do("W", "wait 40");
		Assert.Equal(errors, Engine.Exceptions);
		Assert.Equal(90, System.Convert.ToInt32(Session.Get(manager, "Direction")));

		game.Do("C", "wait 20", "DownArrow", "DownArrow", "RightArrow", "DownArrow", "RightArrow", "RightArrow", "DownArrow", "LeftArrow");
		string[] screen = game.Screen();
		Assert.Contains("タイプ変更[マグマ]", screen);
		Assert.Contains("水面の高さ[ 3]", screen);
		Assert.Contains("マップの広さ[05]", screen);
		Assert.Equal(PRGameManager.eWaterType.MAGMA, manager.GetWatarType());
		Assert.Equal(5, manager.GetMapSize());

		// The title typed in the name entry shows in the editor and, after leaving, on the edit
		// list, so it is saved with the stage.
		game.Do("UpArrow", "UpArrow", "UpArrow", "Z", "wait 20");
		for (int i = 0; i < 16; i++) game.Do("X");
		game.Do("Z", "C", "wait 20");
		Assert.Contains("あ", game.Screen());
		game.Do("UpArrow", "UpArrow", "Z", "wait 60");
		Assert.Equal("[edit_select]", game.Screen()[0]);
		Assert.Contains("あ", game.Screen());
	}

	[Fact]
	public void TestPlayStartsWhenPlayableAndClearingWithoutEveryStarReturnsToTheEditor()
	{
		var game = OpenEditList();
		Stage stage = Stages.Flat(9, Id.TILE_00).Put(0, 0, 1, Id.START).Put(1, 0, 1, Id.STAR).Put(2, 0, 1, Id.GOAL).Put(8, 8, 1, Id.STAR).Put(7, 8, 1, Id.STAR);
		stage.playerDirection = (int)PRPlayer.eDirection.BR;
		SaveFile(game, "stage0000.dat", stage);
		// The file is written while the list is open, so X and Z leave and reopen the list before
		// the stage is opened and test play is picked from its menu.
		game.Do("X", "wait 60", "Z", "wait 60", "Z", "wait 60", "C", "wait 20", "Z", "wait 60");
		Assert.Contains("[24]移動 [16]配置 [17]戻す [19]ズーム [20][21]ブロック切替 [22][23]回転", game.Screen());

		game.Do("X", "wait 20");
		Assert.Contains("エディット画面に戻りますか？", game.Screen());
		// The second X answers NO, so the question closes and test play goes on.
		game.Do("X", "wait 20");

		game.PutAt(5, 5);
		// Walking BR from (0,0) takes the star at (1,0) and reaches GOAL at (2,0), leaving the
		// stars at (8,8) and (7,8). The clear therefore does not count, and Z returns to the
		// editor with START still at (0,0).
		game.Do("C", "wait 200");
		Assert.Contains("[3]を取ってクリアしないと 投稿出来ません", game.Screen());
		game.Do("Z", "wait 60");
		Assert.Contains("[24]移動 [16]配置 [17]消す [18]メニュー [19]ズーム [20]ブロック選択 [21]向き [22][23]回転", game.Screen());
		Assert.Equal(Id.START, PRGameManager.Instance.GetBlockId(0, 0, 1));
	}

	[Fact]
	public void TestPlayListsWhatTheStageLacks()
	{
		var game = OpenEditList().Do("Z", "wait 60", "C", "wait 20", "Z", "wait 20");
		Assert.Contains("ステージに必要な要素が足りません [1][2][3]", game.Screen());
		game.Do("Z", "wait 20", "X", "wait 20", "A", "wait 20", "V", "Z", "wait 20", "C", "wait 20", "Z", "wait 20");
		Assert.Contains("ステージに必要な要素が足りません [1][2][3]　[0]", game.Screen());
	}
}
