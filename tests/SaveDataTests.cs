/*
 * Round-trips SaveData through save.dat in a fresh directory: values are set, saved, overwritten
 * in memory and loaded back. The raw file is decoded with SaveData.decode and the same key, which
 * checks that it is not stored as plain JSON.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class SaveDataTests
{
	[Fact]
	public void SettingsResultsAndKeyConfigComeBackFromTheEncodedFile()
	{
		string dir = TestGame.Fresh();
		SaveData.Content content = SaveData.GetContent();
		content.ownerName = "テスト";
		content.BGMVolume = 0.25;
		content.SetStageResult("stage-a", new SaveData.StageResult { clear = true, star = 2, play = 3 });
		content.keyConfig = new List<SaveData.Key> { new SaveData.Key { key = (int)KeyCode.JoystickButton3 }, new SaveData.Key { axis = 5, positive = false } };
		SaveData.Instance().Save();

		string file = File.ReadAllText(Path.Combine(dir, "save.dat"));
		Assert.DoesNotContain("ownerName", file);
		Assert.Contains("\"ownerName\":\"テスト\"", SaveData.decode(file, "YOUR_SAVE_KEY"));

		// Because the values are overwritten and the lists cleared before Load, the asserts pass
		// only if Load replaces them from the file.
		content.ownerName = "changed";
		content.stageResult.Clear();
		content.keyConfig.Clear();
		SaveData.Instance().Load();

		SaveData.Content back = SaveData.GetContent();
		Assert.Equal("テスト", back.ownerName);
		Assert.Equal(0.25, back.BGMVolume);
		Assert.Equal(2, back.GetStageResult("stage-a").star);
		Assert.True(back.GetStageResult("stage-a").clear);
		Assert.Equal((int)KeyCode.JoystickButton3, back.keyConfig[0].key);
		Assert.Equal(5, back.keyConfig[1].axis);
		Assert.False(back.keyConfig[1].positive);
		// The constructor's defaults are replaced by the file's list, not added to.
		Assert.Equal(new List<int> { 1, 2, 3, 12, 50 }, back.unlockBlock);
	}

	[Fact]
	public void LoadWritesTheFileWhenItIsMissing()
	{
		string dir = TestGame.Fresh();
		// With no save.dat present, Load writes one, and first is already false in it.
		SaveData.Instance().Load();
		string file = File.ReadAllText(Path.Combine(dir, "save.dat"));
		Assert.Contains("\"first\":false", SaveData.decode(file, "YOUR_SAVE_KEY"));
	}
}
