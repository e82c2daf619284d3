// The start: the prefab assets the scripts load (Resources "Blocks/..." and "Prefabs/BlockPlate")
// and the stage list row. Art is blank: sprites and textures only have the sizes the scripts index.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
	/// <summary>The stage list row, handed to the select screens.</summary>
	static GameObject StageRow;

	/// <summary>
	/// Each BuildPrefab call runs its builder at once and stores the result in Engine.Prefabs under
	/// the path, which is the string a script passes to Resources.Load; Register runs this before
	/// any scene is built, so every path exists by the first load.
	/// </summary>
	static void Prefabs()
	{
		Engine.BuildPrefab("Blocks/Player", () =>
		{
			GameObject player = SpriteBlock("Player");
			// The texture is 384 by 576 pixels (32*12 by 64*9), the size PRPlayer's indexing
			// needs.
			Build.Set(player.AddComponent<PRPlayer>(), "texture", new Texture2D(32 * 12, 64 * 9));
			GameObject shadow = Build.Object("Shadow", player.transform);
			shadow.AddComponent<Projector>();
			// GetComponent finds the PRPlayer added just above, so the shadow goes onto that same
			// component.
			Build.Set(player.GetComponent<PRPlayer>(), "shadow", shadow);
			return player;
		});
		Engine.BuildPrefab("Blocks/Star", () =>
		{
			GameObject star = SpriteBlock("Star");
			var sprites = new List<Sprite>();
			for (int i = 0; i < 4; i++) sprites.Add(Build.Sprite(64, 64));
			Build.Set(star.AddComponent<PRStar>(), "Sprites", sprites);
			return star;
		});
		var sprite = new List<string> { "Blocks/Goal", "Blocks/Bomb00", "Blocks/Bomb01" };
		// The {0:00} format pads to two digits, so i = 3 gives "Blocks/Obstacle03"; the list ends
		// with Obstacle00 to Obstacle09.
		for (int i = 0; i < 10; i++) sprite.Add(string.Format("Blocks/Obstacle{0:00}", i));
		foreach (string path in sprite)
		{
			Engine.BuildPrefab(path, () =>
			{
				// Substring(7) cuts the seven characters of "Blocks/", so the object is named
				// "Goal" or "Obstacle03".
				GameObject block = SpriteBlock(path.Substring(7));
				block.AddComponent<PRSprite>();
				return block;
			});
		}
		// Mesh blocks, 35 paths in all: Dummy, Arrow00-11, Switch00-07, Tile00-09 and
		// Elevator00-03, each an empty object with a "Mesh" child holding a MeshRenderer.
		var mesh = new List<string> { "Blocks/Dummy" };
		for (int i = 0; i < 12; i++) mesh.Add(string.Format("Blocks/Arrow{0:00}", i));
		for (int i = 0; i < 8; i++) mesh.Add(string.Format("Blocks/Switch{0:00}", i));
		for (int i = 0; i < 10; i++) mesh.Add(string.Format("Blocks/Tile{0:00}", i));
		for (int i = 0; i < 4; i++) mesh.Add(string.Format("Blocks/Elevator{0:00}", i));
		foreach (string path in mesh)
		{
			Engine.BuildPrefab(path, () =>
			{
				GameObject block = Build.Object(path.Substring(7));
				Build.Object("Mesh", block.transform).AddComponent<MeshRenderer>();
				return block;
			});
		}
		Engine.BuildPrefab("Prefabs/BlockPlate", () =>
		{
			RectTransform plate = Build.Rect("BlockPlate", null);
			plate.gameObject.AddComponent<Image>().material = new Material("BlockPlate");
			Build.Rect("Holder", plate);
			return plate.gameObject;
		});
		// The row is kept in StageRow, which ListScene sets as StageSelectItemPrefab; its path has
		// no "Prefabs/" prefix.
		StageRow = Engine.BuildPrefab("StageSelectItem", () =>
		{
			RectTransform row = Build.Rect("StageSelectItem", null, 0, 0, 600, 60);
			StageSelectItem item = row.gameObject.AddComponent<StageSelectItem>();
			Build.Set(item, "StageName", Build.Label("Name", row, string.Empty));
			var stars = new List<GameObject>();
			string[] icons = { "★", "★", "★", "★", "★", "★", "投稿済", "投稿済" };
			// Icons sit at x = 300 + 40 * (i % 3), so the eight repeat 300, 340, 380: i = 4 gives
			// 340, and so does the second 投稿済 (i = 7).
			for (int i = 0; i < icons.Length; i++) stars.Add(Build.Label("Icon" + i, row, icons[i], 300 + 40 * (i % 3)).gameObject);
			Build.Set(item, "StarList", stars);
			return row.gameObject;
		});
	}

	/// <summary>A block drawn as a sprite: a child SpriteRenderer that faces the camera.</summary>
	static GameObject SpriteBlock(string name)
	{
		GameObject block = Build.Object(name);
		GameObject child = Build.Object("Sprite", block.transform);
		child.AddComponent<SpriteRenderer>().sprite = Build.Sprite(64, 128);
		child.AddComponent<Billboard>();
		return block;
	}
}
