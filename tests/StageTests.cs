/*
 * Drives the stage select list and the main play scene through a scripted Session, with key names
 * and frame waits fed to Do. Stages are built in code and read back by private field name, so the
 * tests can check what the screen alone can't show. The Stages helpers build a square grid of
 * floor tiles and overwrite single cells. Play hands the stage to MainManager and loads the main
 * scene. Each Do must finish its waits before the next assertion reads the screen or the manager.
 */
using System.Collections.Generic;
using System.Linq;
using BrameVex;
using UnityEngine;
using Xunit;
using Id = PRGameManager.eBlockId;

/// <summary>Stages made for a test, played through the "main" scene as the list hands them on.</summary>
public static class Stages
{
	/// <summary>
	/// Builds an n by n grid of columns with nine cells each. Cell 0 is a TILE_00 floor and cells 1
	/// to 8 are 0, so blocks put at z = 1 stand on the floor. Plates are appended to putBlocks in
	/// the given order; for example, Flat(9, Id.TILE_00) gives 81 columns and one plate.
	/// </summary>
	public static Stage Flat(int n, params Id[] plates)
	{
		var stage = new Stage { name = "test", owner = "o", ownerID = "o" };
		for (int x = 0; x < n; x++)
		{
			var y = new Y();
			for (int j = 0; j < n; j++)
			{
				var z = new Z();
				for (int k = 0; k < 9; k++) z.z.Add(k == 0 ? (int)Id.TILE_00 : 0);
				y.y.Add(z);
			}
			stage.blocks.Add(y);
		}
		foreach (Id plate in plates) stage.putBlocks.Add((int)plate);
		return stage;
	}

	/// <summary>
	/// Overwrites one cell in place and returns the same stage so calls chain. The grid is indexed
	/// as blocks[x].y[y].z[z], so x and y must lie inside the grid built by Flat and z must be
	/// below 9.
	/// </summary>
	public static Stage Put(this Stage stage, int x, int y, int z, Id id)
	{
		stage.blocks[x].y[y].z[z] = (int)id;
		return stage;
	}

	/// <summary>
	/// The stage and the scene pair are set before the load so they are in place when the main
	/// scene starts. The 20-frame wait lets it come up before PRGameManager.Instance is read.
	/// </summary>
	public static PRGameManager Play(this Session game, Stage stage)
	{
		MainManager.Instance.StageData = stage;
		MainManager.Instance.Shene = MainManager.eShene.PLAY;
		MainManager.Instance.PreShene = MainManager.eShene.STAGE_SELECT;
		Engine.LoadScene("main");
		game.Do("wait 20");
		return PRGameManager.Instance;
	}

	/// <summary>Puts the cursor on a column, as the arrow keys do, then presses Z.</summary>
	public static void PutAt(this Session game, int x, int y)
	{
		// The cursor's z comes from GetHeight for that column, so the press lands on top of
		// whatever is stacked there rather than at a fixed level.
		PRGameManager manager = PRGameManager.Instance;
		TestGame.SetField(manager, "CursorPos", new Vector3(x, y, manager.GetHeight(x, y)));
		game.Do("Z");
	}

	public static List<Id> Plates(PRGameManager manager)
	{
		// Reads the private BlockPlate list and keeps each entry's id in list order. The tests use
		// its count to see whether a plate was used up or given back.
		return Session.Get<List<PRGameManager.PutBlock>>(manager, "BlockPlate").Select(p => p.id).ToList();
	}
}

public class StageTests
{
	/// <summary>
	/// Z on the ready title and a 60-frame wait bring up the stage select list, the starting point
	/// of every test in this class.
	/// </summary>
	static Session OpenList()
	{
		return Session.Ready().Do("Z", "wait 60");
	}

	[Fact]
	public void PlayOpensTheChallengeListAndBackReturnsToTheTitle()
	{
		var game = OpenList();
		string[] screen = game.Screen();
		// The first screen line holds the scene name in brackets, which is how the tests tell
		// which scene is showing.
		Assert.Equal("[stage_select]", screen[0]);
		Assert.Contains("チャレンジ", screen);
		game.Do("X", "wait 60");
		Assert.Equal("[title]", game.Screen()[0]);
	}

	[Fact]
	public void ChallengeListShowsThePresetsPreviewsPagesSwitchesModeAndPlays()
	{
		var game = OpenList();
		string[] screen = game.Screen();
		Assert.Contains("はじめの一歩", screen);
		Assert.Contains("スイッチ", screen);
		Assert.Contains("水あそび", screen);
		Assert.Contains("1/ 1", screen);
		// The highlighted preset is previewed through PRGameManager, so its blocks can be read
		// directly. The first preset has START at (0,0,1), and moving down previews one with a red
		// switch at (1,0,1).
		Assert.Equal(Id.START, PRGameManager.Instance.GetBlockId(0, 0, 1));
		game.Do("DownArrow", "wait 2");
		Assert.Equal(Id.RED_SWITCH_OFF, PRGameManager.Instance.GetBlockId(1, 0, 1));
		game.Do("RightArrow", "wait 2");
		// With a single page, shown as 1/ 1, RightArrow has nowhere to go and PageNum stays 0.
		Assert.Equal(0, Session.Get<int>(Object.FindObjectOfType<StageSelectManager>(), "PageNum"));

		// S switches to the World list, empty here with no stages to list, and A switches back to
		// the challenges.
		game.Do("S", "wait 10");
		screen = game.Screen();
		Assert.Contains("みんなのステージ", screen);
		Assert.Contains("ステージが見つかりませんでした", screen);
		game.Do("A", "wait 10");
		Assert.Contains("チャレンジ", game.Screen());

		// Back from an empty World list the selection starts at the top again.
		game.Do("Z", "wait 60");
		screen = game.Screen();
		Assert.Equal("[main]", screen[0]);
		Assert.Contains("はじめの一歩", screen);
	}

	[Fact]
	public void PutModeMovesPlacesWarnsTakesBackAndTurns()
	{
		var game = OpenList().Do("Z", "wait 60");
		PRGameManager manager = PRGameManager.Instance;
		Assert.Contains("[24]移動 [16]配置 [17]戻す [19]ズーム [20][21]ブロック切替 [22][23]回転", game.Screen());

		// One step right and Z place the first plate, an ARROW_TR, at (3,2,1). X then takes it
		// back, emptying the cell and returning the plate, so the list again holds one entry.
		game.Do("RightArrow", "Z");
		Assert.Equal(Id.ARROW_TR, manager.GetBlockId(3, 2, 1));
		Assert.Contains("[18]開始", game.Screen());
		game.Do("X");
		Assert.Equal(Id.NONE, manager.GetBlockId(3, 2, 1));
		Assert.Single(Stages.Plates(manager));

		// The cursor ends on a column the game refuses, so the warning shows and Z leaves the
		// plate list unchanged.
		game.Do("LeftArrow", "LeftArrow", "LeftArrow", "DownArrow", "DownArrow", "wait 10");
		Assert.Contains("ここには設置出来ません", game.Screen());
		game.Do("Z");
		Assert.Single(Stages.Plates(manager));

		// X with nothing left to take back asks about leaving for stage select. The second X
		// dismisses it, as the checks after it still use the same manager.
		game.Do("X", "wait 20");
		Assert.Contains("ステージ選択画面に戻りますか？", game.Screen());
		game.Do("X", "wait 20");

		// W turns the stage by 90 degrees. After the turn, RightArrow moves the cursor along y
		// instead of x.
		game.Do("W", "wait 40", "UpArrow");
		Assert.Equal(90, System.Convert.ToInt32(Session.Get(manager, "Direction")));
		Assert.Equal(new Vector3(0, 0, 0), Session.Get<Vector3>(manager, "CursorPos"));
		game.Do("RightArrow");
		Assert.Equal(new Vector3(0, 1, 0), Session.Get<Vector3>(manager, "CursorPos"));

		// Zoom is kept as a boxed object, so the check only needs V to change it, whatever its
		// type.
		object zoom = Session.Get(manager, "Zoom");
		game.Do("V");
		Assert.NotEqual(zoom, Session.Get(manager, "Zoom"));
	}

	[Fact]
	public void RunWalksToTheGoalSavesTheResultUnlocksABlockAndShowsTheStars()
	{
		// Opens the first preset, moves the cursor and places the arrow, then C starts the run.
		// After 90 frames the player has left its start at (0,0,1).
		var game = OpenList().Do("Z", "wait 60", "RightArrow", "RightArrow", "DownArrow", "DownArrow", "Z", "C", "wait 90");
		PRPlayer player = Session.Get<PRPlayer>(PRGameManager.Instance, "Player");
		Assert.NotEqual(new Vector3(0, 0, 1), player.PositionInStage);

		// X restarts with the placed arrow back on the stage.
		game.Do("X", "wait 70");
		// The restart puts the arrow back at (4,0,1) and leaves the plate list empty, since that
		// plate stays used.
		Assert.Equal(Id.ARROW_TR, PRGameManager.Instance.GetBlockId(4, 0, 1));
		Assert.Empty(Stages.Plates(PRGameManager.Instance));

		game.Do("C");
		// Holding C for a frame after starting makes the player move at speed 4.
		Engine.HoldKey(KeyCode.C);
		Engine.Frame();
		Assert.Equal(4.0f, Session.Get<float>(Session.Get<PRPlayer>(PRGameManager.Instance, "Player"), "Speed"));
		game.Do("C 300");
		// RunUntil advances up to 900 frames waiting for the unlock message that follows the
		// clear.
		Assert.True(TestGame.RunUntil(() => game.Screen().Contains("ステージエディットで 新しいブロックが使えるようになりました！ [51]"), 900));
		// The result is saved under the preset's name: one play, cleared, three stars, and TILE_01
		// joins the unlocked blocks.
		SaveData.StageResult result = SaveData.GetContent().GetStageResult("はじめの一歩");
		Assert.True(result.clear);
		Assert.Equal(1, result.play);
		Assert.Equal(3, result.star);
		Assert.Contains((int)Id.TILE_01, SaveData.GetContent().unlockBlock);

		game.Do("Z", "wait 60");
		string[] screen = game.Screen();
		Assert.Equal("[stage_select]", screen[0]);
		// Back on the list, the third screen line shows the star earned for that preset.
		Assert.Equal("★", screen[2]);
	}
}
