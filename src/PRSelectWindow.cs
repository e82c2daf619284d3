/*
 * Builds and drives a grid palette of unlocked blocks that the player browses to choose a block to
 * place. Create fills two parallel lists, Blocks (UI entries) and BlockIDs (their ids), whose
 * shared index is also the grid slot. Open and Close tween the window and its entries between a
 * full 10-column grid and a small corner box, moving State through OPEN_START/OPEN and
 * CLOSE_START/CLOSE. Update handles input only while OPEN, moving SelectedIndex, placing or
 * deleting plates through PRGameManager, and turning arrow blocks. RotateBlocks records a facing
 * that TurnBlock reuses for entries it rebuilds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class PRSelectWindow : MonoBehaviour {

	[SerializeField]
	private RectTransform Cursor;

	/// <summary>
	/// Index into both Blocks and BlockIDs; the slot is column SelectedIndex % H_NUM, row
	/// SelectedIndex / H_NUM.
	/// </summary>
	private int SelectedIndex = 0;

	private enum eState {
		NONE,
		CLOSE,
		CLOSE_START,
		OPEN,
		OPEN_START,
	}
	/// <summary>
	/// Open and Close ignore repeated calls by checking this, and IsOpen treats every value except
	/// CLOSE and NONE as open.
	/// </summary>
	private eState State = eState.NONE;

	/// <summary>
	/// Kept by reference from Create, so AddBlockSetting also adds to the caller's dictionary;
	/// TurnBlock looks up the prefab for the turned id here.
	/// </summary>
	private Dictionary<PRGameManager.eBlockId, PRGameManager.BlockSetting> BlockSettings;

	private List<RectTransform> Blocks = new List<RectTransform>();
	/// <summary>
	/// Always the same length as Blocks; entry i describes Blocks[i].
	/// </summary>
	private List<PRGameManager.eBlockId> BlockIDs = new List<PRGameManager.eBlockId>();

	private GameObject PlayerPrefab;

	/// <summary>
	/// Last yaw in degrees passed to RotateBlocks, applied to the rotator of any entry TurnBlock
	/// rebuilds so it matches the rest.
	/// </summary>
	private int Direction = 0;

	[SerializeField]
	private KeyAssist CursorKeyAssist;

	[SerializeField]
	private KeyAssist BlockPlateKeyAssist;

	//=========================================================================

	public void Create(Dictionary<PRGameManager.eBlockId, PRGameManager.BlockSetting> blockSettings)
	{
		// Rebuilds every palette entry from the settings whose ids are unlocked in save data;
		// calling it again destroys the previous entries first.
		BlockSettings = blockSettings;

		Dictionary<PRGameManager.eBlockId, PRGameManager.BlockSetting> blocks = new Dictionary<PRGameManager.eBlockId, PRGameManager.BlockSetting>();


		// These five ids are written into save data before filtering, so they always appear in the
		// palette.
		UnlockBlock(PRGameManager.eBlockId.START);
		UnlockBlock(PRGameManager.eBlockId.STAR);
		UnlockBlock(PRGameManager.eBlockId.GOAL);
		UnlockBlock(PRGameManager.eBlockId.TILE_00);
		UnlockBlock(PRGameManager.eBlockId.ARROW_BL);


		// ブロックの選択
		foreach (KeyValuePair<PRGameManager.eBlockId, PRGameManager.BlockSetting> s in blockSettings) {
			// Entries keep the enumeration order of blockSettings, and that order decides each
			// block's grid slot.
			if (SaveData.GetContent().unlockBlock.Contains((int)s.Key)) {
				blocks.Add(s.Key, s.Value);
			}
		}
		// 削除
		foreach (RectTransform r in Blocks) {
			Destroy(r.gameObject);
		}
		Blocks.Clear();
		BlockIDs.Clear();
		// 作成
		foreach (KeyValuePair<PRGameManager.eBlockId, PRGameManager.BlockSetting> s in blocks) {
			PRGameManager.BlockSetting b = s.Value;

			// NONE is never given a palette entry.
			if (s.Key == PRGameManager.eBlockId.NONE) {
				continue;
			}
			// Each entry is a RectTransform root holding an "area" child that is pushed back by 1
			// and tilted -30 degrees on X, so the block is seen from above.
			GameObject obj = new GameObject(s.Key.ToString());
			RectTransform rect = obj.AddComponent<RectTransform>();
			rect.SetParent(this.transform);
			rect.localPosition = new Vector3(0, 0, 0);
			rect.anchoredPosition = new Vector2(0, 0);
			rect.localRotation = Quaternion.Euler(0, 0, 0);

			// 表示
			GameObject area = new GameObject(b.prefabName);
			area.transform.SetParent(rect);
			area.transform.localPosition = new Vector3(0, 0, -1);
			area.transform.localRotation = Quaternion.Euler(-30, 0, 0);
			area.transform.localScale = new Vector3(1, 1, 1);

			// Sprite blocks become a UI Image sized in world units, so a 64x64 sprite at 100
			// pixels per unit gets a sizeDelta of 0.64x0.64 before the entry scale is applied.
			if (b.isSprite) {
				GameObject prefab = (GameObject)Resources.Load(b.prefabName);
				UnityEngine.UI.Image image = area.AddComponent<UnityEngine.UI.Image>();
				image.sprite = prefab.GetComponentInChildren<SpriteRenderer>().sprite;
				RectTransform rectTransform = image.GetComponent<RectTransform>();
				rectTransform.sizeDelta = image.sprite.rect.size / image.sprite.pixelsPerUnit;
				rectTransform.anchoredPosition = new Vector2(0.0f, 0.2f);
				rectTransform.localRotation = Quaternion.Euler(0, 0, 0);

				// プレイヤーの場合はペアレントで回転できないので向きで画像を変える
				if (b.id == PRGameManager.eBlockId.START) {
					// Kept so RotateBlocks can ask PRPlayer for the sprite of each facing.
					PlayerPrefab = prefab;
					PRPlayer player = PlayerPrefab.GetComponent<PRPlayer>();
					player.ClearSprites();
				}
			}
			else {
				// Mesh blocks sit under an extra rotator object; RotateBlocks reaches it as
				// GetChild(0).GetChild(0) and turns it, leaving the prefab's own 45-degree yaw
				// offset intact.
				GameObject roteter = new GameObject();
				roteter.transform.SetParent(area.transform);
				roteter.transform.localPosition = Vector3.zero;
				roteter.transform.localRotation = Quaternion.Euler(0, 0, 0);
				GameObject prefab = (GameObject)Resources.Load(b.prefabName);
				GameObject block = Object.Instantiate(prefab, Vector3.zero, prefab.transform.rotation);
				block.transform.SetParent(roteter.transform);
				block.transform.localRotation = prefab.transform.rotation * Quaternion.Euler(0, 45, 0);
				block.transform.localPosition = Vector3.zero;
				MeshRenderer r = block.GetComponentInChildren<MeshRenderer>();
				if (r != null) {
					r.receiveShadows = false;
				}
			}
			Blocks.Add(rect);
			BlockIDs.Add(b.id);
		}
	}

	//=========================================================================
	private const int H_NUM = 10;
	private const int V_NUM = 4;

	/// <summary>
	/// Pixel spacing of grid slots; with H_NUM 10 and V_NUM 4 a slot is centred at x = (col - 4.5)
	/// * 150 and y = (row - 1.5) * -150, so column 0 sits at -675 and row 0 at 225.
	/// </summary>
	private const int MARGIN_X = 150;
	private const int MARGIN_Y = 150;

	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
		switch (State) {
			case eState.NONE: break;
			case eState.CLOSE_START: break;
			case eState.CLOSE: break;

			case eState.OPEN_START: break;
			// Only one action runs per frame: the first matching button in this chain wins.
			case eState.OPEN:

			if (InputEx.GetButtonDown(InputEx.Button.A)) {
				Close();
				SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
			}
			else if (InputEx.GetButtonDown(InputEx.Button.B) || InputEx.GetButtonDown(InputEx.Button.L1)) {
				Close();
				SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
			}
			else if (InputEx.GetButtonDown(InputEx.Button.X)) {
				// Start, goal and star cannot be placed from here and only play the cancel sound.
				if (GetBlockID() != PRGameManager.eBlockId.START && GetBlockID() != PRGameManager.eBlockId.GOAL && GetBlockID() != PRGameManager.eBlockId.STAR) {
					PRGameManager.Instance.AddBlockPlate(GetBlockID(), -1);
					PRGameManager.Instance.UpdateBlockPlates(0, 0, -1);
					SoundManager.Instance.PlaySE(SoundManager.eSE.PUT);
				}
				else {
					SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
				}
			}
			else if (InputEx.GetButtonDown(InputEx.Button.Y)) {
				PRGameManager.Instance.DeleteBlockPlate(-1);
				SoundManager.Instance.PlaySE(SoundManager.eSE.DELETE);
			}
			else if (InputEx.GetButtonDown(InputEx.Button.R1)) {
				if (TurnBlock()) {
					SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
				}
				else {
					SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
				}
			}
			else if (InputEx.GetButtonRepeat(InputEx.Button.L) && !InputEx.GetButton(InputEx.Button.R)) {
				MoveCursor(-1, 0);
			}
			else if (InputEx.GetButtonRepeat(InputEx.Button.R) && !InputEx.GetButton(InputEx.Button.L)) {
				MoveCursor(1, 0);
			}
			else if (InputEx.GetButtonRepeat(InputEx.Button.U) && !InputEx.GetButton(InputEx.Button.D)) {
				MoveCursor(0, -1);
			}
			else if (InputEx.GetButtonRepeat(InputEx.Button.D) && !InputEx.GetButton(InputEx.Button.U)) {
				MoveCursor(0, 1);
			}

			// The turn hint is shown only while the highlighted block is one that TurnBlock can
			// turn.
			if (IsTurnBlock() && !CursorKeyAssist.IsOpen()) {
				CursorKeyAssist.Open("[5]向き変更", 240);
			}
			else if (!IsTurnBlock() && CursorKeyAssist.IsOpen()) {
				CursorKeyAssist.Close();
			}

			break;
		}
	}

	/// <summary>
	/// Shrinks the old entry, steps the selection with wrap-around and grows the new one; Open
	/// calls it with (0, 0) to highlight and place the cursor without moving.
	/// </summary>
	private void MoveCursor(int moveX, int moveY)
	{
		// 現在のブロックを小さくする
		float size = 80.625f;
		GUITween.ValueTo (Blocks [SelectedIndex], null, GUITween.Hash (
			"duration", 0.1f,
			"scale", new Vector3 (size, size, size),
			"ease", GUITween.EaseType.easeInOutSine
		));

		int x = SelectedIndex % H_NUM + moveX;
		int y = SelectedIndex / H_NUM + moveY;
		// lastX is the last column of the target row and lastY the last row of the target column, so
		// wrapping never lands past the final entry.
		int lastX = H_NUM - 1;
		// Worked with 23 blocks: the last index is 22, so the last row is 2 and it ends at column
		// 2; from slot 22 moving right gives x 3 > lastX 2, which wraps to slot 20; from slot 15
		// moving down gives y 2 > lastY 1, because column 5 has no slot in row 2, so it wraps to
		// slot 5.
		int lastY = (Blocks.Count - 1) / H_NUM;
		if (y >= (Blocks.Count - 1) / H_NUM) {
			lastX = (Blocks.Count - 1) % H_NUM;
		}
		if (x > (Blocks.Count - 1) % H_NUM) {
			lastY -= 1;
		}

		// 行の移動時
		if (moveX != 0) {
			if (x < 0) x = lastX;
			if (x > lastX) x = 0;
		}

		// 列の移動時
		if (moveY != 0) {
			if (y < 0) y = lastY;
			if (y > lastY) y = 0;
		}

		SelectedIndex = x + y * H_NUM;

		// 移動
		GUITween.ValueTo (Cursor, null, GUITween.Hash (
			"duration", 0.1f,
			"x", (x - (H_NUM - 1) / 2.0f) * MARGIN_X,
			"y", (y - (V_NUM - 1) / 2.0f) * -MARGIN_Y,
			"ease", GUITween.EaseType.easeInOutSine
		));

		// 現在のブロックを大きくする
		size = 107.50f;
		GUITween.ValueTo (Blocks [SelectedIndex], null, GUITween.Hash (
			"duration", 0.1f,
			"scale", new Vector3 (size, size, size),
			"ease", GUITween.EaseType.easeInOutSine
		));

		SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
	}

	/// <summary>
	/// Shows the window in its collapsed form; State is forced to CLOSE at once, while Close's
	/// tween is still running, so Open is accepted immediately.
	/// </summary>
	public void Show()
	{
		this.gameObject.SetActive(true);
		Close();
		State = eState.CLOSE;
	}

	public void Hide()
	{
		State = eState.NONE;
		this.gameObject.SetActive(false);
	}

	/// <summary>
	/// Spreads the window to 1700x900 at (960, 540) and sends each entry to its grid slot; input is
	/// accepted only once the tween callback sets OPEN.
	/// </summary>
	public void Open(float duration = 0.2f)
	{
		if (State == eState.OPEN_START || State == eState.OPEN) {
			return;
		}
		State = eState.OPEN_START;

		// 開くアニメーション
		UnityEngine.Events.UnityAction callback = () => {
			State = eState.OPEN;
		};
		GUITween.ValueTo (GetComponent<RectTransform> (), GetComponent<CanvasGroup> (), GUITween.Hash (
			"duration", duration,
			"x", 960,
			"y", 540,
			"width", 1700,
			"height", 900,
			"alpha", 1.0f,
			"ease", GUITween.EaseType.easeInOutSine,
			"callback", callback
		));

		// ブロックを大きくして表示する
		float size = 80.625f;

		for (int i = 0; i < Blocks.Count; i++) {
			if (i == SelectedIndex) {
				size = 107.50f;
			}
			else {
				size = 80.625f;
			}
			Blocks[i].gameObject.SetActive(true);

			GUITween.ValueTo (Blocks [i], null, GUITween.Hash (
				"duration", duration,
				"x", (i % H_NUM - (H_NUM - 1) / 2.0f) * MARGIN_X,
				"y", (i / H_NUM - (V_NUM - 1) / 2.0f) * -MARGIN_Y,
				"scale", new Vector3 (size, size, size),
				"ease", GUITween.EaseType.easeInOutSine
			));
		}

		// The cursor pulse coroutine stops by itself once IsOpen turns false.
		StartCoroutine(StartCursorAnimation());
		MoveCursor(0, 0);
	}

	/// <summary>
	/// Collapses the window to a 300x300 box at (150, 150), stacking every entry at the centre so
	/// that only the selected one stays visible.
	/// </summary>
	public void Close()
	{
		if (State == eState.CLOSE_START || State == eState.CLOSE) {
			return;
		}
		State = eState.CLOSE_START;

		// The key help is refreshed only in the tween callback, after State becomes CLOSE.
		BlockPlateKeyAssist.Close();

		// 閉じるアニメーション
		UnityEngine.Events.UnityAction callback =  () => {
			State = eState.CLOSE;
			PRGameManager.Instance.UpdateKeyHelp();
		};
		GUITween.ValueTo (GetComponent<RectTransform> (), GetComponent<CanvasGroup> (), GUITween.Hash (
			"duration", 0.2f,
			"x", 150,
			"y", 150,
			"width", 300,
			"height", 300,
			"alpha", 1.0f,
			"ease", GUITween.EaseType.easeInOutSine,
			"callback", callback
		));
	
		// ブロックを小さくして非表示する
		float size = 107.50f;
		for (int i = 0; i < Blocks.Count; i++) {
			Blocks[i].gameObject.SetActive(true);
			// Copied into per-iteration locals so each callback deactivates its own entry, not
			// whatever i holds when the tween ends.
			GameObject current = Blocks [i].gameObject;
			// Entries other than the selected one shrink to zero scale and are switched off when
			// their tween ends.
			bool active = i == SelectedIndex;
			callback =  () => {
				current.SetActive(active);
			};

			GUITween.ValueTo (Blocks [i], null, GUITween.Hash (
				"duration", 0.2f,
				"x", 0,
				"y", 0,
				"scale", i==SelectedIndex ? new Vector3 (size, size, size) : Vector3.zero,
				"ease", GUITween.EaseType.easeInOutSine,
				"callback", callback
			));
		}
		Cursor.gameObject.SetActive(false);
	}


	public bool IsOpen()
	{
		// True during OPEN_START, OPEN and CLOSE_START, so a closing window still counts as open
		// until its tween finishes.
		return State != eState.CLOSE && State != eState.NONE;
	}


	public PRGameManager.eBlockId GetBlockID()
	{
		// Needs at least one entry, because SelectedIndex starts at 0.
		return BlockIDs[SelectedIndex];
	}

	private IEnumerator StartCursorAnimation()
	{
		Cursor.gameObject.SetActive(true);
		float time = 0;
		float size = 100;
		while (IsOpen()) {
			time += Time.deltaTime;
			// The cursor side pulses between 140 and 160 with a period of about 3.14 seconds (2π ×
			// 0.5).
			size = 150 + Mathf.Sin(time / 0.5f) * 10;
			Cursor.sizeDelta = new Vector2(size, size);
			yield return null;
		}
		Cursor.gameObject.SetActive(false);
	}

	/// <summary>
	/// Sets every entry's facing: the start entry swaps its sprite for the player's sprite of that
	/// direction, mesh entries tween their rotator to that yaw, and other sprite entries stay as
	/// they are.
	/// </summary>
	public void RotateBlocks(int direction, float time){
		for (int i = 0; i < Blocks.Count; i++) {
			if (BlockIDs[i] == PRGameManager.eBlockId.START) {
				UnityEngine.UI.Image image = Blocks [i].gameObject.GetComponentInChildren<UnityEngine.UI.Image> (true);
				PRPlayer player = PlayerPrefab.GetComponent<PRPlayer> ();
				image.sprite = player.GetSprite (direction);
			}
			else if(Blocks[i].gameObject.GetComponentInChildren<UnityEngine.UI.Image>(true) == null){
				iTween.RotateTo(Blocks[i].GetChild(0).GetChild(0).gameObject, iTween.Hash ("rotation", new Vector3 (0, direction, 0), "time", time, "islocal", true));
			}
		}
		Direction = direction;
	}

	/// <summary>
	/// Lists the ids that TurnBlock can turn, so the hint shown in Update matches what R1 does.
	/// </summary>
	private bool IsTurnBlock()
	{
		switch (BlockIDs[SelectedIndex]) {
		case PRGameManager.eBlockId.START:
			return false;
		case PRGameManager.eBlockId.RED_ARROW_TL:
		case PRGameManager.eBlockId.RED_ARROW_TR:
		case PRGameManager.eBlockId.RED_ARROW_BL:
		case PRGameManager.eBlockId.RED_ARROW_BR:
		case PRGameManager.eBlockId.YELLOW_ARROW_TL:
		case PRGameManager.eBlockId.YELLOW_ARROW_TR:
		case PRGameManager.eBlockId.YELLOW_ARROW_BL:
		case PRGameManager.eBlockId.YELLOW_ARROW_BR:
		case PRGameManager.eBlockId.ARROW_TL:
		case PRGameManager.eBlockId.ARROW_TR:
		case PRGameManager.eBlockId.ARROW_BL:
		case PRGameManager.eBlockId.ARROW_BR:
			return true;

		default:
			return false;
		}
	}

	/// <summary>
	/// Turns each arrow family one step in the cycle BL → TL → TR → BR → BL by replacing the
	/// selected entry with a freshly built one; returns false for start and for any id that is not
	/// an arrow.
	/// </summary>
	public bool TurnBlock(){
		PRGameManager.eBlockId nextId = PRGameManager.eBlockId.NONE;
		switch (BlockIDs[SelectedIndex]) {
		case PRGameManager.eBlockId.START:
			return false;
		case PRGameManager.eBlockId.ARROW_BL:       
			nextId = PRGameManager.eBlockId.ARROW_TL;
			break;
		case PRGameManager.eBlockId.ARROW_BR:       
			nextId = PRGameManager.eBlockId.ARROW_BL; 
			break;
		case PRGameManager.eBlockId.ARROW_TL:       
			nextId = PRGameManager.eBlockId.ARROW_TR; 
			break;
		case PRGameManager.eBlockId.ARROW_TR:       
			nextId = PRGameManager.eBlockId.ARROW_BR;
			break;
		case PRGameManager.eBlockId.RED_ARROW_BL:       
			nextId = PRGameManager.eBlockId.RED_ARROW_TL;
			break;
		case PRGameManager.eBlockId.RED_ARROW_BR:       
			nextId = PRGameManager.eBlockId.RED_ARROW_BL; 
			break;
		case PRGameManager.eBlockId.RED_ARROW_TL:       
			nextId = PRGameManager.eBlockId.RED_ARROW_TR; 
			break;
		case PRGameManager.eBlockId.RED_ARROW_TR:       
			nextId = PRGameManager.eBlockId.RED_ARROW_BR;
			break;
		case PRGameManager.eBlockId.YELLOW_ARROW_BL:       
			nextId = PRGameManager.eBlockId.YELLOW_ARROW_TL;
			break;
		case PRGameManager.eBlockId.YELLOW_ARROW_BR:       
			nextId = PRGameManager.eBlockId.YELLOW_ARROW_BL; 
			break;
		case PRGameManager.eBlockId.YELLOW_ARROW_TL:       
			nextId = PRGameManager.eBlockId.YELLOW_ARROW_TR; 
			break;
		case PRGameManager.eBlockId.YELLOW_ARROW_TR:       
			nextId = PRGameManager.eBlockId.YELLOW_ARROW_BR;
			break;

		default:
			break;
		}

		if (nextId != PRGameManager.eBlockId.NONE) {
			GameObject obj = new GameObject(nextId.ToString());
			RectTransform rect = obj.AddComponent<RectTransform>();
			rect.SetParent(this.transform);
			rect.localPosition = new Vector3(0, 0, 0);
			rect.anchoredPosition = new Vector2(0, 0);
			rect.localRotation = Quaternion.Euler(0, 0, 0);

			// 表示
			GameObject area = new GameObject(BlockSettings[nextId].prefabName);
			area.transform.SetParent(rect);
			area.transform.localPosition = new Vector3(0, 0, -1);
			area.transform.localRotation = Quaternion.Euler(-30, 0, 0);
			area.transform.localScale = new Vector3(1, 1, 1);

			GameObject roteter = new GameObject();
			roteter.transform.SetParent(area.transform);
			roteter.transform.localPosition = Vector3.zero;
			roteter.transform.localRotation = Quaternion.Euler(0, Direction, 0);
			GameObject prefab = (GameObject)Resources.Load(BlockSettings[nextId].prefabName);
			GameObject block = Object.Instantiate(prefab, Vector3.zero, prefab.transform.rotation);
			block.transform.SetParent(roteter.transform);
			block.transform.localRotation = prefab.transform.rotation * Quaternion.Euler(0, 45, 0);
			block.transform.localPosition = Vector3.zero;
			MeshRenderer mr = block.GetComponentInChildren<MeshRenderer>();
			if (mr != null) {
				mr.receiveShadows = false;
			}

			// The replacement keeps the slot and the highlight scale and is placed directly at its
			// grid position, with no tween.
			Destroy(Blocks[SelectedIndex].gameObject);
			Blocks[SelectedIndex] = rect;
			BlockIDs[SelectedIndex] = nextId;
			float size = 107.50f;
			rect.localScale = new Vector3(size, size, size);
			rect.anchoredPosition = new Vector2((SelectedIndex % H_NUM - (H_NUM - 1) / 2.0f) * MARGIN_X, (SelectedIndex / H_NUM - (V_NUM - 1) / 2.0f) * -MARGIN_Y);
			return true;
		}
		return false;
	}

	/// <summary>
	/// An id that is already present is ignored, so the first setting given for an id is the one
	/// kept.
	/// </summary>
	public void AddBlockSetting(PRGameManager.BlockSetting setting){
		if (!BlockSettings.ContainsKey (setting.id)) {
			BlockSettings.Add (setting.id, setting);
		}
	}

	/// <summary>
	/// Adds the id to the save data's unlock list only if absent, so repeated calls leave no
	/// duplicates.
	/// </summary>
	public void UnlockBlock(PRGameManager.eBlockId id){
		if (!SaveData.GetContent ().unlockBlock.Contains ((int)id)) {
			SaveData.GetContent ().unlockBlock.Add ((int)id);
		}
	}
}
