/*
 * Checks the title scene end to end: the first-launch flow, menu wrapping, options, name entry,
 * pad key configuration, the save file and the screenshot key. Each test drives a Session with key
 * names, pad buttons, axis moves and frame waits. It then reads the text screen, the content held
 * by SaveData, or private fields by name. Restart runs the game again on the same data, which is
 * how the tests prove that names, options and layouts are written out and read back.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TitleTests
{
	[Fact]
	public void FirstLaunchRunsNameEntryAndASecondStartSkipsIt()
	{
		// A new Session starts as a first launch, so the title opens with the name entry keyboard
		// showing.
		var game = new Session().Do("wait 20");
		string[] screen = game.Screen();
		Assert.Equal("[title]", screen[0]);
		Assert.Contains("Ver1.00 体験版", screen);
		Assert.Contains("ひらがな", screen);

		// Z then C accept the suggested name; it is saved and first is set in the content.
		game.Do("Z", "C", "wait 20");
		Assert.True(SaveData.GetContent().first);
		Assert.Equal("食べてもいい人類あ", SaveData.GetContent().ownerName);
		Assert.DoesNotContain("ひらがな", game.Screen());

		// After Restart the name entry stays closed and the stored name is read back.
		game.Restart();
		game.Do("wait 20");
		Assert.DoesNotContain("ひらがな", game.Screen());
		Assert.Equal("食べてもいい人類あ", SaveData.GetContent().ownerName);
	}

	[Fact]
	public void FirstLaunchWithAPadOpensKeyConfigBeforeTheName()
	{
		// A pad press on a first launch sends the flow to key configuration before the name entry.
		var game = new Session().Do("pad P", "wait 50");
		Assert.Contains("[9]カーソルの移動", game.Screen());
		Assert.DoesNotContain("ひらがな", game.Screen());
	}

	[Fact]
	public void MenuCursorWrapsAndExitQuits()
	{
		var game = Session.Ready();
		TitleManager title = Object.FindObjectOfType<TitleManager>();
		// The four-entry menu wraps: up from 0 gives 3, and down from 3 gives 0.
		game.Do("UpArrow");
		Assert.Equal(3, Session.Get<int>(title, "SelectedIndex"));
		game.Do("DownArrow");
		Assert.Equal(0, Session.Get<int>(title, "SelectedIndex"));
		// Two ups from 0 reach index 2, which opens name input. X closes it, DownArrow moves to 3,
		// and Z there asks the engine to quit.
		game.Do("UpArrow", "UpArrow");
		Assert.DoesNotContain("なまえ", game.Screen());
		Assert.Contains("なまえ", game.Do("Z", "wait 20").Screen());
		game.Do("X", "wait 20", "DownArrow", "Z");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void OptionsChangeScreenVolumeAndDirectionAndAreSavedOnClose()
	{
		var game = Session.Ready();
		game.Do("DownArrow", "DownArrow", "Z", "wait 20", "DownArrow", "RightArrow", "RightArrow");
		Assert.Contains("フルスクリーン", game.Screen());
		OptionMenu option = Object.FindObjectOfType<OptionMenu>();
		SoundManager sound = SoundManager.Instance;
		// Two LeftArrow presses on the BGM row take the slider to 0.4, and the BGM source volume
		// follows. One RightArrow on the SE row gives 0.55. Checks compare to three decimal
		// places.
		game.Do("DownArrow", "LeftArrow", "LeftArrow");
		Assert.Equal(0.4f, Session.Get<Slider>(option, "BGMSlider").value, 3);
		Assert.Equal(0.4f, Session.Get<CriAtomSource>(sound, "atomSourceBGM").volume, 3);
		game.Do("DownArrow", "RightArrow");
		Assert.Equal(0.55f, Session.Get<CriAtomSource>(sound, "atomSourceSE").volume, 3);
		game.Do("DownArrow", "RightArrow");
		Assert.Contains("▷", game.Screen());
		// X closes the options, which is when they are saved, so after Restart the screen mode and
		// BGM value come back.
		game.Do("X", "wait 20");

		game.Restart();
		game.Do("wait 5", "DownArrow", "DownArrow", "Z", "wait 20");
		string[] screen = game.Screen();
		Assert.Contains("フルスクリーン", screen);
		Assert.Contains("◀", screen);
		Assert.Equal(0.4f, Session.Get<Slider>(Object.FindObjectOfType<OptionMenu>(), "BGMSlider").value, 3);
	}

	[Fact]
	public void NameEntryAddsMovesCyclesDeletesAndSwitchesPage()
	{
		var game = Session.Ready();
		game.Do("DownArrow", "DownArrow", "Z", "wait 20", "Z", "wait 20");
		NameEntry entry = Object.FindObjectOfType<NameEntry>();
		// Nine X presses clear the nine-character default name, leaving it empty.
		for (int i = 0; i < 9; i++) game.Do("X");
		Assert.Equal(string.Empty, entry.GetName());
		// V cycles the last character through its variants: か becomes が, and a second V brings か
		// back.
		game.Do("RightArrow", "Z", "V");
		Assert.Equal("が", entry.GetName());
		game.Do("V");
		Assert.Equal("か", entry.GetName());
		// Down to こ, right to も, then right again skips the empty cell to ろ.
		game.Do("DownArrow", "DownArrow", "DownArrow", "DownArrow");
		for (int i = 0; i < 6; i++) game.Do("RightArrow");
		game.Do("Z");
		Assert.Equal("かろ", entry.GetName());
		// S moves to the next character page, so the same cell now gives ロ.
		game.Do("S", "Z");
		Assert.Equal("かろロ", entry.GetName());
		// Back past the first page wraps to the last one.
		game.Do("A", "A", "Z");
		Assert.Equal("かろロ魚", entry.GetName());
		// Two X delete two characters, and C confirms, saving the name and showing it on the
		// title. SetName then replaces the text directly.
		game.Do("X", "X", "C", "wait 20");
		Assert.Equal("かろ", SaveData.GetContent().ownerName);
		Assert.Contains("かろ", game.Screen());
		entry.SetName("か");
		Assert.Equal("か", entry.GetName());
	}

	/// <summary>
	/// Eleven distinct buttons fill the first eleven inputs; the tests take the twelfth from an
	/// axis or another button.
	/// </summary>
	static readonly string[] NewLayout = { "JoystickButton10", "JoystickButton11", "JoystickButton12", "JoystickButton13", "JoystickButton5", "JoystickButton6", "JoystickButton7", "JoystickButton8", "JoystickButton14", "JoystickButton15", "JoystickButton16" };

	static Session OpenKeyConfig()
	{
		// With a pad reported, the options' first row opens the key configuration screen.
		return Session.Ready().Do("pad P", "DownArrow", "DownArrow", "Z", "wait 20", "UpArrow", "Z", "wait 40");
	}

	[Fact]
	public void KeyConfigRecordsTwelveInputsRefusesRepeatsAndConfirms()
	{
		var game = OpenKeyConfig();
		foreach (string key in NewLayout) game.Do(key);
		// Button 5 is already in the new layout, so pressing it again is refused and the screen
		// still asks for the twelfth input.
		game.Do("JoystickButton5");
		Assert.Contains("[7]ステージを回転", game.Screen());
		// Axis 3 pushed to -1 and released fills the twelfth input, saved as axis 3 with positive
		// false. The confirm dialog then opens.
		game.Do("axis Axis3 -1", "wait 1", "axis Axis3 0", "wait 20");
		Assert.Contains("この設定でよろしいですか？", game.Screen());
		// The new layout answers the dialog: button 5 is now A.
		game.Do("JoystickButton5", "wait 20");
		Assert.Equal(12, SaveData.GetContent().keyConfig.Count);
		Assert.Equal(3, SaveData.GetContent().keyConfig[11].axis);
		Assert.False(SaveData.GetContent().keyConfig[11].positive);
		// The saved layout takes effect at once: U now reads JoystickButton10, the first button
		// recorded.
		Assert.Equal(KeyCode.JoystickButton10, InputEx.GetJoy(InputEx.Button.U));
		// Button 5 confirming the quit entry shows the new layout also drives the title menu.
		game.Do("X", "wait 20", "DownArrow", "JoystickButton5");
		Assert.True(Engine.QuitRequested);
	}

	[Fact]
	public void RefusedKeyConfigBringsTheOldLayoutBack()
	{
		var game = OpenKeyConfig();
		foreach (string key in NewLayout) game.Do(key);
		// Button 17 fills the twelfth input. RightArrow moves the dialog to the refusal, and
		// button 5 confirms it, after which the config is empty and A and U fall back to the old
		// layout.
		game.Do("JoystickButton17", "wait 20", "RightArrow", "JoystickButton5", "wait 20");
		Assert.Empty(SaveData.GetContent().keyConfig);
		Assert.Equal(KeyCode.Joystick1Button0, InputEx.GetJoy(InputEx.Button.A));
		Assert.Equal(KeyCode.None, InputEx.GetJoy(InputEx.Button.U));
		Assert.DoesNotContain("設定したいボタンを押してください", game.Screen());
	}

	[Fact]
	public void KeyConfigWithoutAPadOpensNothing()
	{
		var game = Session.Ready();
		game.Do("DownArrow", "DownArrow", "Z", "wait 20", "UpArrow", "Z", "wait 40");
		Assert.DoesNotContain("設定したいボタンを押してください", game.Screen());
		// With no pad, the choice only plays the cancel sound, the last entry in the SE source's
		// playing list.
		Assert.Equal((int)SoundManager.eSE.CANCEL, Session.Get<CriAtomSource>(SoundManager.Instance, "atomSourceSE").playing[^1]);
	}

	[Fact]
	public void SaveFileIsTheEncodedJson()
	{
		var game = Session.Ready();
		string text = File.ReadAllText(Path.Combine(game.DataPath, "save.dat"));
		// The save holds digits only; decode turns it back into JSON that parses to the same owner
		// id as the content in memory.
		Assert.Matches("^[0-9]+$", text);
		SaveData.Content saved = JsonUtility.FromJson<SaveData.Content>(SaveData.decode(text, "YOUR_SAVE_KEY"));
		Assert.True(saved.first);
		Assert.Equal(SaveData.GetContent().ownerId, saved.ownerId);
	}

	[Fact]
	public void F12WritesABlankScreenshot()
	{
		var game = Session.Ready();
		File.Delete("screenshot.png");
		game.Do("F12");
		byte[] png = File.ReadAllBytes("screenshot.png");
		// The file must start with the PNG signature's first two bytes, 0x89 then 'P'. It is
		// deleted before and after, so an old file can't pass the check.
		Assert.Equal(0x89, png[0]);
		Assert.Equal((byte)'P', png[1]);
		File.Delete("screenshot.png");
	}
}
