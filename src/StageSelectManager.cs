/*
 * Drives the stage-select screen. It lists up to 14 stages per page, taken either from bundled
 * preset text assets (challenge mode) or from an online query (world mode), and previews the
 * highlighted stage through PRGameManager. On confirm it hands the chosen stage to MainManager and
 * loads the play scene. Update routes input to MoveCursor, MovePage and ChangeMode, which end in
 * LoadStageList or a preview swap. SelectedIndex, PageNum and Mode are written back to MainManager
 * on leaving and read again in Start, so the screen reopens where it was left.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using BrameVex;

public class StageSelectManager : MonoBehaviour 
{
	protected static StageSelectManager instance;

	[SerializeField]
	private RectTransform Cursor;
	[SerializeField]
	private RectTransform Layout;
	private int SelectedIndex;
	[SerializeField]
	private PictoText KeyHelpText;

	[SerializeField]
	private GameObject StageSelectItemPrefab;
	[SerializeField]
	private Text PageNumText;
	[SerializeField]
	private Text SheneTitleText;
	[SerializeField]
	private InfoWindow InfoWindow;
	[SerializeField]
	private DialogWindow DialogWindow;
	[SerializeField]
	private SearchWindow SearchWindow;

	[SerializeField]
	private GameObject NotFoundText;

	/// <summary>
	/// Contents holds the rows' RectTransforms and StageSelectItemList their StageSelectItem
	/// components. Both are added in the same order, so one index addresses both.
	/// </summary>
	[SerializeField]
	private List<RectTransform> Contents = new List<RectTransform>();
	private List<StageSelectItem> StageSelectItemList = new List<StageSelectItem>();

	private eMode Mode;
	private WWWManager.eType SearchType;
	/// <summary>
	/// True when the last online reply held a full page of STAGE_MAX rows; world-mode MovePage only
	/// advances while it is set.
	/// </summary>
	private bool IsNextPage;
	private int PageNum;
	private int PageMax;
	private const int STAGE_MAX = 14;

	private string[] PRESET_STAGE =
	{
		"Stages/stage0000",
		"Stages/stage0001",
		"Stages/stage0002",
		"Stages/stage0003",
		"Stages/stage0004",
		"Stages/stage0005",
		"Stages/stage0006",
		"Stages/stage0007",
		"Stages/stage0008",
		"Stages/stage0009",
		"Stages/stage0010",
		"Stages/stage0011",
		"Stages/stage0012",
		"Stages/stage0013",
		"Stages/stage0014",
		"Stages/stage0015",
		"Stages/stage0016",
		"Stages/stage0017",
		"Stages/stage0018",
		"Stages/stage0019",
		"Stages/stage0020",
		"Stages/stage0021",
		"Stages/stage0022",
		"Stages/stage0023",
		"Stages/stage0024",
		"Stages/stage0025",
		"Stages/stage0026",
		"Stages/stage0027",
		"Stages/stage0028",
	};

	/// <summary>
	/// One block ID per preset stage, in the same order as PRESET_STAGE (29 entries each). The
	/// matching entry is passed to MainManager as UnlockID when a challenge stage starts.
	/// </summary>
	private PRGameManager.eBlockId[] UNLOCK_BLOCK = 
	{
		PRGameManager.eBlockId.TILE_01,
		PRGameManager.eBlockId.TILE_03,
		PRGameManager.eBlockId.TILE_02,
	
		PRGameManager.eBlockId.TILE_09,
		PRGameManager.eBlockId.OBSTACLE_09,
	
		PRGameManager.eBlockId.RED_SWITCH_OFF,
		PRGameManager.eBlockId.YELLOW_SWITCH_OFF,
		PRGameManager.eBlockId.RED_ELEVATOR_DOWN,
		PRGameManager.eBlockId.YELLOW_ELEVATOR_DOWN,
	
		PRGameManager.eBlockId.TILE_05,
		PRGameManager.eBlockId.TILE_06,
		PRGameManager.eBlockId.OBSTACLE_00,
		PRGameManager.eBlockId.OBSTACLE_07,
		PRGameManager.eBlockId.OBSTACLE_08,
	
		PRGameManager.eBlockId.WATER_UP_SWITCH_OFF,
		PRGameManager.eBlockId.WATER_DOWN_SWITCH_OFF,
		PRGameManager.eBlockId.TILE_04,
		PRGameManager.eBlockId.TILE_07,
	
		PRGameManager.eBlockId.OBSTACLE_02,
		PRGameManager.eBlockId.OBSTACLE_05,
		PRGameManager.eBlockId.OBSTACLE_06,
		PRGameManager.eBlockId.TILE_08,
		PRGameManager.eBlockId.OBSTACLE_04,
		PRGameManager.eBlockId.OBSTACLE_01,
	
		PRGameManager.eBlockId.RED_BOMB,
		PRGameManager.eBlockId.YELLOW_BOMB,
		PRGameManager.eBlockId.RED_ARROW_BL,
		PRGameManager.eBlockId.YELLOW_ARROW_BL,
	
		PRGameManager.eBlockId.OBSTACLE_03,
	};

	private enum eMode
	{
		CHALLENGE = 0,
		WORLD,
		MAX
	}

	public static StageSelectManager Instance 
	{
		get 
		{
			// Searches the scene only while nothing is cached; if no instance exists, a warning is
			// logged and null is returned.
			if (instance == null) 
			{
				instance = (StageSelectManager)FindObjectOfType(typeof(StageSelectManager));

				if (instance == null) 
				{
					Debug.LogWarning(typeof(StageSelectManager) + " is nothing");
				}
			}

			return instance;
		}
	}

	void Start () 
	{
		UpdateKeyHelp();

		// Trial builds keep only the first STAGE_MAX presets. This must run before ChangeMode
		// below, because ChangeMode derives PageMax from the array length: (14-1)/14 = 0, a single
		// page, instead of (29-1)/14 = 2.
		if (BrameVex.Utility.isTryal)
		{
			string[] newStageList = new string[STAGE_MAX];
			for(int i = 0; i < newStageList.Length; i++)
			{
				newStageList[i] = PRESET_STAGE[i];
			}
			PRESET_STAGE = newStageList;
		}

		SelectedIndex = MainManager.Instance.StageSelectIndex;
		PageNum = MainManager.Instance.StageSelectPage;
		Mode = (eMode)MainManager.Instance.StageSelectMode;

		// Move 0 keeps the restored mode and plays no sound, and the restored page is passed
		// through.
		ChangeMode(0, PageNum);
	}

	void Update()
	{
		if (DialogWindow.IsOpen() || SearchWindow.IsOpen())
		{
			return;
		}

		if (InputEx.GetButtonDown(InputEx.Button.A))
		{
			if (StageSelectItemList.Count == 0)
			{
				return;
			}

			// 新しいバージョンで作られたステージは選べない
			if (Mode == eMode.WORLD && !StageSelectItemList[SelectedIndex].CheckVersion())
			{
				string message = string.Empty;

				if (BrameVex.Utility.isTryal)
				{
					message = "このステージは新しいバージョンで作成されています\nプレイするために新しいバージョンの体験版をDLしますか？";
				}
				else
				{
					message = "このステージは新しいバージョンで作成されています\nプレイするために新しいバージョンのパッチをDLしますか？";
				}

				DialogWindow.Open
				(
					message,
					() =>
					{
						Application.OpenURL("http://downloads.example/game/index.html?dl");
					},
					() =>
					{
					},
					false
				);
				SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
				return;
			}

			MainManager.Instance.StageFileName = StageSelectItemList[SelectedIndex].GetFileName();
			MainManager.Instance.StageData = StageSelectItemList[SelectedIndex].GetData();
			MainManager.Instance.StageUID = StageSelectItemList[SelectedIndex].GetUID();
			MainManager.Instance.StageOwnerID = StageSelectItemList[SelectedIndex].GetOwnerID();
			MainManager.Instance.Shene = MainManager.eShene.PLAY;
			MainManager.Instance.PreShene = MainManager.eShene.STAGE_SELECT;

			// A challenge row maps to a preset index by row + page × 14, so row 3 on page 1 reads
			// UNLOCK_BLOCK[17]. World stages unlock nothing.
			MainManager.Instance.UnlockID = Mode == eMode.CHALLENGE ? UNLOCK_BLOCK[SelectedIndex + PageNum * STAGE_MAX] : PRGameManager.eBlockId.NONE;
			FadeManager.Instance.LoadLevel("main", 0.5f);

			// Saved so Start restores the same row, page and mode when this scene is loaded again.
			MainManager.Instance.StageSelectIndex = SelectedIndex;
			MainManager.Instance.StageSelectPage = PageNum;
			MainManager.Instance.StageSelectMode = (int)Mode;

			SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
		}
		else if (InputEx.GetButtonDown(InputEx.Button.B))
		{
			MainManager.Instance.Shene = MainManager.eShene.TITLE;
			FadeManager.Instance.LoadLevel("title", 0.5f);

			MainManager.Instance.StageSelectIndex = SelectedIndex;
			MainManager.Instance.StageSelectPage = PageNum;
			MainManager.Instance.StageSelectMode = (int)Mode;
			SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
		}
		else if (InputEx.GetButtonDown(InputEx.Button.X) && Mode == eMode.WORLD)
		{
			SearchWindow.Open();
			UpdateKeyHelp();
			SoundManager.Instance.PlaySE(SoundManager.eSE.MENU);
		}
		else if (InputEx.GetButtonDown(InputEx.Button.L1) && !InputEx.GetButton(InputEx.Button.R1))
		{
			// Each paired button counts only while its opposite is not held, so pressing both
			// directions at once does nothing.
			ChangeMode(-1);
		}
		else if (InputEx.GetButtonDown(InputEx.Button.R1) && !InputEx.GetButton(InputEx.Button.L1))
		{
			ChangeMode(1);
		}
		else if (InputEx.GetButtonRepeat(InputEx.Button.U) && !InputEx.GetButton(InputEx.Button.D))
		{
			MoveCursor(-1);
		}
		else if (InputEx.GetButtonRepeat(InputEx.Button.D) && !InputEx.GetButton(InputEx.Button.U))
		{
			MoveCursor(1);
		}
		else if (InputEx.GetButtonDown(InputEx.Button.L) && !InputEx.GetButton(InputEx.Button.R))
		{
			MovePage(-1);
		}
		else if (InputEx.GetButtonDown(InputEx.Button.R) && !InputEx.GetButton(InputEx.Button.L))
		{
			MovePage(1);
		}
	}

	/// <summary>
	/// Rebuilds the rows for one page. Challenge mode fills them synchronously from Resources.
	/// World mode asks WWWManager for rows starting at page × 14 and builds them in the callback,
	/// so in that mode the list stays empty until the reply arrives.
	/// </summary>
	private void LoadStageList(int page = 0)
	{
		// 一旦リストをクリア
		foreach(RectTransform content in Contents)
		{
			Destroy(content.gameObject);
		}
		// Destroy takes effect at the end of the frame, but clearing both lists here means later
		// code sees only the new rows.
		Contents.Clear();
		StageSelectItemList.Clear();

		if (Mode == eMode.CHALLENGE)
		{
			Loading.Instance.Close();
			// プリセットから読み込み
			for(int i = 0; i < STAGE_MAX; i++)
			{
				int index = i + page * STAGE_MAX;
				// Stops at the end of the array, so the last page of the full list holds only
				// index 28. It also stops at the first asset that fails to load.
				if (index >= PRESET_STAGE.Length)
				{
					break;
				}

				TextAsset data = Resources.Load<TextAsset>(PRESET_STAGE[index]);
				if (data == null)
				{
					break;
				}
				Stage stage = PRGameManager.Instance.Load(data);

				GameObject contentObj = Instantiate(StageSelectItemPrefab, Vector3.zero, Quaternion.Euler(0, 0, 0));
				RectTransform content = contentObj.GetComponent<RectTransform>();
				content.SetParent(Layout);
				content.localScale = Vector3.one;
				Contents.Add(content);

				StageSelectItem item = contentObj.GetComponent<StageSelectItem>();
				// Presets pass zero or null in the positions that world rows fill from the reply
				// (good count, uid, owner and version). Their saved stars are keyed by stage name,
				// while world rows are keyed by uid.
				item.Set(
					stage.name,
					SaveData.GetContent().GetStageResult(stage.name).star,
					false,
					stage,
					null,
					0,
					null,
					null,
					0f);

				StageSelectItemList.Add(item);
			}

			// Keeps the previous row in range when the new page is shorter, e.g. row 10 on a
			// one-row page becomes row 0.
			SelectedIndex = Mathf.Clamp(SelectedIndex, 0, Contents.Count-1);

			PRGameManager.Instance.DeleteStage();
			PRGameManager.Instance.CreateStage(StageSelectItemList[SelectedIndex].GetData());
			PRGameManager.Instance.UpdateZoom(0);

			StageSelectItemList[SelectedIndex].SetSelect(true);
			StageSelectItemList[SelectedIndex].UpdateIcon();

			// The literal 1 selects the uint overload, so MoveCursor runs one frame later. The
			// freshly parented rows, whose positions the cursor reads, get that frame to take
			// their places.
			Utility.Invoke(this,
				() =>
				{
					MoveCursor(0);
				}, 1
			);
		}
		else if (Mode == eMode.WORLD)
		{
			Loading.Instance.Open();

			WWWManager.Instance.GetStageData(
				(list)=>
				{
					Loading.Instance.Close();

					// チャレンジモードに移行した場合、通信終わったときには生成しない
					if (Mode != eMode.WORLD)
					{
						return;
					}

					for(int i = 0; i < STAGE_MAX; i++)
					{
						if (i >= list.Count)
						{
							break;
						}

						Stage stage;
						try
						{
							// A row whose stored JSON fails to parse is skipped, so the page can
							// show fewer rows than the reply held.
							stage = JsonUtility.FromJson<Stage>(list[i].data);
						}
						catch
						{
							continue;
						}

						GameObject contentObj = Instantiate(StageSelectItemPrefab, Vector3.zero, Quaternion.Euler(0, 0, 0));
						RectTransform content = contentObj.GetComponent<RectTransform>();
						content.SetParent(Layout);
						content.localScale = Vector3.one;
						Contents.Add(content);

						StageSelectItem item = contentObj.GetComponent<StageSelectItem>();
						item.Set(
							stage.name,
							SaveData.GetContent().GetStageResult(list[i].uid).star,
							false,
							stage,
							null,
							list[i].good,
							list[i].uid,
							stage.ownerID,
							stage.version);

						StageSelectItemList.Add(item);
					}

					// Trial queries ask for only 5 rows, so this becomes true only if a reply
					// still holds 14.
					IsNextPage = list.Count == STAGE_MAX;
					SelectedIndex = Mathf.Clamp(SelectedIndex, 0, Contents.Count-1);

					PRGameManager.Instance.DeleteStage();

					if (Contents.Count > 0)
					{
						PRGameManager.Instance.CreateStage(StageSelectItemList[SelectedIndex].GetData());
						PRGameManager.Instance.UpdateZoom(0);

						StageSelectItemList[SelectedIndex].SetSelect(true);
						StageSelectItemList[SelectedIndex].UpdateIcon();
						NotFoundText.SetActive(false);

						InfoWindow.Open();

						Utility.Invoke(this,
							() =>
							{
								MoveCursor(0);
							}, 1
						);

						if (BrameVex.Utility.isTryal)
						{
							// 体験版の場合は５つしかないめっせーじ
							NotFoundText.SetActive(true);
							NotFoundText.GetComponent<Text>().text = "体験版では\n５ステージまでしか\n検索できません";
						}
					}
					else
					{
						// みつからなかったメッセージ
						NotFoundText.SetActive(true);
						Cursor.gameObject.SetActive(false);
						InfoWindow.Close();
					}
				}, page * STAGE_MAX, SearchType, BrameVex.Utility.isTryal ? 5 : STAGE_MAX);

			// Clears the preview at once, so the old stage is not shown while the request is
			// pending.
			PRGameManager.Instance.DeleteStage();
		}
	}

	/// <summary>
	/// Moves the highlight by move rows with wrap-around: with 5 rows, -1 from row 0 gives row 4,
	/// and +1 from row 4 gives row 0. Move 0 only refreshes the cursor, icons and info window for
	/// the current row.
	/// </summary>
	private void MoveCursor(int move = 0)
	{
		if (Contents.Count == 0)
		{
			return;
		}

		StageSelectItemList[SelectedIndex].SetSelect(false);
		StageSelectItemList[SelectedIndex].UpdateIcon();

		int preIndex = SelectedIndex;

		int nextIndex = SelectedIndex + move;
		int max = Contents.Count-1;

		if (nextIndex < 0)
		{
			nextIndex = max;
		}

		if (nextIndex > max)
		{
			nextIndex = 0;
		}

		SelectedIndex = nextIndex;

		// On first show the cursor snaps straight to the row, so the tween below starts there
		// instead of sliding in from an old position.
		if (!Cursor.gameObject.activeInHierarchy)
		{
			Cursor.gameObject.SetActive(true);
			Cursor.anchoredPosition = new Vector2(Contents[nextIndex].localPosition.x + Cursor.sizeDelta.x / 2, Contents[nextIndex].localPosition.y + Layout.localPosition.y - Cursor.sizeDelta.y / 2);
		}

		GUITween.ValueTo
		(
			Cursor,
			null,
			GUITween.Hash
			(
			"duration", 0.1f,
			"x", Contents[nextIndex].localPosition.x + Cursor.sizeDelta.x / 2,
			"y", Contents[nextIndex].localPosition.y + Layout.localPosition.y - Cursor.sizeDelta.y / 2,
			"ease",GUITween.EaseType.easeInOutSine
			)
		);

		// ステージ差し替え
		if (preIndex != SelectedIndex)
		{
			// Only a real change rebuilds the preview and plays the sound, so the deferred
			// MoveCursor(0) after each load stays silent.
			PRGameManager.Instance.DeleteStage();
			PRGameManager.Instance.CreateStage(StageSelectItemList[SelectedIndex].GetData());
			PRGameManager.Instance.UpdateZoom(0);

			SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
		}

		StageSelectItemList[SelectedIndex].SetSelect(true);
		StageSelectItemList[SelectedIndex].UpdateIcon();

		InfoWindow.SetOwner(StageSelectItemList[SelectedIndex].GetData().owner);
		InfoWindow.SetGood(StageSelectItemList[SelectedIndex].GetGood());
		InfoWindow.UpdateText();
	}

	/// <summary>
	/// Challenge pages wrap between 0 and PageMax: forward from page 2 of 0..2 goes to page 0.
	/// World pages stop at 0 going back and advance only while IsNextPage is set.
	/// </summary>
	private void MovePage(int move)
	{
		int nextPage = PageNum + move;

		if (Mode == eMode.CHALLENGE)
		{
			if (nextPage < 0)
			{
				nextPage = PageMax;
			}
			if (nextPage > PageMax)
			{
				nextPage = 0;
			}
		}
		else
		{
			if (nextPage < 0)
			{
				nextPage = 0;
			}

			// 先がない場合は移動しない
			if (move > 0 && IsNextPage == false)
			{
				nextPage = PageNum;
			}
		}

		// Reloads only on a real change, so no query is sent at either world-mode edge.
		// SelectedIndex is kept here and clamped by LoadStageList.
		if (PageNum != nextPage)
		{
			PageNum = nextPage;
			LoadStageList(PageNum);
			UpdatePageNum();

			if (move != 0)
			{
				SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
			}

			NotFoundText.SetActive(false);
		}
	}

	/// <summary>
	/// Steps through the two modes with wrap-around, so -1 from CHALLENGE gives WORLD, then reloads
	/// at the given page. PageMax is set only in the challenge branch; world paging relies on
	/// IsNextPage.
	/// </summary>
	private void ChangeMode(int move, int page = 0)
	{
		int nextMode = (int)Mode + move;

		if (nextMode < 0)
		{
			nextMode = 1;
		}

		if (nextMode >= 2)
		{
			nextMode = 0;
		}

		Mode = (eMode)nextMode;

		switch (Mode)
		{
		default:
		case eMode.CHALLENGE:
			PageMax = (PRESET_STAGE.Length -1) / STAGE_MAX;
			SheneTitleText.text = "チャレンジ";

			InfoWindow.Close();
			break;
		case eMode.WORLD:
			SheneTitleText.text = "みんなのステージ";
			// Placeholder owner and a zero good count stay until the deferred MoveCursor fills in
			// the selected row.
			InfoWindow.SetOwner("？？？");
			InfoWindow.SetGood(0);
			InfoWindow.UpdateText();
			InfoWindow.Open();
			break;
		}

		PageNum = page;
		LoadStageList(PageNum);
		UpdatePageNum();
		UpdateKeyHelp();

		NotFoundText.SetActive(false);

		if (move != 0)
		{
			SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
		}
	}

	/// <summary>
	/// The bracketed numbers are tags rendered by PictoText after KeyHelpConv shifts them for
	/// keyboard play. Challenge help omits the search button.
	/// </summary>
	public void UpdateKeyHelp()
	{
		string helpText;
		if (Mode == eMode.CHALLENGE)
		{
			helpText = "[8]選択 [0]決定 [1]戻る [3]ズーム [4][5]モード変更 [6][7]回転";
		}
		else if (SearchWindow.IsOpen())
		{
			helpText = "[13]選択 [0]決定 [1]戻る [3]ズーム [6][7]回転";
		}
		else
		{
			helpText = "[8]選択 [0]決定 [1]戻る [2]検索条件変更 [3]ズーム [4][5]モード変更 [6][7]回転";
		}
		helpText = Utility.KeyHelpConv(helpText);
		KeyHelpText.SetText(helpText);
	}

	/// <summary>
	/// Both numbers are padded to two characters, so page 0 with PageMax 2 shows " 1/ 3". World
	/// mode shows ? because its total is not known.
	/// </summary>
	public void UpdatePageNum()
	{
		switch (Mode)
		{
		default:
		case eMode.CHALLENGE:
			PageNumText.text = string.Format("{0,2}/{1,2}",PageNum + 1, PageMax + 1);
			break;
		case eMode.WORLD:
			PageNumText.text = string.Format("{0,2}/ ?",PageNum + 1);
			break;
		}
	}

	/// <summary>
	/// Reloads the current page under the new ordering. The label is picked from four strings by
	/// the enum's integer value.
	/// </summary>
	public void SetSearchType(WWWManager.eType type)
	{
		SearchType = type;
		LoadStageList(PageNum);

		string[] str =
		{
			"新しい順",
			"古い順",
			"遊ばれている順",
			"そーなのかー順",
		};

		InfoWindow.SetSearch(str[(int)type]);
	}
}
