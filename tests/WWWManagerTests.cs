/*
 * Exercises WWWManager against a StageServer with no scene loaded. A component is added to a bare
 * GameObject and pointed at the server through its private ServerURL. Calls answer through
 * callbacks, so each helper stores the callback's value in a local and lets RunUntil advance
 * frames until it arrives.
 */
using System.Collections.Generic;
using System.Linq;
using BrameVex;
using UnityEngine;
using Xunit;

public class WWWManagerTests
{
	static WWWManager Manager(string url)
	{
		WWWManager manager = new GameObject("WWWManager").AddComponent<WWWManager>();
		TestGame.SetField(manager, "ServerURL", url);
		return manager;
	}

	static bool Post(WWWManager manager, string name)
	{
		// result stays null until the callback runs, which tells "no answer yet" apart from false.
		bool? result = null;
		manager.PostStageData(new Stage { name = name }, ok => result = ok);
		Assert.True(TestGame.RunUntil(() => result != null));
		return result.Value;
	}

	static List<WWWManager.StageItem> List(WWWManager manager, int offset, WWWManager.eType type, int num)
	{
		List<WWWManager.StageItem> got = null;
		manager.GetStageData(list => got = list, offset, type, num);
		Assert.True(TestGame.RunUntil(() => got != null));
		return got;
	}

	static string[] Names(List<WWWManager.StageItem> list)
	{
		// Each item's data is a stage in JSON; only its name is read for the order checks.
		return list.Select(item => JsonUtility.FromJson<Stage>(item.data).name).ToArray();
	}

	[Fact]
	public void UploadedStagesListInEachOrderAndTakePlaysAndRatings()
	{
		TestGame.Fresh();
		using (StageServer server = StageServer.Start())
		{
			WWWManager manager = Manager(server.Url);
			Assert.True(Post(manager, "first"));
			Assert.True(Post(manager, "second"));

			// NEW lists newest first and OLD oldest first. Offset 1 with num 1 skips the newest.
			// With no plays yet, PLAY puts second first.
			Assert.Equal(new[] { "second", "first" }, Names(List(manager, 0, WWWManager.eType.NEW, 14)));
			Assert.Equal(new[] { "first", "second" }, Names(List(manager, 0, WWWManager.eType.OLD, 14)));
			Assert.Equal(new[] { "first" }, Names(List(manager, 1, WWWManager.eType.NEW, 1)));
			Assert.Equal(new[] { "second" }, Names(List(manager, 0, WWWManager.eType.PLAY, 1)));

			WWWManager.StageItem first = List(manager, 0, WWWManager.eType.OLD, 1)[0];
			// UpdateStageData takes no callback, so three frames are run for the request to land.
			// The counts add: 2 plays then 1 rating leave first with play 2 and good 1, and lift
			// it to the top of PLAY, then of GOOD.
			manager.UpdateStageData(first.uid, 2, 0);
			TestGame.RunUntil(() => false, 3);
			Assert.Equal(new[] { "first", "second" }, Names(List(manager, 0, WWWManager.eType.PLAY, 14)));
			Assert.Equal(new[] { "second", "first" }, Names(List(manager, 0, WWWManager.eType.GOOD, 14)));

			manager.UpdateStageData(first.uid, 0, 1);
			TestGame.RunUntil(() => false, 3);
			List<WWWManager.StageItem> rated = List(manager, 0, WWWManager.eType.GOOD, 14);
			Assert.Equal(new[] { "first", "second" }, Names(rated));
			Assert.Equal(2, rated[0].play);
			Assert.Equal(1, rated[0].good);
		}
	}

	[Fact]
	public void WithTheServiceStoppedThePostAnswersFalseAndTheListIsEmpty()
	{
		TestGame.Fresh();
		// Starting and disposing the server leaves a URL nothing answers on. Post then reports
		// false, and the list comes back empty rather than null.
		StageServer server = StageServer.Start();
		string url = server.Url;
		server.Dispose();
		WWWManager manager = Manager(url);

		Assert.False(Post(manager, "lost"));
		Assert.Empty(List(manager, 0, WWWManager.eType.NEW, 14));
	}
}
