/*
 * Checks input timing, key configuration, tweens, the dialog and option limits frame by frame.
 * Most tests start from TestGame.Fresh and call InputEx.Init before any InputEx query. They then
 * either hold keys and step Engine.Frame themselves, or send key commands through a Session or
 * Host.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

/// <summary>The rules the title jobs rest on: input timing, applied key config, the dialog and
/// the option clamps.</summary>
public class RuleTests
{
	/// <summary>
	/// Holds Z, which the tests read as button A, and records each frame, counted from 1, on which
	/// probe is true after that frame ran. Z is released afterwards so that the next hold starts
	/// clean.
	/// </summary>
	static List<int> HeldFrames(int frames, System.Func<bool> probe)
	{
		var fired = new List<int>();
		Engine.HoldKey(KeyCode.Z);
		for (int i = 1; i <= frames; i++)
		{
			Engine.Frame();
			if (probe()) fired.Add(i);
		}
		Engine.ReleaseKey(KeyCode.Z);
		return fired;
	}

	[Fact]
	public void RepeatFiresAtOnceThenAfterTheFirstDelayThenEveryStep()
	{
		TestGame.Fresh();
		InputEx.Init();
		// The first fire comes on frame 1, then after a 20-frame gap, then after gaps of 7, 7, 7,
		// 7 and 8; the list must match frame for frame.
		Assert.Equal(new List<int> { 1, 21, 28, 35, 42, 49, 57 }, HeldFrames(60, () => InputEx.GetButtonRepeat(InputEx.Button.A)));
	}

	[Fact]
	public void LongPressFiresOnceAfterItsTimeAndShowsProgressUntilThen()
	{
		TestGame.Fresh();
		InputEx.Init();
		var progress = new List<float>();
		List<int> fired = HeldFrames(150, () =>
		{
			bool f = InputEx.GetButtonLong(InputEx.Button.A);
			progress.Add(InputEx.GetButtonLongProgress(InputEx.Button.A));
			return f;
		});
		// There is one progress entry per frame, so progress[35] is frame 36, checked to two
		// decimals against 0.5. progress[100] is frame 101, after the fire on frame 74, and reads
		// 0.
		Assert.Equal(new List<int> { 74 }, fired);
		Assert.Equal(0.5f, progress[35], 2);
		Assert.Equal(0f, progress[100]);
	}

	[Fact]
	public void KeyConfigBindsPadButtonsAndAxesInButtonOrder()
	{
		TestGame.Fresh();
		Engine.DefineAxis("Axis5", KeyCode.None, KeyCode.None);
		InputEx.Init();
		// Entries bind by position: entry 0 puts U on JoystickButton9, and entry 4 puts A on the
		// negative side of Axis5.
		InputEx.Set(new List<SaveData.Key>
		{
			new SaveData.Key { key = (int)KeyCode.JoystickButton9 },
			new SaveData.Key(),
			new SaveData.Key(),
			new SaveData.Key(),
			new SaveData.Key { axis = 5, positive = false },
		});

		Engine.HoldKey(KeyCode.JoystickButton9);
		Engine.Frame();
		Assert.True(InputEx.GetButtonDown(InputEx.Button.U));
		Engine.ReleaseKey(KeyCode.JoystickButton9);

		Engine.SetAxis("Axis5", -1);
		Engine.Frame();
		// Axis5 at -1 gives A down on the first frame only and held on the next. Moving the axis
		// to +1, the other side, releases A.
		Assert.True(InputEx.GetButtonDown(InputEx.Button.A));
		Engine.Frame();
		Assert.False(InputEx.GetButtonDown(InputEx.Button.A));
		Assert.True(InputEx.GetButton(InputEx.Button.A));
		Engine.SetAxis("Axis5", 1);
		Engine.Frame();
		Assert.False(InputEx.GetButton(InputEx.Button.A));
	}

	static DialogWindow DialogScene()
	{
		TestGame.Fresh();
		Engine.DefineAxis("Horizontal", KeyCode.LeftArrow, KeyCode.RightArrow);
		Engine.DefineAxis("Vertical", KeyCode.DownArrow, KeyCode.UpArrow);
		Engine.DefineAxis("Trigger", KeyCode.Q, KeyCode.W);
		Engine.RegisterScene("dialog", () =>
		{
			Scenes.Managers();
			Scenes.Dialog(Scenes.Canvas());
		});
		Engine.LoadScene("dialog");
		Engine.Frame();
		return Object.FindObjectOfType<DialogWindow>();
	}

	static string Answer(DialogWindow dialog, bool isNoEqualYes, bool withNo, params string[] keys)
	{
		string answer = "none";
		// Without a NO callback, null is passed. The cast gives the conditional a delegate type,
		// which a lambda and null alone lack.
		dialog.Open("?", () => answer = "yes", withNo ? () => answer = "no" : (UnityEngine.Events.UnityAction)null, isNoEqualYes);
		Host.Execute("wait 20");
		foreach (string key in keys) Host.Execute(key);
		Host.Execute("wait 20");
		return answer;
	}

	[Fact]
	public void QuarticEasesGoFromTheStartToTheTargetWithoutJumping()
	{
		TestGame.Fresh();
		foreach (GUITween.EaseType ease in new[] { GUITween.EaseType.easeOutQuart, GUITween.EaseType.easeInOutQuart })
		{
			RectTransform panel = new GameObject("Panel").AddComponent<RectTransform>();
			GUITween.ValueTo(panel, null, GUITween.Hash("duration", 1f, "x", 100f, "ease", ease));
			for (int i = 0; i < 60; i++)
			{
				Engine.Frame();
				Assert.InRange(panel.anchoredPosition.x, 0f, 100f);
			}
			Assert.Equal(100f, panel.anchoredPosition.x, 3);
		}
	}

	[Fact]
	public void DialogAnswersYesNoAndTreatsNoAsYesWhenAsked()
	{
		DialogWindow dialog = DialogScene();
		Assert.Equal("yes", Answer(dialog, false, true, "Z"));
		Assert.Equal("no", Answer(dialog, false, true, "RightArrow", "Z"));
		Assert.Equal("no", Answer(dialog, false, true, "X"));
		// With isNoEqualYes true, both X and the NO entry run the YES callback.
		Assert.Equal("yes", Answer(dialog, true, true, "X"));
		Assert.Equal("yes", Answer(dialog, true, true, "RightArrow", "Z"));
		// Without a NO callback the NO entry is hidden and the cursor stays on YES.
		Assert.Equal("yes", Answer(dialog, false, false, "RightArrow", "Z"));
	}

	[Fact]
	public void OptionValuesStopAtTheirEnds()
	{
		var game = new Session().Do("wait 20", "C", "wait 20", "DownArrow", "DownArrow", "Z", "wait 20", "DownArrow");
		// Each value is pushed past its end. The screen stops at 0 (640x360), the volumes at 1.0
		// and 0.0, and the direction at 0.
		for (int i = 0; i < 4; i++) game.Do("LeftArrow");
		Assert.Contains("640x360", game.Screen());
		Assert.Equal(0, SaveData.GetContent().screen);
		game.Do("DownArrow");
		for (int i = 0; i < 12; i++) game.Do("RightArrow");
		Assert.Equal(1.0, SaveData.GetContent().BGMVolume, 3);
		game.Do("DownArrow");
		for (int i = 0; i < 12; i++) game.Do("LeftArrow");
		Assert.Equal(0.0, SaveData.GetContent().SEVolume, 3);
		game.Do("DownArrow", "LeftArrow");
		Assert.Equal(0, SaveData.GetContent().direction);
		Assert.Contains("▶", game.Screen());
	}
}
