/*
 * Builds stages with Stages.Flat(size, plates...), which lays a TILE_00 floor on layer 0, and with
 * Put(x, y, layer, id). Each stage is played through Session.Play, then the grid, the plates and
 * the player are checked. Some steps call PRGameManager's switch handlers directly and read
 * private fields such as Player and State through Session.Get.
 */
using UnityEngine;
using Xunit;
using Id = PRGameManager.eBlockId;

/// <summary>The rules play rests on, each on a stage made for it.</summary>
public class StageRuleTests
{
	[Fact]
	public void PlacementIsRefusedOnTheTopLayerOnAFilledCellAndUnderMagma()
	{
		var game = Session.Ready();
		var stage = Stages.Flat(5, Id.TILE_01, Id.TILE_01, Id.TILE_01, Id.TILE_01).Put(2, 2, 1, Id.STAR);
		for (int z = 1; z < 9; z++) stage.Put(1, 1, z, Id.TILE_00);
		PRGameManager manager = game.Play(stage);
		// (1,1) is filled from layer 1 to 8 and (2,2) holds a STAR, so both puts are refused and
		// all four plates remain. The free cell (3,3) then takes the first plate, TILE_01, on
		// layer 1.
		game.PutAt(1, 1);
		game.PutAt(2, 2);
		Assert.Equal(4, Stages.Plates(manager).Count);
		game.PutAt(3, 3);
		Assert.Equal(Id.TILE_01, manager.GetBlockId(3, 3, 1));

		stage = Stages.Flat(5, Id.TILE_01);
		stage.waterType = (int)PRGameManager.eWaterType.MAGMA;
		stage.waterHeight = 3;
		// With magma at height 3, a plate at (3,3) would lie on layer 1 and is refused. On the two
		// tiles at (0,0) it lands on layer 3 and is kept, so layer 3 does not count as under a
		// height of 3.
		manager = game.Play(stage.Put(0, 0, 1, Id.TILE_00).Put(0, 0, 2, Id.TILE_00));
		game.PutAt(3, 3);
		Assert.Equal(Id.NONE, manager.GetBlockId(3, 3, 1));
		game.PutAt(0, 0);
		Assert.Equal(Id.TILE_01, manager.GetBlockId(0, 0, 3));
	}

	[Fact]
	public void HeightAndMovabilitySkipSpritesAndCountRaisedElevators()
	{
		var game = Session.Ready();
		PRGameManager manager = game.Play(Stages.Flat(5)
			.Put(1, 1, 1, Id.OBSTACLE_00)
			.Put(2, 2, 1, Id.STAR)
			.Put(3, 3, 1, Id.RED_ELEVATOR_UP));
		Assert.Equal(0, manager.GetHeight(1, 1));
		// OBSTACLE_00 adds to the height only when the extra flag is true, yet it blocks movement
		// even at layer 5.
		Assert.Equal(1, manager.GetHeight(1, 1, true));
		Assert.False(manager.IsMovable(1, 1, 5));
		Assert.Equal(0, manager.GetHeight(2, 2));
		Assert.True(manager.IsMovable(2, 2, 1));
		// The raised elevator at (3,3,1) counts two layers high, so layer 3 is the first free one.
		// x = 5 is one past the last column of a size-5 map.
		Assert.Equal(2, manager.GetHeight(3, 3));
		Assert.False(manager.IsMovable(3, 3, 2));
		Assert.True(manager.IsMovable(3, 3, 3));
		Assert.False(manager.IsMovable(5, 0, 1));
	}

	/// <summary>
	/// Returns the private Player field after the given frames; it is null once the player has been
	/// removed, as in the bomb test.
	/// </summary>
	static PRPlayer Run(Session game, BrameVex.Stage stage, int frames)
	{
		PRGameManager manager = game.Play(stage);
		game.Do("C", "wait " + frames);
		return Session.Get<PRPlayer>(manager, "Player");
	}

	[Fact]
	public void PlayerTurnsBackAtAWallAndGivesUpWhenBothWaysAreBlocked()
	{
		var game = Session.Ready();
		var stage = Stages.Flat(5).Put(0, 2, 1, Id.START);
		stage.playerDirection = (int)PRPlayer.eDirection.TL;
		PRPlayer player = Run(game, stage, 30);
		Assert.Equal(PRPlayer.eDirection.BR, player.GetDirection());
		Assert.Equal(new Vector3(1, 2, 1), player.PositionInStage);

		stage = Stages.Flat(5).Put(2, 2, 1, Id.START).Put(1, 2, 1, Id.TILE_00).Put(1, 2, 2, Id.TILE_00).Put(3, 2, 1, Id.TILE_00).Put(3, 2, 2, Id.TILE_00);
		stage.playerDirection = (int)PRPlayer.eDirection.BR;
		player = Run(game, stage, 30);
		// Two-block walls at x = 1 and x = 3 hold the player at (2,2). State is compared by name
		// through ToString.
		Assert.Equal("GIVE_UP", Session.Get(player, "State").ToString());
		Assert.Equal(new Vector3(2, 2, 1), player.PositionInStage);
	}

	[Fact]
	public void PlayerSwimsAcrossWaterAndDrownsInMagma()
	{
		var game = Session.Ready();
		var stage = Stages.Flat(5).Put(0, 2, 1, Id.TILE_00).Put(0, 2, 2, Id.START);
		stage.playerDirection = (int)PRPlayer.eDirection.BR;
		stage.waterHeight = 2;
		// The player goes down from the block at x = 0 into water of height 2 and is swimming at
		// (2,2,1). On the same stage with MAGMA it ends at (1,2,1) in DROWN.
		PRPlayer player = Run(game, stage, 100);
		Assert.Equal("SWIM", Session.Get(player, "State").ToString());
		Assert.Equal(new Vector3(2, 2, 1), player.PositionInStage);

		stage.waterType = (int)PRGameManager.eWaterType.MAGMA;
		player = Run(game, stage, 100);
		Assert.Equal("DROWN", Session.Get(player, "State").ToString());
		Assert.Equal(new Vector3(1, 2, 1), player.PositionInStage);
	}

	[Fact]
	public void RedSwitchTurnsRedArrowsAndElevatorsOnly()
	{
		var game = Session.Ready();
		PRGameManager manager = game.Play(Stages.Flat(5)
			.Put(0, 0, 1, Id.RED_SWITCH_OFF)
			.Put(1, 1, 1, Id.RED_ARROW_BL)
			.Put(2, 2, 1, Id.RED_ELEVATOR_DOWN)
			.Put(3, 3, 1, Id.YELLOW_ARROW_BL)
			.Put(4, 4, 1, Id.YELLOW_ELEVATOR_DOWN));
		// Called with the switch's cell instead of stepping on it. Red arrows and elevators flip,
		// BL to TR and DOWN to UP; a raised elevator fills the layer above with ELEVATOR_DUMMY.
		manager.OnRedSwitch(new Vector3(0, 0, 1));
		Assert.Equal(Id.RED_SWITCH_ON, manager.GetBlockId(0, 0, 1));
		Assert.Equal(Id.RED_ARROW_TR, manager.GetBlockId(1, 1, 1));
		Assert.Equal(Id.RED_ELEVATOR_UP, manager.GetBlockId(2, 2, 1));
		Assert.Equal(Id.ELEVATOR_DUMMY, manager.GetBlockId(2, 2, 2));
		Assert.Equal(Id.YELLOW_ARROW_BL, manager.GetBlockId(3, 3, 1));
		Assert.Equal(Id.YELLOW_ELEVATOR_DOWN, manager.GetBlockId(4, 4, 1));

		manager.OnRedSwitch(new Vector3(0, 0, 1));
		Assert.Equal(Id.RED_ELEVATOR_DOWN, manager.GetBlockId(2, 2, 1));
		Assert.Equal(Id.NONE, manager.GetBlockId(2, 2, 2));
	}

	[Fact]
	public void BombChainSpreadsThroughItsOwnColourOnly()
	{
		var game = Session.Ready();
		PRGameManager manager = game.Play(Stages.Flat(6)
			.Put(0, 0, 1, Id.RED_BOMB)
			.Put(1, 0, 1, Id.RED_BOMB)
			.Put(2, 0, 1, Id.YELLOW_BOMB)
			.Put(3, 0, 1, Id.YELLOW_BOMB)
			.Put(5, 5, 1, Id.RED_SWITCH_OFF));
		manager.OnRedSwitch(new Vector3(5, 5, 1));
		// Both red bombs go off and clear the yellow bomb beside them at (2,0). That bomb does not
		// go off in turn, so (3,0) keeps its YELLOW_BOMB, and the floor under (0,0) survives.
		Assert.Equal(Id.NONE, manager.GetBlockId(0, 0, 1));
		Assert.Equal(Id.NONE, manager.GetBlockId(1, 0, 1));
		Assert.Equal(Id.NONE, manager.GetBlockId(2, 0, 1));
		Assert.Equal(Id.YELLOW_BOMB, manager.GetBlockId(3, 0, 1));
		Assert.Equal(Id.TILE_00, manager.GetBlockId(0, 0, 0));

		// A blast beside the walking player removes it; the player zoom then holds still.
		var stage = Stages.Flat(5).Put(0, 2, 1, Id.START).Put(1, 2, 0, Id.RED_SWITCH_OFF).Put(1, 3, 1, Id.RED_BOMB);
		stage.playerDirection = (int)PRPlayer.eDirection.BR;
		int errors = Engine.Exceptions;
		// The switch lies in the floor at (1,2,0), the first cell walked onto, and the bomb beside
		// it at (1,3,1) removes the player. The exception count checks that the frames after that
		// throw nothing.
		Assert.Null(Run(game, stage, 120));
		Assert.Equal(Id.RED_SWITCH_ON, PRGameManager.Instance.GetBlockId(1, 2, 0));
		Assert.Equal(errors, Engine.Exceptions);
	}

	[Fact]
	public void WaterSwitchesRaiseAndLowerTheWater()
	{
		var game = Session.Ready();
		var stage = Stages.Flat(5).Put(0, 0, 1, Id.WATER_UP_SWITCH_OFF).Put(1, 1, 1, Id.WATER_DOWN_SWITCH_OFF);
		stage.waterHeight = 3;
		PRGameManager manager = game.Play(stage);
		manager.OnWataerUpSwitch(new Vector3(0, 0, 1));
		Assert.Equal(4, manager.GetWaterHeight());
		Assert.Equal(Id.WATER_UP_SWITCH_ON, manager.GetBlockId(0, 0, 1));
		manager.OnWataerDownSwitch(new Vector3(1, 1, 1));
		manager.OnWataerDownSwitch(new Vector3(1, 1, 1));
		// Each call moves the water by one: 3 up to 4, then two calls on the same down switch give
		// 2.
		Assert.Equal(2, manager.GetWaterHeight());
	}

	[Fact]
	public void PlateSwitchingPlacesTheSelectedOneAndUndoPutsItBackInItsPlace()
	{
		var game = Session.Ready();
		PRGameManager manager = game.Play(Stages.Flat(5, Id.TILE_01, Id.TILE_02, Id.TILE_03));
		game.Do("S");
		game.PutAt(1, 1);
		Assert.Equal(Id.TILE_02, manager.GetBlockId(1, 1, 1));
		Assert.Equal(new[] { Id.TILE_01, Id.TILE_03 }, Stages.Plates(manager));
		game.Do("A");
		game.PutAt(2, 2);
		Assert.Equal(Id.TILE_01, manager.GetBlockId(2, 2, 1));

		// Undo takes the block under the cursor, else the last one placed.
		TestGame.SetField(manager, "CursorPos", new Vector3(1, 1, 1));
		game.Do("X");
		Assert.Equal(Id.NONE, manager.GetBlockId(1, 1, 1));
		Assert.Equal(new[] { Id.TILE_02, Id.TILE_03 }, Stages.Plates(manager));
		TestGame.SetField(manager, "CursorPos", new Vector3(4, 4, 0));
		// Undo on (1,1) returns TILE_02 to its place before TILE_03. On the floor cell (4,4,0),
		// where nothing was placed, undo takes back TILE_01 from (2,2), restoring the first plate
		// order.
		game.Do("X");
		Assert.Equal(new[] { Id.TILE_01, Id.TILE_02, Id.TILE_03 }, Stages.Plates(manager));
	}

	[Fact]
	public void ResultsCountEveryClearAndTheUnlockOnlyOnce()
	{
		var game = Session.Ready();
		var stage = Stages.Flat(5).Put(0, 0, 1, Id.START).Put(1, 0, 1, Id.STAR).Put(2, 0, 1, Id.GOAL);
		stage.playerDirection = (int)PRPlayer.eDirection.BR;
		MainManager.Instance.UnlockID = Id.RED_BOMB;
		Run(game, stage, 200);
		Assert.Contains("ステージエディットで 新しいブロックが使えるようになりました！ [18]", game.Screen());
		game.Do("Z", "wait 60");
		Run(game, stage, 200);
		Assert.Equal("[stage_select]", game.Screen()[0]);
		SaveData.StageResult result = SaveData.GetContent().GetStageResult("test");
		// Results are read under "test". Two clears give play 2 and star 1 for the single STAR,
		// and RED_BOMB is in unlockBlock only once.
		Assert.Equal(2, result.play);
		Assert.Equal(1, result.star);
		Assert.Single(SaveData.GetContent().unlockBlock, id => id == (int)Id.RED_BOMB);
	}
}
