/*
 * Drives the stage editor through a Session and checks the grid with GetBlockId(x, y, layer),
 * where layer 0 is the floor and stacked blocks go higher. OpenEditor reaches a fresh size-9
 * stage, Choose picks a palette entry and PutAt places it. Some steps set the private CursorPos or
 * call the manager directly.
 */
using BrameVex;
using UnityEngine;
using Xunit;
using Id = PRGameManager.eBlockId;

/// <summary>The rules the editor rests on.</summary>
public class EditRuleTests
{
	static PRGameManager OpenEditor(Session game)
	{
		game.Do("DownArrow", "Z", "wait 60", "Z", "wait 60");
		return PRGameManager.Instance;
	}

	/// <summary>Chooses a palette entry: 0 START, 1 GOAL, 2 STAR, 3 ARROW_BL, 4 TILE_00.</summary>
	static void Choose(Session game, int steps)
	{
		// The steps count from the entry already chosen. With START current, Choose(game, 1) gives
		// GOAL and the next Choose(game, 1) gives STAR; on a fresh editor, 4 steps give TILE_00.
		game.Do("A", "wait 20");
		for (int i = 0; i < steps; i++) game.Do("RightArrow");
		game.Do("Z", "wait 20");
	}

	[Fact]
	public void OneStartAndOneGoalAndAFourthStarRemovesTheOldest()
	{
		var game = Session.Ready();
		PRGameManager manager = OpenEditor(game);
		game.PutAt(0, 0);
		game.PutAt(1, 1);
		Assert.Equal(Id.NONE, manager.GetBlockId(0, 0, 1));
		Assert.Equal(Id.START, manager.GetBlockId(1, 1, 1));
		Choose(game, 1);
		game.PutAt(2, 2);
		game.PutAt(3, 3);
		Assert.Equal(Id.NONE, manager.GetBlockId(2, 2, 1));
		Assert.Equal(Id.GOAL, manager.GetBlockId(3, 3, 1));
		Choose(game, 1);
		// Four STARs at x = 4 to 7 keep only the three newest, so (4,0) is cleared.
		for (int x = 4; x < 8; x++) game.PutAt(x, 0);
		Assert.Equal(Id.NONE, manager.GetBlockId(4, 0, 1));
		Assert.Equal(Id.STAR, manager.GetBlockId(5, 0, 1));
		Assert.Equal(Id.STAR, manager.GetBlockId(7, 0, 1));
		Assert.True(manager.IsPlayableStar());
	}

	[Fact]
	public void HoldingZWhileMovingPaintsButMovingAloneDoesNot()
	{
		var game = Session.Ready();
		PRGameManager manager = OpenEditor(game);
		Choose(game, 4);
		game.Do("axis Horizontal 1", "Z 10", "axis Horizontal 0");
		Assert.Equal(Id.TILE_00, manager.GetBlockId(4, 4, 1));
		Assert.Equal(Id.TILE_00, manager.GetBlockId(5, 4, 1));
		game.Do("UpArrow", "UpArrow", "Z");
		Assert.Equal(Id.NONE, manager.GetBlockId(5, 5, 1));
		Assert.Equal(Id.TILE_00, manager.GetBlockId(5, 6, 1));
	}

	[Fact]
	public void LongZFillsTheLevelAndLongXClearsTheConnectedLayer()
	{
		var game = Session.Ready();
		PRGameManager manager = OpenEditor(game);
		game.PutAt(0, 0);
		Choose(game, 4);
		game.Do("Z 80", "wait 30");
		Assert.Equal(Id.TILE_00, manager.GetBlockId(8, 8, 1));
		Assert.Equal(Id.TILE_00, manager.GetBlockId(1, 0, 1));
		Assert.Equal(Id.START, manager.GetBlockId(0, 0, 1));

		game.PutAt(8, 8);
		Assert.Equal(Id.TILE_00, manager.GetBlockId(8, 8, 2));
		// Set by reflection so that the long X starts from (4,4) on layer 1. It empties (4,4) and
		// (0,1) but leaves the tile at (8,8), which has another stacked on it, as well as START
		// and the floor.
		TestGame.SetField(manager, "CursorPos", new Vector3(4, 4, 1));
		game.Do("X 80", "wait 30");
		Assert.Equal(Id.NONE, manager.GetBlockId(4, 4, 1));
		Assert.Equal(Id.NONE, manager.GetBlockId(0, 1, 1));
		Assert.Equal(Id.TILE_00, manager.GetBlockId(8, 8, 1));
		Assert.Equal(Id.START, manager.GetBlockId(0, 0, 1));
		Assert.Equal(Id.TILE_00, manager.GetBlockId(4, 4, 0));
	}

	[Fact]
	public void MapSizeKeepsTheCentreAndBringsCutBlocksBack()
	{
		var game = Session.Ready();
		PRGameManager manager = OpenEditor(game);
		game.PutAt(4, 4);
		Choose(game, 4);
		game.PutAt(0, 0);
		// Shrinking from 9 to 5 drops (9 - 5) / 2 = 2 cells on each side, so START moves from
		// (4,4) to (2,2) and (0,0) falls outside.
		manager.SetMapSize(5);
		Assert.Equal(5, manager.GetMapSize());
		Assert.Equal(Id.START, manager.GetBlockId(2, 2, 1));
		// Growing back restores the cut tile at (0,0), so cells outside the smaller map are kept.
		manager.SetMapSize(9);
		Assert.Equal(Id.START, manager.GetBlockId(4, 4, 1));
		Assert.Equal(Id.TILE_00, manager.GetBlockId(0, 0, 1));
	}

	[Fact]
	public void TheStageFileReadsBackAsItWasSaved()
	{
		var game = Session.Ready();
		PRGameManager manager = OpenEditor(game);
		game.PutAt(4, 4);
		manager.SetWaterType(PRGameManager.eWaterType.MAGMA);
		manager.SetWaterHeight(4);
		manager.AddBlockPlate(Id.ARROW_BL);
		manager.Save();
		string saved = JsonUtility.ToJson(Session.Get<Stage>(manager, "Data"));
		Assert.Equal(saved, JsonUtility.ToJson(manager.Load("stage0000.dat")));
		// Both sides come from the same serializer, so these literal checks are what make sure the
		// water height and the plates are written at all.
		Assert.Contains("\"waterHeight\":4", saved);
		Assert.Contains("\"putBlocks\":[50,12]", saved);
	}
}
