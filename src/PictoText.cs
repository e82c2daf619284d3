/*
 * Lays out a string as UI lines in which "[n]" tokens become pictograph images cut from one
 * texture. Start adds a vertical layout and works out the pictograph grid; SetText then rebuilds
 * one horizontal-layout row per newline, cutting each row into Text pieces and Image pieces.
 * AddImage depends on pictographXnum and pictographYnum, which Start computes.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Text.RegularExpressions;

public class PictoText : MonoBehaviour
{
	public Font font;
	public Texture2D pictographTexture;

	[Multiline]
	public string text = string.Empty;
	public int fontSize = 16;
	public TextAnchor alignment = TextAnchor.MiddleLeft;
	public Color color = Color.white;

	public int pictographWidth = 16;
	public int pictographHeight = 16;
	public int pixelsPerUnit = 100;

	private int pictographXnum = 1;
	private int pictographYnum = 1;

	private List<GameObject> lines = new List<GameObject>();

	protected void Start () {
		VerticalLayoutGroup layout = this.gameObject.AddComponent<VerticalLayoutGroup>();
		layout.childForceExpandHeight = false;
		layout.childForceExpandWidth = false;
		layout.childAlignment = alignment;
		pictographXnum = pictographTexture.width / pictographWidth;
		pictographYnum = pictographTexture.height / pictographHeight;

		if (text != null) {
			SetText (text);
		}
	}

	public void SetText(string text){

		// Sprite.Create makes a new sprite for each pictograph, so the old ones go with their pieces.
		foreach (GameObject line in lines) {
			foreach (Image image in line.GetComponentsInChildren<Image>(true)) {
				Destroy(image.sprite);
			}
		}
		for (int i = this.transform.childCount - 1; i >= 0; i--) {
			DestroyObject(this.transform.GetChild(i).gameObject);
		}

		lines.Clear();

		this.text = text;
		string[] strs = text.Split('\n');

		for (int line = 0; line < strs.Length; line++) {

			GameObject gameobject = new GameObject(strs [line]);
			gameobject.transform.SetParent (this.transform);
			HorizontalLayoutGroup layout = gameobject.AddComponent<HorizontalLayoutGroup>();
			layout.childForceExpandHeight = false;
			layout.childForceExpandWidth = false;
			layout.childAlignment = alignment;
			gameobject.GetComponent<RectTransform> ().localPosition = Vector3.zero;
			gameobject.GetComponent<RectTransform> ().localScale = Vector3.one;
			gameobject.GetComponent<RectTransform> ().localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
			lines.Add (gameobject);
			string buffer = string.Empty;


			// Each match is only the digits of a "[digits]" token, so match.Index - 1 is the
			// position of the opening bracket.
			MatchCollection matches = Regex.Matches (strs[line], @"(?<=\[)\d+(?=\])");

			for (int i = 0; i < strs[line].Length; i++) {
				int index = 0;
				int findLength = 0;

				foreach(Match match in matches){
					if(match.Index - 1 == i){
						index = int.Parse (match.Value);
						// Digits plus one; adding this to i and then the loop's i++ steps past the
						// closing bracket. For "A[12]B" the bracket is at 1, i becomes 4 and then
						// 5, so the pieces are "A", image 12 and "B".
						findLength = match.Length + 1;
						break;
					}
				}

				if (findLength > 0) {
					AddText (buffer, line);
					buffer = string.Empty;
					AddImage (index, line);
					i += findLength;
				} else {
					buffer += strs[line].Substring (i, 1);
				}
			}
			AddText (buffer, line);
		}

	}

	private void AddText(string str, int line){

		// Empty buffers are skipped, so two adjacent tokens create no empty Text between them.
		if (str.Equals (string.Empty)) {
			return;
		}

		GameObject gameobject = new GameObject(str);
		gameobject.transform.SetParent(lines[line].transform);
		UnityEngine.UI.Text text = gameobject.AddComponent<UnityEngine.UI.Text>();
		text.text = str;
		text.font = font;
		text.fontSize = fontSize;
		text.color = color;
		text.rectTransform.localPosition = Vector3.zero;
		text.rectTransform.localScale = Vector3.one;
		text.rectTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
		text.raycastTarget = false;
	}

	private void AddImage(int index, int line){
		GameObject gameobject = new GameObject(string.Format("image[{0}]", index));
		gameobject.transform.SetParent(lines[line].transform);
		UnityEngine.UI.Image image = gameobject.AddComponent<UnityEngine.UI.Image>();
		// Cells are numbered left to right starting from the top row, while texture rects start at
		// the bottom; with a 256x256 texture of 16x16 cells, index 17 gives the rect at x 16, y
		// (16 - 1 - 1) * 16 = 224.
		image.sprite = Sprite.Create(pictographTexture, new Rect(index % pictographXnum * pictographWidth, (pictographYnum - index / pictographXnum - 1) * pictographHeight, pictographWidth, pictographHeight), new Vector2(0.5f, 0.5f), pixelsPerUnit);
		image.rectTransform.localPosition = Vector3.zero;
		image.rectTransform.localScale = Vector3.one;
		image.rectTransform.localRotation = Quaternion.Euler(0.0f, 0.0f, 0.0f);
		image.raycastTarget = false;
	}
}
