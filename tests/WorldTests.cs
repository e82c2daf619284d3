/*
 * Plays the World flow against a StageServer started per test. It covers clearing one's own stage
 * in test play to upload it, a refused or failed upload, and browsing the World list. It also
 * covers sending plays and ratings after clearing another player's stage. Stages are built with
 * the Stages helpers and either written into the edit list's stage0000.dat through EditTests or
 * posted to the server through WWWManager.Instance. Session.Ready(server.Url) points the game at
 * that server, and results are checked on screen and by listing the server again.
 */
using System.Collections.Generic;
using System.IO;
using BrameVex;
using UnityEngine;
using Xunit;
using Id = PRGameManager.eBlockId;

/// <summary>World stages and upload against the stage service stand-in, run on a free port.</summary>
public class WorldTests
{
	static Stage Uploadable()
	{
		// A 9 by 9 floor with START, three STARs in a row and GOAL along y = 0, facing BR, so
		// walking straight collects every star. It has one TILE_00 plate.
		Stage stage = Stages.Flat(9, Id.TILE_00).Put(0, 0, 1, Id.START).Put(1, 0, 1, Id.STAR).Put(2, 0, 1, Id.STAR).Put(3, 0, 1, Id.STAR).Put(4, 0, 1, Id.GOAL);
		stage.name = "みんなの";
		stage.playerDirection = (int)PRPlayer.eDirection.BR;
		return stage;
	}

	/// <summary>Test-plays stage0000.dat from the edit list and clears it with every star.</summary>
	static Session ClearInTestPlay(StageServer server)
	{
		var game = Session.Ready(server.Url).Do("DownArrow", "Z", "wait 60");
		// The file is written once the edit list is open. The key run after it goes through to
		// test play of that stage and starts it.
		EditTests.SaveFile(game, "stage0000.dat", Uploadable());
		game.Do("X", "wait 60", "Z", "wait 60", "Z", "wait 60", "C", "wait 20", "Z", "wait 60");
		// Putting the plate at (5,5) and running 300 frames reaches the goal with all three stars,
		// which brings up the upload question.
		game.PutAt(5, 5);
		game.Do("C", "wait 300");
		Assert.Contains("このステージを投稿しますか？ 一度投稿すると修正出来ません", game.Screen());
		return game;
	}

	/// <summary>
	/// Reads the server's first 14 stages in the given order through the game's own client.
	/// </summary>
	static List<WWWManager.StageItem> Listed(WWWManager.eType type = WWWManager.eType.NEW)
	{
		List<WWWManager.StageItem> got = null;
		WWWManager.Instance.GetStageData(list => got = list, 0, type, 14);
		Assert.True(TestGame.RunUntil(() => got != null));
		return got;
	}

	/// <summary>Another player's upload, through the game's own client.</summary>
	static void Upload(Stage stage)
	{
		bool? done = null;
		WWWManager.Instance.PostStageData(stage, ok => done = ok);
		Assert.True(TestGame.RunUntil(() => done != null));
		Assert.True(done.Value);
	}

	static bool Uploaded(Session game)
	{
		// Reads isUpload from the file on disk rather than memory, so it shows what was actually
		// saved.
		return EditTests.ReadFile(game, "stage0000.dat").isUpload;
	}

	[Fact]
	public void AThreeStarClearUploadsTheStageAndTheEditListMarksIt()
	{
		using (StageServer server = StageServer.Start())
		{
			// Z answers yes to the upload. The edit list then marks the stage as posted, and the
			// server lists exactly this one stage.
			var game = ClearInTestPlay(server).Do("Z", "wait 30");
			Assert.Contains("ステージを投稿しました", game.Screen());
			game.Do("Z", "wait 60");
			string[] screen = game.Screen();
			Assert.Equal("[edit_select]", screen[0]);
			Assert.Contains("投稿済", screen);
			Assert.True(Uploaded(game));
			List<WWWManager.StageItem> listed = Listed();
			Assert.Single(listed);
			Assert.Equal("みんなの", JsonUtility.FromJson<Stage>(listed[0].data).name);
		}
	}

	[Fact]
	public void ARefusedOrFailedUploadReturnsToTheEditorAndKeepsTheStageUnuploaded()
	{
		using (StageServer server = StageServer.Start())
		{
			// RightArrow picks no, which goes back to the editor, recognised by its key help line.
			var game = ClearInTestPlay(server).Do("RightArrow", "Z", "wait 60");
			Assert.Contains("[24]移動 [16]配置 [17]消す [18]メニュー [19]ズーム [20]ブロック選択 [21]向き [22][23]回転", game.Screen());

			// With the server gone, the run goes back into test play, clears again and says yes,
			// so the upload fails.
			server.Dispose();
			game.Do("C", "wait 20", "Z", "wait 60");
			game.PutAt(5, 5);
			game.Do("C", "wait 300", "Z", "wait 30");
			Assert.Contains("投稿に失敗しました 再送信しますか？", game.Screen());
			// Z asks to send again, which fails the same way while the server is down. RightArrow
			// and Z then give up, back in the editor with the file still not uploaded.
			game.Do("Z", "wait 30");
			Assert.Contains("投稿に失敗しました 再送信しますか？", game.Screen());
			game.Do("RightArrow", "Z", "wait 60");
			Assert.Contains("[24]移動 [16]配置 [17]消す [18]メニュー [19]ズーム [20]ブロック選択 [21]向き [22][23]回転", game.Screen());
			Assert.False(Uploaded(game));
		}
	}

	[Fact]
	public void AnUploadedStageInTheEditListOffersATestPlayInsteadOfEditing()
	{
		var game = Session.Ready().Do("DownArrow", "Z", "wait 60");
		Stage stage = Uploadable();
		stage.isUpload = true;
		EditTests.SaveFile(game, "stage0000.dat", stage);
		game.Do("X", "wait 60", "Z", "wait 60", "Z", "wait 20");
		// An uploaded stage asks this instead of opening the editor. Declining stays in the edit
		// list, while accepting opens test play with the put-mode key help.
		Assert.Contains("このステージは投稿済のため編集出来ません テストプレイしますか？", game.Screen());
		game.Do("RightArrow", "Z", "wait 60");
		Assert.Equal("[edit_select]", game.Screen()[0]);
		game.Do("Z", "wait 20", "Z", "wait 60");
		string[] screen = game.Screen();
		Assert.Equal("[main]", screen[0]);
		Assert.Contains("[24]移動 [16]配置 [17]戻す [19]ズーム [20][21]ブロック切替 [22][23]回転", screen);
	}

	static Stage Other(string name, string owner = "other")
	{
		// A 5 by 5 floor with three stars along y = 0, the goal at the far corner (4,4) and an
		// ARROW_TR plate. The owner shows as the name plus さん, while ownerID keeps the bare value.
		Stage stage = Stages.Flat(5, Id.ARROW_TR).Put(0, 0, 1, Id.START).Put(1, 0, 1, Id.STAR).Put(2, 0, 1, Id.STAR).Put(3, 0, 1, Id.STAR).Put(4, 4, 1, Id.GOAL);
		stage.name = name;
		stage.owner = owner + "さん";
		stage.ownerID = owner;
		stage.playerDirection = (int)PRPlayer.eDirection.BR;
		return stage;
	}

	[Fact]
	public void WorldListsTheServiceStagesNewestFirstAtMostFiveWithInfoSearchAndNoPaging()
	{
		using (StageServer server = StageServer.Start())
		{
			var game = Session.Ready(server.Url);
			// Six uploads, but at most five are listed: newest first gives w5 down to w1 and
			// leaves out w0. The info line shows the order, owner and rating count of the
			// highlighted stage.
			for (int i = 0; i < 6; i++) Upload(Other("w" + i));
			game.Do("Z", "wait 60", "S", "wait 30");
			string[] screen = game.Screen();
			Assert.Contains("みんなのステージ", screen);
			Assert.Contains("w5", screen);
			Assert.Contains("w1", screen);
			Assert.DoesNotContain("w0", screen);
			Assert.Contains("体験版では ５ステージまでしか 検索できません", screen);
			Assert.Contains("【検索条件】 新しい順   【ステージを作った人】 otherさん   【そーなのかー】 0", screen);

			game.Do("RightArrow", "wait 5");
			// The page shows 1 of an unknown total, since the list offers no paging.
			Assert.Contains("1/ ?", game.Screen());

			// C opens the search order, and DownArrow and Z choose oldest first, which brings in
			// w0 and drops w5.
			game.Do("C", "wait 20", "DownArrow", "Z", "wait 30");
			screen = game.Screen();
			Assert.Contains("w0", screen);
			Assert.DoesNotContain("w5", screen);
			Assert.Contains("【検索条件】 古い順   【ステージを作った人】 otherさん   【そーなのかー】 0", screen);
		}
	}

	[Fact]
	public void AStageFromANewerVersionAsksForTheDownloadInsteadOfPlaying()
	{
		using (StageServer server = StageServer.Start())
		{
			var game = Session.Ready(server.Url);
			Stage newer = Other("newer");
			// A version above this build's makes the game offer the download instead of playing;
			// after Z the game is on stage select.
			newer.version = 2.0f;
			Upload(newer);
			game.Do("Z", "wait 60", "S", "wait 30", "Z", "wait 20");
			Assert.Contains("このステージは新しいバージョンで作成されています プレイするために新しいバージョンの体験版をDLしますか？", game.Screen());
			game.Do("Z", "wait 20");
			Assert.Equal("[stage_select]", game.Screen()[0]);
		}
	}

	static Session ClearWorldStage(Session game)
	{
		// Opens the highlighted stage, places the arrow two right and two down, starts with C and
		// holds C for 200 frames.
		game.Do("Z", "wait 60", "RightArrow", "RightArrow", "DownArrow", "DownArrow", "Z", "C", "C 200");
		// A clear that asks nothing goes straight back to the list.
		Assert.True(TestGame.RunUntil(() => Engine.SceneName == "stage_select" || Session.Get(PRGameManager.Instance, "State").ToString() == "CLEAR", 600));
		// The 20 frames let the question or the list settle before the caller reads the screen.
		return game.Do("wait 20");
	}

	[Fact]
	public void ClearingAnotherPlayersStageSendsAPlayAndARatingOnce()
	{
		using (StageServer server = StageServer.Start())
		{
			var game = Session.Ready(server.Url);
			Upload(Other("rate me"));
			game.Do("Z", "wait 60", "S", "wait 30");
			ClearWorldStage(game);
			// Z sends the rating. The info line then counts one, and the local result keeps good
			// and three stars under the stage's uid.
			Assert.Contains("【そーなのかー】を送りますか？", game.Screen());
			game.Do("Z", "wait 60");
			Assert.Equal("[stage_select]", game.Screen()[0]);
			game.Do("wait 30");
			Assert.Contains("【検索条件】 新しい順   【ステージを作った人】 otherさん   【そーなのかー】 1", game.Screen());
			string uid = Listed()[0].uid;
			Assert.True(SaveData.GetContent().GetStageResult(uid).good);
			Assert.Equal(3, SaveData.GetContent().GetStageResult(uid).star);

			// A second clear of the same stage asks nothing and leaves the server at one play and
			// one rating. Neither is sent again.
			ClearWorldStage(game);
			Assert.DoesNotContain("【そーなのかー】を送りますか？", game.Screen());
			game.Do("wait 60");
			Assert.Equal("[stage_select]", game.Screen()[0]);
			WWWManager.StageItem item = Listed()[0];
			Assert.Equal(1, item.play);
			Assert.Equal(1, item.good);
		}
	}

	[Fact]
	public void NoSendsAPlayOnlyAndOnesOwnStageAsksNothing()
	{
		using (StageServer server = StageServer.Start())
		{
			var game = Session.Ready(server.Url);
			// The first stage carries the player's own owner id; uploaded first, it sits below the
			// other in the newest-first list.
			Upload(Other("mine", SaveData.GetContent().ownerId));
			Upload(Other("theirs"));
			game.Do("Z", "wait 60", "S", "wait 30");
			ClearWorldStage(game);
			// RightArrow and Z answer no, so the server shows one play and no rating for the other
			// stage.
			game.Do("RightArrow", "Z", "wait 60", "wait 30");
			WWWManager.StageItem theirs = Listed()[0];
			Assert.Equal(1, theirs.play);
			Assert.Equal(0, theirs.good);

			// DownArrow moves to the player's own stage. Clearing it asks nothing and sends
			// nothing, so it keeps zero plays and zero ratings.
			game.Do("DownArrow", "wait 5");
			ClearWorldStage(game);
			Assert.DoesNotContain("【そーなのかー】を送りますか？", game.Screen());
			game.Do("wait 60");
			WWWManager.StageItem mine = Listed(WWWManager.eType.OLD)[0];
			Assert.Equal(0, mine.play);
			Assert.Equal(0, mine.good);
		}
	}
}
