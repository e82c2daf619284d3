/*
 * Runs a grid block-puzzle stage. A [x][y][z] grid of block ids (BlockIdList, where z is height)
 * is kept in step with the spawned GameObjects (BlockList), and DeleteStage followed by
 * CreateStage rebuilds both from a Stage record. Update works as a state machine: OPEN picks put,
 * edit or stage-select mode from MainManager, PUT and EDIT move a cursor to place, remove or
 * flood-fill blocks, and RUN lets the player walk until a retry or a clear. In put mode the blocks
 * come from a rotating plate, and each placement is logged for undo and replay. Awake must fill
 * BlockSettings first, because most methods look ids up there.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using BrameVex;
using System.Text;
using System.IO;

public class PRGameManager : MonoBehaviour
{
	/// <summary>
	/// Stage files store these numeric values, because CreateStage casts the saved ints back to
	/// this enum. A member without an explicit value takes the previous value plus one, so ARROW_TL
	/// is 10 and ELEVATOR_DUMMY is 36, and inserting a member would renumber every later one.
	/// </summary>
	public enum eBlockId
	{
		NONE = 0,
		START = 1,
		GOAL,
		STAR,

		/// <summary>
		/// BLOCK has no entry in BlockSettings, so CreateStage stores the id but spawns nothing for
		/// it.
		/// </summary>
		BLOCK = 9,

		ARROW_TL,
		ARROW_TR,
		ARROW_BL,
		ARROW_BR,

		RED_SWITCH_OFF,
		RED_SWITCH_ON,

		YELLOW_SWITCH_OFF,
		YELLOW_SWITCH_ON,

		RED_BOMB,
		YELLOW_BOMB,

		RED_ELEVATOR_DOWN,
		RED_ELEVATOR_UP,

		YELLOW_ELEVATOR_DOWN,
		YELLOW_ELEVATOR_UP,

		RED_ARROW_TL,
		RED_ARROW_TR,
		RED_ARROW_BL,
		RED_ARROW_BR,

		YELLOW_ARROW_TL,
		YELLOW_ARROW_TR,
		YELLOW_ARROW_BL,
		YELLOW_ARROW_BR,

		WATER_UP_SWITCH_OFF,
		WATER_UP_SWITCH_ON,

		WATER_DOWN_SWITCH_OFF,
		WATER_DOWN_SWITCH_ON,

		/// <summary>
		/// Occupies the cell above a raised elevator. AddStageBlock and ChangeStageBlock put it
		/// there, and DeleteStageBlock removes it together with its elevator.
		/// </summary>
		ELEVATOR_DUMMY,

		TILE_00 = 50,
		TILE_01,
		TILE_02,
		TILE_03,
		TILE_04,
		TILE_05,
		TILE_06,
		TILE_07,
		TILE_08,
		TILE_09,

		OBSTACLE_00 = 100,
		OBSTACLE_01,
		OBSTACLE_02,
		OBSTACLE_03,
		OBSTACLE_04,
		OBSTACLE_05,
		OBSTACLE_06,
		OBSTACLE_07,
		OBSTACLE_08,
		OBSTACLE_09,
	}

	/// <summary>
	/// Each value is a yaw in degrees: the camera turns to its negation, 3D plate icons turn to it,
	/// and cursor input is rotated by it. NONE only marks "no change" in Update.
	/// </summary>
	enum eDirection
	{
		NONE	= -1,
		BL		=  0,
		BR		= -90,
		TL		=  90,
		TR		= 180,
	}

	/// <summary>
	/// WORLD fits the whole stage into view; CURSOR and PLAYER keep following their target every
	/// frame (see StartZoom).
	/// </summary>
	enum eZoom
	{
		WORLD = 0,
		CURSOR,
		PLAYER,
	}

	public enum eWaterType
	{
		WATER = 0,
		MAGMA,

		MAX,
	}

	/// <summary>
	/// OPEN is the state before Update has chosen a mode from MainManager; PUT, EDIT and RUN are
	/// the states Update acts on.
	/// </summary>
	enum eState
	{
		OPEN = 0,
		PUT,
		RUN,
		GAMEOVER,
		CLEAR,
		EDIT,
		STAGE_SELECT,
	}

	/// <summary>
	/// Each value is used as an index into the Effects list, so the order must match the names set
	/// in the inspector; RunEffect skips indices past the end of that list.
	/// </summary>
	enum eEffect
	{
		EXPROSION = 0,
		STAR,
		WATER,
		SWITCH,
	}

	/// <summary>
	/// Per-id rules registered in Awake. isSprite marks blocks that plates show as an Image and
	/// that GetHeight skips. isMovable marks cells the player may stand in. cursorOffset lifts the
	/// cursor, in levels, when such a block is just above it. isPut marks ids that may occupy the
	/// target cell, and the cell below it, when a block is put.
	/// </summary>
	[System.Serializable]
	public struct BlockSetting
	{
		public eBlockId id;
		public string	prefabName;
		public bool		isSprite;
		public bool		isMovable;
		public float	cursorOffset;
		public bool		isTurn;
		public bool		isPut;

		public BlockSetting( eBlockId id, string prefabName, bool isSprite, bool isMovable, float cursorOffset, bool isTurn, bool isPut )
		{
			this.id				= id;
			this.prefabName		= prefabName;
			this.isSprite		= isSprite;
			this.isMovable		= isMovable;
			this.cursorOffset	= cursorOffset;
			this.isTurn			= isTurn;
			this.isPut			= isPut;
		}
	}

	/// <summary>
	/// One plate entry: the plate's UI rect, the block id it hands out and its sort key. pos is
	/// filled in only once the block has been put on the grid, so undo and retry know where it
	/// went.
	/// </summary>
	public struct PutBlock
	{
		public RectTransform	rect;
		public eBlockId			id;
		public int				sort;

		public Vector3			pos;

		public PutBlock( RectTransform rect, eBlockId id, int sort )
		{
			this.rect = rect;
			this.id = id;
			this.sort = sort;

			this.pos = Vector3.zero;
		}

		public void SetPos( Vector3 pos )
		{
			this.pos = pos;
		}
	}

	/// <summary>
	/// Lazily found singleton. The getter searches the scene once, and if no instance exists it
	/// logs a warning and returns null.
	/// </summary>
	protected static PRGameManager	instance;

	public static PRGameManager Instance
	{
		get
		{
			if( instance == null )
			{
				instance = (PRGameManager)FindObjectOfType( typeof(PRGameManager) );

				if( instance == null )
				{
					Debug.LogWarning( typeof(PRGameManager) + " is nothing" );
				}
			}
			return instance;
		}
	}

	[SerializeField]
	GameObject		StageRoot;
	[SerializeField]
	GameObject		CameraRoot;

	[SerializeField]
	PRCursor		Cursor;
	[SerializeField]
	Projector		CursorProjector;
	[SerializeField]
	Color			CursorActiveColor;
	[SerializeField]
	Color			CursorInvalidColor;
	[SerializeField]
	GameObject		CursorCanvasRoot;
	[SerializeField]
	Slider			CursorSlider;
	[SerializeField]
	Image			CursorSliderCircle;
	[SerializeField]
	CanvasGroup		CursorSliderCanvasGroup;
	[SerializeField]
	KeyAssist		CursorKeyAssist;

	[SerializeField]
	KeyAssist		BlockPlateKeyAssist;

	/// <summary>
	/// Cursor cell in grid units: x and y pick the column, and z is the level of the surface it
	/// rests on, so blocks are put at z + 1.
	/// </summary>
	Vector3			CursorPos	= new Vector3();

	/// <summary>
	/// Set from the START block when the stage is built or a start is placed. Cleared when the
	/// start is deleted in the editor or caught by a bomb, and several paths check it for null.
	/// </summary>
	PRPlayer		Player;

	[SerializeField]
	GameObject		WaterRoot;
	[SerializeField]
	GameObject		Water;
	[SerializeField]
	GameObject		Magma;
	/// <summary>
	/// Water or magma level in grid levels. With magma, cells below this level cannot take blocks
	/// and GetHeight stops the cursor there. SetWaterHeight keeps it between 1 and 9.
	/// </summary>
	[SerializeField]
	float			WaterHeight	= 1.0f;

	eWaterType		WaterType	= eWaterType.WATER;

	/// <summary>
	/// Grid positions of the stars. CreateStage rebuilds this list, and edit-mode placement keeps
	/// it at three or fewer; IsPlayableStar needs exactly three.
	/// </summary>
	List<Vector3>	StarPosList	= new List<Vector3>();

	/// <summary>
	/// Stars collected in the current run; OnStar increments it and UpdateStar shows that many
	/// icons.
	/// </summary>
	int				StarNum		= 0;

	[SerializeField]
	GameObject		WorldCanvas;

	/// <summary>
	/// Index into BlockPlate of the plate the next put uses; UpdateBlockPlates wraps it into range.
	/// </summary>
	int BlockSelected;

	[SerializeField]
	Text			StageTitleText;
	[SerializeField]
	PictoText		KeyHelpText;
	[SerializeField]
	PRWorningWindow	WorningWindow;
	[SerializeField]
	PRSelectWindow	SelectWindow;
	[SerializeField]
	PREditorMenu	EditorMenuWindow;
	[SerializeField]
	NameEntry		NameEntryWindow;
	[SerializeField]
	DialogWindow	DialogWindow;

	/// <summary>
	/// Filled once in Awake. Most lookups index it directly, so an id with no entry would throw
	/// KeyNotFoundException at that lookup.
	/// </summary>
	Dictionary<eBlockId, BlockSetting>		BlockSettings	 = new Dictionary<eBlockId, BlockSetting>();
	/// <summary>
	/// Spawned objects per cell, indexed [x][y][z] like BlockIdList, with null in empty cells. The
	/// two grids must be changed together.
	/// </summary>
	List<List<List<GameObject>>>			BlockList		 = new List<List<List<GameObject>>>();
	List<List<List<eBlockId>>>				BlockIdList		 = new List<List<List<eBlockId>>>();
	/// <summary>
	/// Fixed 15 by 15 by 9 scratch grid used by SetMapSize. It keeps its contents between resizes,
	/// so blocks cut off by shrinking can come back on growing.
	/// </summary>
	List<List<List<eBlockId>>>				TmpBlockIdList	 = new List<List<List<eBlockId>>>();
	List<PRSprite>							SpriteList		 = new List<PRSprite>();

	/// <summary>
	/// Blocks put in the current attempt, in placement order, each with its grid position. B uses
	/// it for undo, and a retry uses it to replay the same blocks.
	/// </summary>
	List<PutBlock>							PutedBlockList	 = new List<PutBlock>();
	/// <summary>
	/// Blocks still to be put, kept sorted by sort key; AddBlockPlate refuses more than nine.
	/// </summary>
	List<PutBlock>							BlockPlate		 = new List<PutBlock>();

	/// <summary>
	/// UpdateBG shows element 0 outside edit mode and element 1 in edit mode.
	/// </summary>
	[SerializeField]
	List<GameObject>						BackGrounds		 = new List<GameObject>();

	[SerializeField]
	List<string>							Effects			 = new List<string>();

	/// <summary>
	/// UpdateStar only acts when this list holds exactly three icons.
	/// </summary>
	[SerializeField]
	List<RectTransform>						Stars			 = new List<RectTransform>();

	/// <summary>
	/// Stage record being played or edited; ParseData writes the live grid back into it before
	/// saving.
	/// </summary>
	Stage Data;
	/// <summary>
	/// Grid sizes read from Data in CreateStage. DeleteStage sets them to zero, which makes
	/// UpdateZoom do nothing.
	/// </summary>
	int Xnum;
	int Ynum;
	int Znum;

	/// <summary>
	/// Current camera yaw. It starts as BL, the enum's zero value.
	/// </summary>
	eDirection	Direction;
	eState		State		= eState.OPEN;
	eZoom		Zoom		= eZoom.PLAYER;
	Coroutine	ZoomCoroutine;

	/// <summary>
	/// Set when the cursor has just moved to a new cell, so holding A or B in edit mode puts or
	/// removes a block on every cell passed over; cleared once acted on.
	/// </summary>
	bool		IsMovedToPut;
	/// <summary>
	/// True only after a fresh A or B press in the current cell. Long-press fills need it, and
	/// moving the cursor clears it, so a drag never turns into a fill.
	/// </summary>
	bool		IsFillArmed;

	/// <summary>
	/// Set by StartEditMode and not reset in this class, so a clear or Back from a test run returns
	/// to the editor.
	/// </summary>
	bool		IsEditor;

	/// <summary>
	/// Name of the stage file under Application.persistentDataPath; empty for stages loaded from a
	/// TextAsset.
	/// </summary>
	string		FileName	= string.Empty;

	/// <summary>
	/// Save passes this to SaveData.encode and both Load overloads pass it to SaveData.decode, so
	/// all three must use the same key.
	/// </summary>
	const string EncryptKey = "ENCR_KEY";

	/// <summary>
	/// World units per grid step: one per column and a quarter per level, as GetPosition applies
	/// them.
	/// </summary>
	const float BlockSize   = 1.0f;
	const float BlockHeight = 0.25f;

	/// <summary>
	/// Dictionary.Add throws on a duplicate id, so each id may be registered only once.
	/// </summary>
	void AddBlockSetting( eBlockId id, string prefabName, bool isSprite = false, bool isMovable = false, float cursorOffset = 0, bool isTurn = false, bool isPut = true )
	{
		this.BlockSettings.Add( id, new BlockSetting(id, prefabName, isSprite, isMovable, cursorOffset, isTurn, isPut) );
	}

	/// <summary>
	/// Registers every block kind before anything reads BlockSettings, then empties the resize
	/// scratch grid and hides the star icons.
	/// </summary>
	void Awake()
	{
		// NONE is movable and, by the default, puttable, so empty cells can be walked through and
		// built into.
		AddBlockSetting( eBlockId.NONE				, string.Empty					  , false	, true);
		// Start, goal and star are movable sprites with isPut false, so nothing can be put into or
		// onto their cells.
		AddBlockSetting( eBlockId.START				, "Blocks/Player"				  , true	, true , 5.0f, true, false );
		AddBlockSetting( eBlockId.GOAL				, "Blocks/Goal"					  , true	, true , 4.0f, false, false );
		AddBlockSetting( eBlockId.STAR				, "Blocks/Star"					  , true	, true , 2.0f, false, false );
		
		// Arrows take the default isPut of true, so they may support a newly put block.
		AddBlockSetting( eBlockId.ARROW_BL			, "Blocks/Arrow00"				  , false	, false, 0, true );
		AddBlockSetting( eBlockId.ARROW_BR			, "Blocks/Arrow01"				  , false	, false, 0, true );
		AddBlockSetting( eBlockId.ARROW_TR			, "Blocks/Arrow02"				  , false	, false, 0, true );
		AddBlockSetting( eBlockId.ARROW_TL			, "Blocks/Arrow03"				  , false	, false, 0, true );
		AddBlockSetting( eBlockId.RED_ARROW_BL		, "Blocks/Arrow04"				  , false	, false, 0, true );
		AddBlockSetting( eBlockId.RED_ARROW_BR		, "Blocks/Arrow05"				  , false	, false, 0, true );
		AddBlockSetting( eBlockId.RED_ARROW_TR		, "Blocks/Arrow06"				  , false	, false, 0, true );
		AddBlockSetting( eBlockId.RED_ARROW_TL		, "Blocks/Arrow07"				  , false	, false, 0, true );
		AddBlockSetting( eBlockId.YELLOW_ARROW_BL	, "Blocks/Arrow08"				  , false	, false, 0, true );
		AddBlockSetting( eBlockId.YELLOW_ARROW_BR	, "Blocks/Arrow09"				  , false	, false, 0, true );
		AddBlockSetting( eBlockId.YELLOW_ARROW_TR	, "Blocks/Arrow10"				  , false	, false, 0, true );
		AddBlockSetting( eBlockId.YELLOW_ARROW_TL	, "Blocks/Arrow11"				  , false	, false, 0, true );

		// Switches have isPut false: a block can go neither into their cell nor on top of them.
		AddBlockSetting( eBlockId.RED_SWITCH_OFF	, "Blocks/Switch00"				  , false	, false, 0, false, false );
		AddBlockSetting( eBlockId.RED_SWITCH_ON		, "Blocks/Switch01"				  , false	, false, 0, false, false );
		AddBlockSetting( eBlockId.YELLOW_SWITCH_OFF	, "Blocks/Switch02"				  , false	, false, 0, false, false );
		AddBlockSetting( eBlockId.YELLOW_SWITCH_ON	, "Blocks/Switch03"				  , false	, false, 0, false, false );
		AddBlockSetting( eBlockId.WATER_UP_SWITCH_OFF	, "Blocks/Switch04"				  , false	, false, 0, false, false );
		AddBlockSetting( eBlockId.WATER_UP_SWITCH_ON	, "Blocks/Switch05"				  , false	, false, 0, false, false );
		AddBlockSetting( eBlockId.WATER_DOWN_SWITCH_OFF	, "Blocks/Switch06"				  , false	, false, 0, false, false );
		AddBlockSetting( eBlockId.WATER_DOWN_SWITCH_ON	, "Blocks/Switch07"				  , false	, false, 0, false, false );

		AddBlockSetting( eBlockId.TILE_00			, "Blocks/Tile00"				  , false	, false , 0, false, true );
		AddBlockSetting( eBlockId.TILE_01			, "Blocks/Tile01"				  , false	, false , 0, false, true );
		AddBlockSetting( eBlockId.TILE_02			, "Blocks/Tile02"				  , false	, false , 0, false, true );
		AddBlockSetting( eBlockId.TILE_03			, "Blocks/Tile03"				  , false	, false , 0, false, true );
		AddBlockSetting( eBlockId.TILE_04			, "Blocks/Tile04"				  , false	, false , 0, false, true );
		AddBlockSetting( eBlockId.TILE_05			, "Blocks/Tile05"				  , false	, false , 0, false, true );
		AddBlockSetting( eBlockId.TILE_06			, "Blocks/Tile06"				  , false	, false , 0, false, true );
		AddBlockSetting( eBlockId.TILE_07			, "Blocks/Tile07"				  , false	, false , 0, false, true );
		AddBlockSetting( eBlockId.TILE_08			, "Blocks/Tile08"				  , false	, false , 0, false, true );
		AddBlockSetting( eBlockId.TILE_09			, "Blocks/Tile09"				  , false	, false , 0, false, true );

		// Obstacles are non-movable sprites, so IsMovable treats their whole column as blocked.
		AddBlockSetting( eBlockId.OBSTACLE_00		, "Blocks/Obstacle00"			  , true	, false , 5.0f, false, false );
		AddBlockSetting( eBlockId.OBSTACLE_01		, "Blocks/Obstacle01"			  , true	, false , 5.0f, false, false );
		AddBlockSetting( eBlockId.OBSTACLE_02		, "Blocks/Obstacle02"			  , true	, false , 5.0f, false, false );
		AddBlockSetting( eBlockId.OBSTACLE_03		, "Blocks/Obstacle03"			  , true	, false , 5.0f, false, false );
		AddBlockSetting( eBlockId.OBSTACLE_05		, "Blocks/Obstacle05"			  , true	, false , 5.0f, false, false );
		AddBlockSetting( eBlockId.OBSTACLE_04		, "Blocks/Obstacle04"			  , true	, false , 5.0f, false, false );
		AddBlockSetting( eBlockId.OBSTACLE_06		, "Blocks/Obstacle06"			  , true	, false , 5.0f, false, false );
		AddBlockSetting( eBlockId.OBSTACLE_09		, "Blocks/Obstacle09"			  , true	, false , 5.0f, false, false );
		AddBlockSetting( eBlockId.OBSTACLE_07		, "Blocks/Obstacle07"			  , true	, false , 5.0f, false, false );
		AddBlockSetting( eBlockId.OBSTACLE_08		, "Blocks/Obstacle08"			  , true	, false , 5.0f, false, false );
		
		AddBlockSetting( eBlockId.RED_BOMB			, "Blocks/Bomb00"				  , true	, false , 2.0f, false, false );
		AddBlockSetting( eBlockId.YELLOW_BOMB		, "Blocks/Bomb01"				  , true	, false , 2.0f, false, false );

		AddBlockSetting( eBlockId.RED_ELEVATOR_DOWN	, "Blocks/Elevator00"			  , false	, false , 0, false, false );
		AddBlockSetting( eBlockId.RED_ELEVATOR_UP	, "Blocks/Elevator01"			  , false	, false , 0, false, false );
		AddBlockSetting( eBlockId.YELLOW_ELEVATOR_DOWN,  "Blocks/Elevator02"			  , false	, false , 0, false, false );
		AddBlockSetting( eBlockId.YELLOW_ELEVATOR_UP,  "Blocks/Elevator03"			  , false	, false , 0, false, false );

		AddBlockSetting( eBlockId.ELEVATOR_DUMMY,	"Blocks/Dummy"					  , false, false, 0, false, false );

		// 15 by 15 columns of 9 levels: the largest grid SetMapSize copies through.
		for( int i=0; i<15; i++ )
		{
			List<List<eBlockId>> _columns = new List<List<eBlockId>>();
			for( int j=0; j<15; j++ )
			{
				List<eBlockId> _column = new List<eBlockId>();
				for( int k=0; k<9; k++ )
				{
					_column.Add( eBlockId.NONE );
				}
				_columns.Add( _column );
			}
			TmpBlockIdList.Add( _columns );
		}

		UpdateStar();
	}

	void Update()
	{
		// This branch runs only once, because each Start*Mode call changes State and the next
		// frame takes another branch.
		if( State == eState.OPEN )
		{
			if( MainManager.Instance.Shene == MainManager.eShene.PLAY )
			{
				StartPutMode( MainManager.Instance.StageData );
				SoundManager.Instance.PlayBGM( SoundManager.eBGM.PLAY );
			}
			else if( MainManager.Instance.Shene == MainManager.eShene.EDIT )
			{
				StartEditMode( Load( MainManager.Instance.StageFileName ) );
				SoundManager.Instance.PlayBGM( SoundManager.eBGM.EDIT );
			}
			else
			{
				StartStageSelectMode();
				SoundManager.Instance.PlayBGM( SoundManager.eBGM.TITLE );
			}

		}
		else if( State == eState.PUT || State == eState.EDIT )
		{
			// While any modal window is open it takes the input, so grid editing pauses.
			if( SelectWindow.IsOpen() || EditorMenuWindow.IsOpen() || NameEntryWindow.IsOpen() || DialogWindow.IsOpen() )
			{
				return;
			}

			// A fresh A press puts a block. In edit mode, holding A after the cursor has moved to
			// a new cell also puts one, which lets the player paint a path.
			if( InputEx.GetButtonDown( InputEx.Button.A ) || State == eState.EDIT && IsMovedToPut && InputEx.GetButton( InputEx.Button.A ) )
			{
				IsMovedToPut = false;

				var _x = Mathf.RoundToInt( CursorPos.x );
				var _y = Mathf.RoundToInt( CursorPos.y );
				// The new block goes one level above the surface the cursor rests on.
				var _z = Mathf.RoundToInt( CursorPos.z ) + 1;

				// Rejects a put at the top level, into or onto a cell whose kind is not puttable,
				// with no plate left in put mode, or below the magma level. The height test comes
				// first, so the grid is never read past Znum. Example: cursor at level 2 with
				// magma height 4 gives _z 3, and 3 < 4 cancels.
				if( _z >= Znum || !BlockSettings[ BlockIdList[_x][_y][_z] ].isPut || !BlockSettings[ BlockIdList[_x][_y][_z-1] ].isPut || (BlockPlate.Count==0&&State==eState.PUT) || (WaterType == eWaterType.MAGMA && _z < WaterHeight) )
				{
					SoundManager.Instance.PlaySE( SoundManager.eSE.CANCEL );
					return;
				}

				// Only a fresh press arms the long-press fill; a drag put leaves it off.
				IsFillArmed = InputEx.GetButtonDown( InputEx.Button.A );

				eBlockId _setId;
				if( State == eState.PUT )
				{
					_setId = BlockPlate[BlockSelected].id;
				}
				else
				{
					_setId = BlockSettings[SelectWindow.GetBlockID()].id;
					// Start and goal are unique, so any existing one is removed before the new one
					// is put.
					if( _setId == eBlockId.START )
					{
						DeleteStageBlock( eBlockId.START );
					}
					else if( _setId == eBlockId.GOAL )
					{
						DeleteStageBlock( eBlockId.GOAL );
					}
					else if( _setId == eBlockId.STAR )
					{
						// Keeps at most three stars: a fourth put removes the oldest, so stars put
						// at A, B, C and then D leave B, C, D.
						StarPosList.Add( new Vector3(_x, _y, _z) );
						if( StarPosList.Count > 3 )
						{
							DeleteStageBlock( StarPosList[0] );
							StarPosList.RemoveAt( 0 );
						}
					}
				}

				GameObject _block = AddStageBlock( _x, _y, _z, _setId );
				if( _setId == eBlockId.START )
				{
					Player = _block.GetComponent<PRPlayer>();
				}

				// The plate entry is copied together with the put position, so undo and retry can
				// find it; then the plate itself is removed and the ring re-laid.
				if( State == eState.PUT )
				{
					var _put = new PutBlock(BlockPlate[BlockSelected].rect, BlockPlate[BlockSelected].id, BlockPlate[BlockSelected].sort);
					_put.SetPos( new Vector3(_x, _y, _z) );
					PutedBlockList.Add( _put );
					DeleteBlockPlate( BlockSelected );
				}

				// Re-seats the cursor on the new surface, which now includes the block just put.
				UpdateCursor( _x, _y, GetHeight(_x, _y, false) );
				UpdateKeyHelp();

				SoundManager.Instance.PlaySE( SoundManager.eSE.PUT );
				return;
			}
			else
			{
				// Shows the long-press progress ring while A or B has passed 0.1 of its hold
				// progress and the press armed a fill.
				if( ( InputEx.GetButtonLongProgress( InputEx.Button.A ) > 0.1f || InputEx.GetButtonLongProgress( InputEx.Button.B ) > 0.1f ) && IsFillArmed )
				{
					if( CursorSliderCanvasGroup.alpha == 0 )
					{
						CursorSliderCanvasGroup.alpha = 1;
					}
					CursorSliderCircle.fillAmount = Mathf.Max( InputEx.GetButtonLongProgress( InputEx.Button.A ), InputEx.GetButtonLongProgress( InputEx.Button.B ) );
				}
				else
				{
					if( CursorSliderCanvasGroup.alpha > 0 )
					{
						CursorSliderCanvasGroup.alpha = 0;
					}
				}


				if( State == eState.EDIT )
				{
					// Long A flood-fills outward from the cursor with the block chosen in the
					// select window.
					if( InputEx.GetButtonLong( InputEx.Button.A ) && IsFillArmed )
					{
						var _rootX = Mathf.RoundToInt( CursorPos.x );
						var _rootY = Mathf.RoundToInt( CursorPos.y );
						// The root level is the topmost occupied cell in the column, whatever its
						// kind.
						var _z = GetHeight( _rootX, _rootY, true );

						var _fillId = BlockSettings[SelectWindow.GetBlockID()].id;

						if( _fillId == eBlockId.START || _fillId == eBlockId.GOAL || _fillId == eBlockId.STAR )
						{
							SoundManager.Instance.PlaySE( SoundManager.eSE.CANCEL );
							return;
						}

						UnityAction<int, int, int, bool> FillBlock = null;
						// The root call is forced, because its own cell is occupied. Every other
						// cell is filled only when it is in range and empty and rests on a
						// non-empty, puttable block. Filled cells turn non-empty at once, which
						// stops the recursion from revisiting them, and the four-way spread stays
						// at the root's level.
						FillBlock = delegate( int x, int y, int z, bool force )
						{
							if( x < 0 || x >= Xnum || y < 0 || y >= Ynum || z < 0 || z >= Znum || ( BlockIdList[x][y][z] != eBlockId.NONE || BlockIdList[x][y][z-1] == eBlockId.NONE || !BlockSettings[BlockIdList[x][y][z-1]].isPut) && !force )
							{
								return;
							}

							if( !force )
							{
								// The delay grows with Manhattan distance from the root at 0.05 s
								// per step, so the fill ripples outward: a cell 3 across and 2 up
								// appears after 0.25 s.
								var _delay = (Mathf.Abs(_rootX-x)+Mathf.Abs(_rootY-y))*0.05f;
								AddStageBlock( x, y, z, _fillId, _delay );
								SoundManager.Instance.PlaySE( SoundManager.eSE.PUT, _delay );
							}

							FillBlock( x-1, y, z, false );
							FillBlock( x+1, y, z, false );
							FillBlock( x, y-1, z, false );
							FillBlock( x, y+1, z, false );
						};

						FillBlock( _rootX, _rootY, _z, true );

						UpdateCursor( _rootX, _rootY, GetHeight( _rootX, _rootY, false ) );
					}
				}

				// B removes a block, either on a fresh press or, in edit mode, while held after a
				// cursor move.
				if( InputEx.GetButtonDown( InputEx.Button.B ) || State == eState.EDIT && IsMovedToPut && InputEx.GetButton( InputEx.Button.B ) )
				{
					IsMovedToPut = false;

					Vector3 _pos;
					PutBlock _putBlock;
					if( State == eState.PUT )
					{
						// With nothing put yet, B asks to leave the stage instead.
						if( PutedBlockList.Count == 0 )
						{
							Back();
							return;
						}
						// Undo takes the last put block by default, but a put block on top at the
						// cursor's column takes priority, so the player can pick back a specific
						// block.
						_putBlock = PutedBlockList[PutedBlockList.Count-1];
						_pos = _putBlock.pos;

						Vector3 _cur = new Vector3( CursorPos.x, CursorPos.y, GetHeight(CursorPos.x, CursorPos.y, true) );
						foreach( var p in PutedBlockList )
						{
							if( p.pos == _cur )
							{
								_putBlock = p;
								_pos = _cur;
							}
						}

						// Remove compares struct fields, so it drops the first entry equal to the
						// chosen one.
						PutedBlockList.Remove( _putBlock );
					}
					else
					{
						_putBlock = new PutBlock();
						_pos = new Vector3( CursorPos.x, CursorPos.y, GetHeight(CursorPos.x, CursorPos.y, true) );
						// Level 0 is refused here, so the floor row cannot be erased with B.
						if( Mathf.RoundToInt(_pos.z) == 0 )
						{
							return;
						}
					}

					IsFillArmed = InputEx.GetButtonDown( InputEx.Button.B );

					int _x = Mathf.RoundToInt( _pos.x );
					int _y = Mathf.RoundToInt( _pos.y );
					int _z = Mathf.RoundToInt( _pos.z );

					var _blockId = BlockIdList[_x][_y][_z];
					if( State == eState.PUT )
					{
						// The block goes back onto the plate with its old sort key, so it returns
						// to its earlier slot, and the layout call is told the count grew by one.
						AddBlockPlate( _blockId, _putBlock.sort );
						UpdateBlockPlates( 0, 1, -1 );
					}
					else
					{
						if( WaterType == eWaterType.MAGMA && _z < WaterHeight )
						{
							SoundManager.Instance.PlaySE( SoundManager.eSE.CANCEL );
							return;
						}

						// Player is cleared before deleting, because DeleteStageBlock refuses to
						// delete the cell that holds the current Player.
						if( _blockId == eBlockId.START )
						{
							Player = null;
						}
						else if( _blockId == eBlockId.STAR )
						{
							StarPosList.Remove(_pos);
						}
					}

					// The block's data is removed at once; the object shrinks and is destroyed a
					// second later.
					DeleteStageBlock( _pos );

					// The cursor needs a refresh only when the removed block was in its column.
					if( _x == Mathf.RoundToInt( CursorPos.x ) && _y == Mathf.RoundToInt( CursorPos.y ) )
					{
						UpdateCursor( _x, _y, GetHeight( _x, _y, false ) );
					}

					UpdateKeyHelp();

					SoundManager.Instance.PlaySE( SoundManager.eSE.CANCEL );
				}


				if( State == eState.EDIT )
				{
					// Long B clears, outward from the cursor, the layer that the first B press
					// removed its block from.
					if( InputEx.GetButtonLong( InputEx.Button.B ) && IsFillArmed )
					{
						var _rootX = Mathf.RoundToInt( CursorPos.x );
						var _rootY = Mathf.RoundToInt( CursorPos.y );
						// After that press the column's top has dropped by one, so the top level
						// plus one is the level the removed block was on.
						var _z = GetHeight( _rootX, _rootY, true ) + 1;

						UnityAction<int, int, int, bool> FillBlock = null;
						// A cell is cleared when it is in range and occupied and has nothing above
						// it, or sits at the top level; the forced root only starts the spread.
						FillBlock = delegate( int x, int y, int z, bool force )
						{
							if( x < 0 || x >= Xnum || y < 0 || y >= Ynum || z < 0 || z >= Znum || ( BlockIdList[x][y][z] == eBlockId.NONE || z<Znum-1 && BlockIdList[x][y][z+1] != eBlockId.NONE ) && !force )
							{
								return;
							}

							if( !force )
							{
								var _delay = (Mathf.Abs(_rootX-x)+Mathf.Abs(_rootY-y))*0.05f;
								DeleteStageBlock( x, y, z, _delay );
								SoundManager.Instance.PlaySE( SoundManager.eSE.DELETE, _delay );
							}

							FillBlock( x-1, y, z, false );
							FillBlock( x+1, y, z, false );
							FillBlock( x, y-1, z, false );
							FillBlock( x, y+1, z, false );
						};

						Destroy( BlockList[_rootX][_rootY][_z] );
						BlockList[_rootX][_rootY][_z]		= null;
						BlockIdList[_rootX][_rootY][_z]		= eBlockId.NONE;

						FillBlock( _rootX, _rootY, _z, true );

						UpdateCursor( _rootX, _rootY, GetHeight( _rootX, _rootY, false ) );
					}
				}

				if( State == eState.PUT )
				{
					// X starts the run only once every plate has been used; the cursor and warning
					// are hidden while the player walks.
					if( InputEx.GetButtonDown( InputEx.Button.X ) && BlockPlate.Count == 0 )
					{
						Player.Walk();
						Cursor.gameObject.SetActive( false );
						WorningWindow.Close();
						State = eState.RUN;
						UpdateKeyHelp();
						SoundManager.Instance.PlaySE( SoundManager.eSE.OK );
						return;
					}

					// The key assist next to the cursor opens when no plate is left and closes
					// while plates remain.
					if( BlockPlate.Count == 0 && CursorKeyAssist.IsOpen() == false )
					{
						CursorKeyAssist.Open( "[2]開始", 200 );
					}
					else if( BlockPlate.Count > 0 && CursorKeyAssist.IsOpen() )
					{
						CursorKeyAssist.Close();
					}

					// L1 and R1 turn the plate ring by one step; input is ignored while both are
					// held.
					if( InputEx.GetButtonRepeat( InputEx.Button.L1 ) && !InputEx.GetButton( InputEx.Button.R1 ) )
					{
						UpdateBlockPlates( -1, 0, -1 );
					}
					else if( InputEx.GetButtonRepeat( InputEx.Button.R1 ) && !InputEx.GetButton( InputEx.Button.L1 ) )
					{
						UpdateBlockPlates( 1, 0, -1 );
					}
				}
				else if( State == eState.EDIT )
				{
					if( InputEx.GetButtonDown( InputEx.Button.X ) )
					{
						EditorMenuWindow.Open();
						UpdateKeyHelp();
						SoundManager.Instance.PlaySE( SoundManager.eSE.MENU );
					}
					if( InputEx.GetButtonDown( InputEx.Button.L1 ) )
					{
						SelectWindow.Open( 0.2f );
						var _rect = BlockPlateKeyAssist.GetComponent<RectTransform>();
						// Puts the key assist just below the last plate of the edit-mode column,
						// whose plates sit at y = -80 - 80 * i; with two plates it lands at -240.
						_rect.anchoredPosition = new Vector2( -72, -80-BlockPlate.Count*80 );
						BlockPlateKeyAssist.Open( "[2]追加\n[3]削除", 120 );
						UpdateKeyHelp();
						SoundManager.Instance.PlaySE( SoundManager.eSE.MENU );
					}
					if( !SelectWindow.IsOpen() && BlockPlateKeyAssist.IsOpen() )
					{
						BlockPlateKeyAssist.Close();
					}


					var _pos = new Vector3( CursorPos.x, CursorPos.y, GetHeight(CursorPos.x, CursorPos.y, true) );
					int _x = Mathf.RoundToInt( _pos.x );
					int _y = Mathf.RoundToInt( _pos.y );
					int _z = Mathf.RoundToInt( _pos.z );
					var _curBlockId = BlockIdList[_x][_y][_z];
					var _nextBlockId = eBlockId.NONE;
					// On a turnable block, R1 turns it: either the player's facing, or an arrow
					// one step round BL, TL, TR, BR and back to BL within its colour.
					switch( _curBlockId )
					{
					case eBlockId.START:
						if( Player != null && InputEx.GetButtonDown( InputEx.Button.R1 ) )
						{ 
							Player.Turn();
							SoundManager.Instance.PlaySE( SoundManager.eSE.CURSOR );
						}
						break;

					case eBlockId.ARROW_BL:
						_nextBlockId = eBlockId.ARROW_TL;
						break;
					case eBlockId.ARROW_BR:
						_nextBlockId = eBlockId.ARROW_BL;
						break;
					case eBlockId.ARROW_TL:
						_nextBlockId = eBlockId.ARROW_TR;
						break;
					case eBlockId.ARROW_TR:
						_nextBlockId = eBlockId.ARROW_BR;
						break;
					case eBlockId.RED_ARROW_BL:
						_nextBlockId = eBlockId.RED_ARROW_TL;
						break;
					case eBlockId.RED_ARROW_BR:
						_nextBlockId = eBlockId.RED_ARROW_BL;
						break;
					case eBlockId.RED_ARROW_TL:
						_nextBlockId = eBlockId.RED_ARROW_TR;
						break;
					case eBlockId.RED_ARROW_TR:
						_nextBlockId = eBlockId.RED_ARROW_BR;
						break;
					case eBlockId.YELLOW_ARROW_BL:
						_nextBlockId = eBlockId.YELLOW_ARROW_TL;
						break;
					case eBlockId.YELLOW_ARROW_BR:
						_nextBlockId = eBlockId.YELLOW_ARROW_BL;
						break;
					case eBlockId.YELLOW_ARROW_TL:
						_nextBlockId = eBlockId.YELLOW_ARROW_TR;
						break;
					case eBlockId.YELLOW_ARROW_TR:
						_nextBlockId = eBlockId.YELLOW_ARROW_BR;
						break;
					}

					// The arrow is swapped in place for the next direction's prefab, without the
					// scale-in animation that AddStageBlock uses.
					if( _nextBlockId != eBlockId.NONE && InputEx.GetButtonDown( InputEx.Button.R1 ) )
					{
						Destroy( BlockList[_x][_y][_z] );

						var _prefab	 = (GameObject)Resources.Load( BlockSettings[_nextBlockId].prefabName );
						var _block	 = GameObject.Instantiate( _prefab );
						_block.transform.parent			 = StageRoot.transform;
						_block.transform.localPosition	 = GetPosition( _x, _y, _z );
						_block.transform.localRotation	 = _prefab.transform.rotation;
						_block.transform.localScale		 = new Vector3( 1.0f, 1.0f, 1.0f );

						BlockList[_x][_y][_z]	 = _block;
						BlockIdList[_x][_y][_z]	 = _nextBlockId;

						SoundManager.Instance.PlaySE( SoundManager.eSE.CURSOR );
					}

					// The turn prompt shows only while the cursor is on a turnable block.
					if( _nextBlockId != eBlockId.NONE || _curBlockId == eBlockId.START )
					{
						if( CursorKeyAssist.IsOpen() == false )
						{
							CursorKeyAssist.Open( "[5]向き変更", 260 );
						}
					}
					else if( CursorKeyAssist.IsOpen() )
					{
						CursorKeyAssist.Close();
					}
				}

				// Direction keys build a screen-space step; opposite keys held together cancel
				// each other.
				var _rate = Vector3.zero;
				if( InputEx.GetButtonRepeat( InputEx.Button.L ) && !InputEx.GetButton( InputEx.Button.R ) )
				{
					_rate.x = -1;
				}
				if( InputEx.GetButtonRepeat( InputEx.Button.R ) && !InputEx.GetButton( InputEx.Button.L ) )
				{
					_rate.x = 1;
				}
				if( InputEx.GetButtonRepeat( InputEx.Button.U ) && !InputEx.GetButton( InputEx.Button.D ) )
				{
					_rate.y = 1;
				}
				if( InputEx.GetButtonRepeat( InputEx.Button.D ) && !InputEx.GetButton( InputEx.Button.U ) )
				{
					_rate.y = -1;
				}
				if( _rate.x != 0 || _rate.y != 0 )
				{
					// Rotates the step by the camera yaw, plus 90 degrees when the saved direction
					// option is not 0, so the cursor moves the way it looks on screen. For
					// example, with yaw 90 a right step (1,0) becomes (0,1). Rounding then removes
					// the rotation's float error.
					_rate = Quaternion.Euler( 0, 0, (int)Direction +(SaveData.GetContent().direction==0 ? 0 : 90) ) * _rate;
					var _posX = Mathf.Clamp( Mathf.RoundToInt( CursorPos.x + _rate.x ), 0, Xnum-1 );
					var _posY = Mathf.Clamp( Mathf.RoundToInt( CursorPos.y + _rate.y ), 0, Ynum-1 );
					var _posZ = GetHeight( _posX, _posY, false );

					if( _posX != Mathf.RoundToInt( CursorPos.x ) || _posY != Mathf.RoundToInt( CursorPos.y ) )
					{
						SoundManager.Instance.PlaySE( SoundManager.eSE.CURSOR );
					}

					// A real move arms painting and disarms the long-press fill.
					if( UpdateCursor( _posX, _posY, _posZ ) )
					{
						IsMovedToPut = true;
						IsFillArmed = false;
					}
					return;
				}
			}
		}
		else if( State == eState.RUN )
		{
			if( Player != null )
			{
				// Holding X speeds up the walk.
				if( InputEx.GetButton( InputEx.Button.X ) )
				{
					Player.SetSpeed( true );
				}
				else
				{
					Player.SetSpeed( false );
				}
			}

			// B during a run retries: after the fade, the stage is rebuilt from Data and the
			// blocks put in this attempt are put again.
			if( InputEx.GetButtonDown( InputEx.Button.B ) )
			{
				if( Player != null )
				{
					Player.Stop();
				}
				FadeManager.Instance.CallFunc( delegate 
				{
					// Copied first, because StartPutMode calls DeleteStage, which clears
					// PutedBlockList.
					var _list = new List<PutBlock>( PutedBlockList );
					StartPutMode( Data );
					PutedBlockList = _list;
					foreach( var p in PutedBlockList )
					{
						AddStageBlock( p.pos, p.id );
						// One plate comes off the end of the ring for each replayed block.
						DeleteBlockPlate();
					}
					UpdateCursor( CursorPos.x, CursorPos.y, GetHeight( CursorPos.x, CursorPos.y, false ) );
				}, 0.5f );

				SoundManager.Instance.PlaySE( SoundManager.eSE.CANCEL );
			}
		}

		// Camera turning works in every state: R2 steps BL, TL, TR, BR and back to BL, and L2 goes
		// the other way.
		eDirection	_dir = eDirection.NONE;
		if( InputEx.GetButtonDown( InputEx.Button.R2 ) )
		{
			switch( Direction )
			{
			case eDirection.BL: _dir = eDirection.TL;	break;
			case eDirection.BR: _dir = eDirection.BL;	break;
			case eDirection.TL: _dir = eDirection.TR;	break;
			case eDirection.TR: _dir = eDirection.BR;	break;
			}
		}
		else if( InputEx.GetButtonDown( InputEx.Button.L2 ) )
		{
			switch( Direction )
			{
			case eDirection.BL: _dir = eDirection.BR;	break;
			case eDirection.BR: _dir = eDirection.TR;	break;
			case eDirection.TL: _dir = eDirection.BL;	break;
			case eDirection.TR: _dir = eDirection.TL;	break;
			}
		}

		if( _dir != eDirection.NONE )
		{
			// The camera turns to the negated direction, and the plates and select window turn
			// with it over the same 0.5 s.
			iTween.RotateTo( CameraRoot, new Vector3(0, -(int)_dir, 0), 0.5f );

			TurnBlockPlates( _dir );
			if( State == eState.EDIT )
			{
				SelectWindow.RotateBlocks( (int)_dir, 0.5f );
			}

			Direction = _dir;
			SoundManager.Instance.PlaySE( SoundManager.eSE.CURSOR );
			// Returning here stops a turn and a zoom toggle from both acting in the same frame.
			return;
		}

		// Y toggles between the whole-stage view and following either the cursor (in put or edit)
		// or the player (in other states).
		if( InputEx.GetButtonDown( InputEx.Button.Y ) )
		{
			if( Zoom == eZoom.WORLD )
			{
				if( State == eState.PUT || State == eState.EDIT )
				{
					Zoom = eZoom.CURSOR;
				}
				else	
				{
					Zoom = eZoom.PLAYER;
				}
			}
			else
			{
				Zoom = eZoom.WORLD;
			}
			UpdateZoom( 0.5f );
			SoundManager.Instance.PlaySE( SoundManager.eSE.OK );
		}
	}

	/// <summary>
	/// Builds both grids from the stage data, spawning one object per known, non-empty id, then
	/// sets up plates, cursor, water and title. It appends to the grids, so DeleteStage must run
	/// first.
	/// </summary>
	public void CreateStage( Stage data )
	{
		StageRoot.transform.rotation = Quaternion.Euler( 0, 0, 0 );
		WaterHeight					 = data.waterHeight;

		// The grid is taken as rectangular: the sizes come from the first column only.
		Xnum = data.blocks.Count;
		Ynum = data.blocks[0].y.Count;
		Znum = data.blocks[0].y[0].z.Count;

		for( int i=0; i<data.blocks.Count; ++i )
		{
			List<List<eBlockId>>		_idColumns = new List<List<eBlockId>>();
			List<List<GameObject>>		_blockColumns = new List<List<GameObject>>();
			for( int j=0; j<data.blocks[i].y.Count; ++j )
			{
				List<eBlockId>			_idColumn = new List<eBlockId>();
				List<GameObject>		_blockColumn = new List<GameObject>();
				for( int k=0; k<data.blocks[i].y[j].z.Count; ++k )
				{
					var _setBlockId = (eBlockId)data.blocks[i].y[j].z[k];
					_idColumn.Add( _setBlockId );

					// Unknown or empty ids keep their id in BlockIdList but get a null object.
					if( _setBlockId == eBlockId.NONE || !BlockSettings.ContainsKey(_setBlockId) )
					{
						_blockColumn.Add( null );
						continue;
					}

					var _prefab = (GameObject)Resources.Load( BlockSettings[_setBlockId].prefabName );
					// The spawn transform is then rewritten in local space under StageRoot.
					var _block  = GameObject.Instantiate( _prefab, GetPosition(i, j, k), _prefab.transform.rotation );
					_block.transform.parent			 = StageRoot.transform;
					_block.transform.localPosition	 = GetPosition(i, j, k);
					_block.transform.localScale		 = new Vector3( 1.0f, 1.0f, 1.0f );
					_block.transform.localRotation   = _prefab.transform.rotation;

					_blockColumn.Add( _block );

					if( _setBlockId == eBlockId.START )
					{
						Player = _block.GetComponent<PRPlayer>();
						Player.SetDirection( (PRPlayer.eDirection)data.playerDirection );
					}
					else if( _setBlockId == eBlockId.STAR )
					{
						StarPosList.Add( new Vector3(i, j, k) );
					}

					// PRSprite blocks learn their grid cell and are collected in SpriteList.
					var _ps = _block.GetComponent<PRSprite>();
					if( _ps != null )
					{
						SpriteList.Add( _ps );
						_ps.PositionInStage = new Vector3( i, j, k );
					}
				}
				_idColumns.Add( _idColumn );
				_blockColumns.Add( _blockColumn );
			}
			BlockIdList.Add( _idColumns );
			BlockList.Add( _blockColumns );
		}

		// Once every block is parented, the stage is turned 45 degrees about Y.
		StageRoot.transform.rotation = Quaternion.Euler( 0, 45, 0 );
		Data = data;

		// プレート
		for( int i=0; i<data.putBlocks.Count; ++i )
		{
			// Plates are added in file order, and the default sort of count + 1 keeps them in that
			// order.
			AddBlockPlate( (eBlockId)data.putBlocks[i] );
		}
		UpdateBlockPlates( move:0, index:-1 );

		// カーソル
		// Placed before the water type, whose cursor update would otherwise read the old
		// position, which a smaller map no longer holds.
		int _cursorX = Xnum/2;
		int _cursorY = Ynum/2;
		// Centre cell by integer division: a 9 by 9 grid starts the cursor at (4, 4).
		CursorPos.Set( _cursorX, _cursorY, GetHeight(_cursorX, _cursorY) );
		Cursor.transform.localPosition = GetPosition( CursorPos.x, CursorPos.y, CursorPos.z );
		UpdateCursor(  CursorPos.x, CursorPos.y, CursorPos.z );

		// 水
		UpdateWaterHeight( WaterHeight, 0 );

		SetWaterType( (eWaterType)data.waterType );

		if( StageTitleText != null )
		{
			StageTitleText.text = data.name;
		}
		if( NameEntryWindow != null )
		{
			NameEntryWindow.SetName( data.name );
		}

		// The collected-star count restarts at zero on every build.
		StarNum = 0;
	}

	public Vector3 GetPosition( Vector3 vec )
	{
		return	GetPosition( vec.x, vec.y, vec.z );
	}

	/// <summary>
	/// Maps a grid cell into StageRoot-local space, centring with integer half sizes; grid y
	/// becomes local z and grid z becomes local y. For a 9 by 9 by 9 grid, cell (4, 4, 0) gives (0,
	/// -1, 0).
	/// </summary>
	public Vector3 GetPosition( float x, float y, float z )
	{
		return new Vector3( ( -Xnum/2 + x ) * BlockSize, ( -Znum/2 + z ) * BlockHeight, ( -Ynum/2 + y ) * BlockSize );
	}

	public Vector3 GetStagePosition( Vector3 vec )
	{
		return GetStagePosition( vec.x, vec.y, vec.z );
	}

	public Vector3 GetStagePosition( float x, float y, float z )
	{
		// This undoes GetPosition, with the same integer half sizes: local y is the height, local z the row.
		return new Vector3( Xnum/2 + x / BlockSize, Ynum/2 + z / BlockSize, Znum/2 + y / BlockHeight );
	}

	public int GetHeight( float x, float y, bool isAll = false )
	{
		return GetHeight( Mathf.RoundToInt(x), Mathf.RoundToInt(y), isAll );
	}

	/// <summary>
	/// Finds the level the cursor or player stands on in a column. With isAll it returns the
	/// topmost occupied level, or -1 for an empty column. Otherwise it scans down past movable and
	/// sprite cells (empty, start, goal, stars, bombs, obstacles) and stops on the first solid one.
	/// Outside the grid it returns 0.
	/// </summary>
	public int GetHeight( int x, int y, bool isAll = false )
	{
		if( x < 0 || x >= Xnum || y < 0 || y >= Ynum )
		{
			return 0;
		}

		int _max;
		for( _max = Znum-1; _max >= 0; _max-- )
		{
			if( isAll )
			{
				if( BlockIdList[x][y][_max] != eBlockId.NONE )
				{
					break;
				}
			}
			else
			{
				// With magma, the scan also stops at any cell below level WaterHeight - 1, empty
				// or not. Example: magma height 3 over a bare floor tile gives 1, not 0, so the
				// cursor hovers above the magma and the put check there cancels.
				if( BlockSettings[BlockIdList[x][y][_max]].isMovable || BlockSettings[BlockIdList[x][y][_max]].isSprite )
				{
					if( !(WaterType == eWaterType.MAGMA && _max+1 < WaterHeight) )
					{
						continue;
					}
				}
				break;
			}
		}

		if( !isAll )
		{
			// A raised elevator has its dummy above it, so the surface is one level higher.
			if( BlockIdList[x][y][_max] == eBlockId.RED_ELEVATOR_UP || BlockIdList[x][y][_max] == eBlockId.YELLOW_ELEVATOR_UP )
			{
				_max++;
			}
		}

		return _max;
	}

	/// <summary>
	/// Out-of-range cells read as NONE, which lets neighbour scans such as Bomb probe past the
	/// edges.
	/// </summary>
	public eBlockId GetBlockId( int x, int y, int z )
	{
		if( x < 0 || x >= Xnum || y < 0 || y >= Ynum || z < 0 || z >= Znum )
		{
			return eBlockId.NONE;
		}

		return BlockIdList[x][y][z];
	}

	public eBlockId GetBlockId( float x, float y, float z )
	{
		return GetBlockId( Mathf.RoundToInt(x), Mathf.RoundToInt(y), Mathf.RoundToInt(z) );
	}

	public eBlockId GetBlockId( Vector3 pos )
	{
		return GetBlockId( Mathf.RoundToInt(pos.x), Mathf.RoundToInt(pos.y), Mathf.RoundToInt(pos.z) );
	}

	/// <summary>
	/// Tells whether the player may enter a cell. A non-movable sprite anywhere in the column (an
	/// obstacle or a bomb) blocks every level of it. Otherwise a cell on a raised elevator is
	/// blocked, a level above the grid is open, and in all other cases the cell's own setting
	/// decides.
	/// </summary>
	public bool IsMovable( int x, int y, int z )
	{
		if( x < 0 || x >= Xnum || y < 0 || y >= Ynum || z < 0 )
		{
			return false;
		}

		for( int k = 0; k < Znum; ++k)
		{
			if( BlockSettings[BlockIdList[x][y][k]].isSprite )
			{
				if( !BlockSettings[BlockIdList[x][y][k]].isMovable )
				{
					return false;
				}
			}
		}

		if( z > 0 && z <= Znum )
		{
			var _previd = BlockIdList[x][y][z-1];
			if( _previd == eBlockId.RED_ELEVATOR_UP || _previd == eBlockId.YELLOW_ELEVATOR_UP )
			{
				return false;
			}
		}

		if( z >= Znum )
		{
			return true;
		}

		return BlockSettings[BlockIdList[x][y][z]].isMovable;
	}

	/// <summary>
	/// Destroys every spawned block and plate, empties all grid lists, hides the water and zeroes
	/// the sizes; Data, FileName and the resize scratch grid are kept.
	/// </summary>
	public void DeleteStage()
	{
		foreach( var plane in BlockList )
		{
			foreach( var column in plane )
			{
				foreach( var block in column )
				{
					Destroy( block );
				}
			}
		}

		foreach( var p in BlockPlate )
		{
			Destroy( p.rect.gameObject );
		}

		BlockPlate.Clear();
		StarPosList.Clear();

		BlockList.Clear();
		BlockIdList.Clear();
		SpriteList.Clear();

		PutedBlockList.Clear();

		WaterRoot.SetActive( false );

		Xnum = 0;
		Ynum = 0;
		Znum = 0;

		Player = null;
	}

	GameObject AddStageBlock( Vector3 pos, eBlockId id, float delay = 0 )
	{
		int x = Mathf.RoundToInt( pos.x );
		int y = Mathf.RoundToInt( pos.y );
		int z = Mathf.RoundToInt( pos.z );
		return AddStageBlock( x, y, z, id, delay );
	}

	/// <summary>
	/// Puts one block, which scales in after delay seconds. It does nothing and returns null
	/// outside the grid, on level 0, or on an occupied cell, so the floor and existing blocks are
	/// never overwritten here.
	/// </summary>
	GameObject AddStageBlock( int x, int y, int z, eBlockId id, float delay = 0 )
	{
		if( x < 0 || x >= Xnum || y < 0 || y >= Ynum || z <= 0 || z >= Znum || (BlockIdList[x][y][z] != eBlockId.NONE) )
		{
			return null;
		}

		var _prefab = (GameObject)Resources.Load( BlockSettings[id].prefabName );
		var _block	= GameObject.Instantiate( _prefab );
		_block.transform.parent			 = StageRoot.transform;
		_block.transform.localPosition	 = GetPosition( x, y, z );
		_block.transform.localRotation	 = _prefab.transform.rotation;

		BlockList[x][y][z]	 = _block;
		BlockIdList[x][y][z] = id;

		_block.transform.localScale = Vector3.zero;
		iTween.ScaleTo( _block, iTween.Hash( "delay", delay, "time", 0.2f, "scale", new Vector3(1.0f, 1.0f, 1.0f), "islocal", true ) );
		
		// エレベーター（上）
		if( id == eBlockId.RED_ELEVATOR_UP || id == eBlockId.YELLOW_ELEVATOR_UP )
		{
			// A raised elevator claims the cell above with a dummy. That add fails without notice
			// when the cell is taken or lies above the grid.
			AddStageBlock( x, y, z + 1, eBlockId.ELEVATOR_DUMMY );
		}

		return _block;
	}

	/// <summary>
	/// Removes every cell holding id, without the player and elevator handling of the positional
	/// overload; used to keep start and goal unique.
	/// </summary>
	void DeleteStageBlock( eBlockId id )
	{
		for( int x=0; x<Xnum; x++ )
		{
			for( int y=0; y<Ynum; y++ )
			{
				for( int z=0; z<Znum; z++ )
				{
					if( BlockIdList[x][y][z] == id )
					{
						iTween.ScaleTo( BlockList[x][y][z], iTween.Hash( "time", 0.5f, "scale", Vector3.zero, "islocal", true ) );
						Destroy( BlockList[x][y][z], 1 );

						BlockList[x][y][z]	 = null;
						BlockIdList[x][y][z] = eBlockId.NONE;
					}
				}
			}
		}
	}

	void DeleteStageBlock( Vector3 pos )
	{
		int x = Mathf.RoundToInt( pos.x );
		int y = Mathf.RoundToInt( pos.y );
		int z = Mathf.RoundToInt( pos.z );

		DeleteStageBlock( x, y, z );
	}

	/// <summary>
	/// Removes one block: its data at once and its object after a shrink. It skips cells that are
	/// out of range, on level 0, empty, or holding the current Player object.
	/// </summary>
	void DeleteStageBlock( int x, int y, int z, float delay = 0 )
	{
		if( x < 0 || x >= Xnum || y < 0 || y >= Ynum || z <= 0 || z >= Znum || BlockIdList[x][y][z] == eBlockId.NONE || Player != null && Player.gameObject == BlockList[x][y][z] )
		{
			return;
		}

		// エレベーターの場合
		if( BlockIdList[x][y][z] == eBlockId.ELEVATOR_DUMMY )
		{
			// Deleting a dummy deletes its elevator instead, and that deletion takes the dummy
			// with it.
			if( BlockIdList[x][y][z-1] == eBlockId.RED_ELEVATOR_UP || BlockIdList[x][y][z-1] == eBlockId.YELLOW_ELEVATOR_UP )
			{
				DeleteStageBlock( x, y, z-1 );
				return;
			}
		}
		else
		{
			if( z+1 < Znum )
			{
				// Deleting a raised elevator first removes its dummy at once.
				if( BlockIdList[x][y][z+1] == eBlockId.ELEVATOR_DUMMY )
				{
					if( BlockIdList[x][y][z] == eBlockId.RED_ELEVATOR_UP || BlockIdList[x][y][z] == eBlockId.YELLOW_ELEVATOR_UP )
					{
						Destroy( BlockList[x][y][z+1] );
						BlockList[x][y][z+1]	= null;
						BlockIdList[x][y][z+1]	= eBlockId.NONE;
					}
				}
			}
		}

		iTween.ScaleTo( BlockList[x][y][z], iTween.Hash( "delay", delay, "time", 0.5f, "scale", Vector3.zero, "islocal", true ) );
		Destroy( BlockList[x][y][z], 1 );

		BlockList[x][y][z] = null;
		BlockIdList[x][y][z] = eBlockId.NONE;
	}

	void ChangeStageBlock( Vector3 pos, eBlockId id )
	{
		int x = Mathf.RoundToInt( pos.x );
		int y = Mathf.RoundToInt( pos.y );
		int z = Mathf.RoundToInt( pos.z );

		ChangeStageBlock( x, y, z, id );
	}

	/// <summary>
	/// Replaces an occupied cell's block with id at full scale and does nothing on an empty cell.
	/// It has no range check of its own.
	/// </summary>
	void ChangeStageBlock( int x, int y, int z, eBlockId id )
	{
		if( BlockIdList[x][y][z] == eBlockId.NONE )
		{
			return;
		}

		Destroy( BlockList[x][y][z] );
	
		var _prefab = (GameObject)Resources.Load( BlockSettings[id].prefabName );
		var _block	= GameObject.Instantiate( _prefab );
		_block.transform.parent			 = StageRoot.transform;
		_block.transform.localPosition	 = GetPosition( x, y, z );
		_block.transform.localRotation	 = _prefab.transform.rotation;
		_block.transform.localScale		 = new Vector3( 1,1,1 );

		BlockList[x][y][z]	 = _block;
		BlockIdList[x][y][z] = id;

		// エレベーター（下）
		if( id == eBlockId.RED_ELEVATOR_DOWN || id == eBlockId.YELLOW_ELEVATOR_DOWN )
		{
			// 上に誰かがいたら消す
			DeleteStageBlock( x, y, z+1 );

			// The dummy above a lowered elevator is deleted too, because the cell below is no
			// longer a raised elevator. The block then starts twice as tall and shrinks to normal.
			BlockList[x][y][z].transform.localScale = new Vector3( 1,2,1 );
			iTween.ScaleTo( BlockList[x][y][z], iTween.Hash("time", 0.5f, "scale", Vector3.one, "islocal", true ) );
		}

		// エレベーター（上）
		if( id == eBlockId.RED_ELEVATOR_UP || id == eBlockId.YELLOW_ELEVATOR_UP )
		{
			// Raising adds the dummy above, then the block grows from half height.
			AddStageBlock( x, y, z + 1, eBlockId.ELEVATOR_DUMMY );
			BlockList[x][y][z].transform.localScale = new Vector3( 1,0.5f,1 );
			iTween.ScaleTo( BlockList[x][y][z], iTween.Hash("time", 0.5f, "scale", Vector3.one, "islocal", true ) );
		}
	}

	/// <summary>
	/// Builds a plate UI for id on the world canvas and inserts it by sort key; with nine plates
	/// already it does nothing. A sort below 0 means count + 1, so with two plates the new one gets
	/// 3 and goes last.
	/// </summary>
	public void AddBlockPlate( eBlockId id, int sort = -1 )
	{
		if( BlockPlate.Count >= 9 )
		{
			return;
		}

		var _prefab		 = (GameObject)Resources.Load( "Prefabs/BlockPlate" );
		var _instance	 = GameObject.Instantiate( _prefab, Vector3.zero, _prefab.transform.rotation );
		var _rect		 = _instance.GetComponent<RectTransform>();
		_instance.transform.SetParent( WorldCanvas.transform );
		_rect.localPosition = new Vector3(0, 0, -9);
		_rect.anchoredPosition = new Vector3( 0, 0, 0 );
		_rect.localRotation	= Quaternion.Euler( 0, 0, 0 );

		// Each plate gets its own material copy, so its saturation can change on its own.
		var _mt	= new Material( _instance.GetComponent<Image>().material );
		_instance.GetComponent<Image>().material = _mt;

		// Sprite blocks show their prefab's sprite as an Image sized in world units (pixels
		// divided by pixels per unit).
		if( BlockSettings[id].isSprite )
		{
			_prefab = (GameObject)Resources.Load( BlockSettings[id].prefabName );
			var _holder = _rect.GetChild( 0 ).gameObject.AddComponent<Image>();
			_holder.sprite = _prefab.GetComponentInChildren<SpriteRenderer>().sprite;
			var _holderRect = _holder.GetComponent<RectTransform>();
			_holderRect.sizeDelta = _holder.sprite.rect.size / _holder.sprite.pixelsPerUnit;
			_holderRect.anchoredPosition = new Vector2( 0, 0.2f );
			_holderRect.localRotation = Quaternion.Euler( 0, 0, 0 );
		}
		else
		{
			// 3D blocks get a holder turned to the camera yaw, with the model turned a further 45
			// degrees on top; TurnBlockPlates later turns that holder.
			var _child = new GameObject();
			_child.transform.SetParent( _instance.transform.GetChild(0) );
			_child.transform.localPosition = Vector3.zero;
			_child.transform.localRotation = Quaternion.Euler( 0, (int)Direction, 0 );
			_prefab = (GameObject)Resources.Load( BlockSettings[id].prefabName );

			var _holder	= GameObject.Instantiate( _prefab, Vector3.zero, _prefab.transform.rotation );
			_holder.transform.SetParent( _child.transform );
			_holder.transform.localRotation = _prefab.transform.rotation * Quaternion.Euler( 0, 45, 0 );
			_holder.transform.localPosition = Vector3.zero;

			var _mesh = _holder.GetComponentInChildren<MeshRenderer>();
			if( _mesh != null )
			{
				_mesh.receiveShadows = false;
			}
		}
		
		BlockPlate.Add( new PutBlock(_rect, id, sort<0 ? BlockPlate.Count+1 : sort) );
		// List.Sort is not stable, so plates with equal sort keys may swap.
		BlockPlate.Sort(
			delegate( PutBlock a, PutBlock b )
			{
				return a.sort - b.sort;
			});
	}

	/// <summary>
	/// Removes a plate, the last one when index is negative. The ring is re-laid before removal
	/// with that plate excluded and the count shrinking by one, and the plate object is destroyed
	/// after its 0.5 s shrink.
	/// </summary>
	public void DeleteBlockPlate( int index = -1 )
	{
		if( BlockPlate.Count == 0 )
		{
			return;
		}

		if( index < 0 )
		{
			index = BlockPlate.Count-1;
		}

		UpdateBlockPlates( 0, -1, index );

		var _removed = BlockPlate[index];
		Destroy( BlockPlate[index].rect.gameObject, 0.5f );
		BlockPlate.Remove( _removed );

		GUITween.ValueTo( _removed.rect, null, GUITween.Hash("duration", 0.2f, "scale", Vector3.zero) );
	}

	/// <summary>
	/// Rebuilds the plate at index for a new id, keeping its sort key. It is not re-laid here, so
	/// the new plate stays where it was created until the next UpdateBlockPlates.
	/// </summary>
	void ChangeBlockPlate( int index, eBlockId id )
	{
		if( index < 0 || index >= BlockPlate.Count )
		{
			return;
		}

		var _prefab		 = (GameObject)Resources.Load( "Prefabs/BlockPlate" );
		var _instance	 = GameObject.Instantiate( _prefab, Vector3.zero, _prefab.transform.rotation );
		var _rect		 = _instance.GetComponent<RectTransform>();

		_instance.transform.SetParent( WorldCanvas.transform );
		_rect.localPosition = new Vector3(0, 0, -9);
		_rect.anchoredPosition = new Vector3( 0, 0, 0 );
		_rect.localRotation	= Quaternion.Euler( 0, 0, 0 );

		var _mt	= new Material( _instance.GetComponent<Image>().material );
		_instance.GetComponent<Image>().material = _mt;

		if( BlockSettings[id].isSprite )
		{
			_prefab = (GameObject)Resources.Load( BlockSettings[id].prefabName );
			var _holder = _rect.GetChild( 0 ).gameObject.AddComponent<Image>();
			_holder.sprite = _prefab.GetComponentInChildren<SpriteRenderer>().sprite;
			var _holderRect = _holder.GetComponent<RectTransform>();
			_holderRect.sizeDelta = _holder.sprite.rect.size / _holder.sprite.pixelsPerUnit;
			_holderRect.anchoredPosition = new Vector2( 0, 0.2f );
			_holderRect.localRotation = Quaternion.Euler( 0, 0, 0 );
		}
		else
		{
			var _child = new GameObject();
			_child.transform.SetParent( _instance.transform.GetChild(0) );
			_child.transform.localPosition = Vector3.zero;
			_child.transform.localRotation = Quaternion.Euler( 0, (int)Direction, 0 );
			_prefab = (GameObject)Resources.Load( BlockSettings[id].prefabName );

			var _holder	= GameObject.Instantiate( _prefab, Vector3.zero, _prefab.transform.rotation );
			_holder.transform.SetParent( _child.transform );
			_holder.transform.localRotation = _prefab.transform.rotation * Quaternion.Euler( 0, 45, 0 );
			_holder.transform.localPosition = Vector3.zero;

			var _mesh = _holder.GetComponentInChildren<MeshRenderer>();
			if( _mesh != null )
			{
				_mesh.receiveShadows = false;
			}
		}

		var _sort = BlockPlate[index].sort;
		Destroy( BlockPlate[index].rect.gameObject );

		BlockPlate[index] = new PutBlock(_rect, id, _sort);
	}

	/// <summary>
	/// Only 3D plates turn; sprite plates stay flat.
	/// </summary>
	void TurnBlockPlates( eDirection toDirection, float time = 0.5f )
	{
		foreach( var p in BlockPlate )
		{
			if( !BlockSettings[p.id].isSprite )
			{
				iTween.RotateTo( p.rect.GetChild(0).GetChild(0).gameObject, iTween.Hash("rotation", new Vector3( 0, (int)toDirection, 0 ), "time", time, "islocal", true ) );
			}
		}
	}

	/// <summary>
	/// Moves the selection by move and lays the plates out. add is the change in plate count the
	/// layout should assume, and index names a plate to skip. In put mode the plates sit on a ring
	/// 360 / n degrees apart, with plate i at (selected - i) steps, so with four plates and plate 0
	/// selected, plate 1 goes to -90. Edit mode stacks them in a column, and other states place
	/// them at once.
	/// </summary>
	public void UpdateBlockPlates( int move = 0, int add = 0, int index = -1 )
	{
		var _old = BlockSelected;
		BlockSelected = BlockSelected + move;

		const float r = 360.0f;

		for( int i=0; i<BlockPlate.Count; ++i )
		{
			if( State == eState.PUT )
			{
				if( i == index )
				{
					continue;
				}

				// When the plate at index is being removed, later plates take one step less, so
				// they close the gap.
				StartCoroutine(
					StartTweenBlockPlates( 0.1f, r / System.Math.Max(BlockPlate.Count+(add > 0 ? add : 0),1) * (_old-i), r / System.Math.Max(BlockPlate.Count+(add < 0 ? add : 0),1) * (BlockSelected - (add < 0 && index >= 0 && i >= index ? i-1 : i) ), BlockPlate[i].rect )
				);
			}
			else if( State == eState.EDIT )
			{
				var _dis = 53.75f;
				GUITween.ValueTo( BlockPlate[i].rect, null, GUITween.Hash("duration", 0.1f, "x", -72, "y", -80-i*80, "scale", new Vector3(_dis, _dis, _dis), "ease", GUITween.EaseType.easeInOutSine ) );
				var _mt = BlockPlate[i].rect.GetComponent<Image>().material;
				_mt.SetFloat( "_Saturation", 0 );
			}
			else
			{
				BlockPlate[i].rect.anchoredPosition = new Vector2( -72, -80-i*80 );
				var _dis = 53.75f;
				BlockPlate[i].rect.localScale = new Vector3( _dis, _dis, _dis );
				var _mt = BlockPlate[i].rect.GetComponent<Image>().material;
				_mt.SetFloat( "_Saturation", 0 );
			}
		}

		if( State == eState.EDIT )
		{
			GUITween.ValueTo( BlockPlateKeyAssist.GetComponent<RectTransform>(), null, GUITween.Hash("duration", 0.1f, "x", -72, "y", -80-(BlockPlate.Count+add)*80, "ease", GUITween.EaseType.easeInOutSine ) );
		}


		// Wraps the selection into 0 .. count + add - 1; for example, moving left from 0 with four
		// plates gives 3.
		if( BlockSelected < 0 )
		{
			BlockSelected += BlockPlate.Count + add;
		}
		if( BlockSelected >= BlockPlate.Count + add )
		{
			BlockSelected -= BlockPlate.Count + add;
		}
		if( BlockPlate.Count == 0 )
		{
			BlockSelected = 0;
		}

		if( move != 0 )
		{
			SoundManager.Instance.PlaySE( SoundManager.eSE.CURSOR );
		}
	}

	/// <summary>
	/// Animates one plate along an ellipse from startAngle to endAngle over duration seconds. A
	/// plate whose end angle is a multiple of 360 ends at size 107.5 with full saturation; the
	/// others end at 53.75 with zero saturation.
	/// </summary>
	IEnumerator StartTweenBlockPlates( float duration, float startAngle, float endAngle, RectTransform rect )
	{
		var pivot = new Vector2( -2.3f, -1.2f ) * 107.5f;
		int angle = 0;
		float rad = 0;
		var pos = new Vector2();
		var material = rect.GetComponent<Image>().material;
		float scale = 107.5f;
		float startScale = rect.localScale.x;
		float endScale = Mathf.RoundToInt(endAngle % 360) == 0 ? 107.5f : 53.75f;
		float saturation = 0;
		float startSaturation = material.GetFloat( "_Saturation" );
		float endSaturation = Mathf.RoundToInt(endAngle % 360) == 0 ? 1 : 0;
		bool isContinue = true;

		float t = 0;

		while( isContinue )
		{
			if( duration > 0 )
			{
				t += Time.deltaTime / duration;
			}
			else
			{
				t = 1;
			}

			if( t >= 1.0f )
			{
				t = 1.0f;
				isContinue = false;
			}

			// The angle is rounded to whole degrees; the plate at angle 0 gets sibling index 1 and
			// the others 0.
			angle = Mathf.RoundToInt( ( ( endAngle - startAngle ) * t + startAngle ) % 360 );
			// The 216-degree offset is added before converting to radians.
			rad = ( angle + 216 ) / 180.0f * Mathf.PI;
			pos.x = pivot.x + 188.125f * Mathf.Cos( rad );
			pos.y = pivot.y + 91.375f * Mathf.Sin( rad );
			scale = (endScale - startScale) * t + startScale;
			saturation = (endSaturation - startSaturation) * t + startSaturation;
			rect.anchoredPosition = pos;
			rect.localScale = new Vector3( scale, scale, scale );
			material.SetFloat( "_Saturation", saturation );
			rect.SetSiblingIndex( angle == 0 ? 1 : 0 );
			yield return null;
		}
	}
	

	/// <summary>
	/// Sizes the water box to the grid footprint and the level height, with its base at the grid's
	/// lowest level; heights of 1 or less give a flat box. On first use the root is activated and
	/// placed at once, and later changes tween over duration.
	/// </summary>
	void UpdateWaterHeight( float height, float duration = 0.5f )
	{
		var _y = height > 1.0f ? height : 0;
		if( WaterRoot != null )
		{
			if( WaterRoot.activeInHierarchy )
			{
				// Integer division: Znum 9 gives -4 * 0.25 = -1, the local height of level 0.
				iTween.MoveTo( WaterRoot, iTween.Hash("time", duration, "position", new Vector3(0, -Znum/2*BlockHeight, 0), "islocal", true ) );
				iTween.ScaleTo( WaterRoot, iTween.Hash("time", duration, "scale", new Vector3(Xnum, _y, Ynum), "islocal", true ) );
			}
			else
			{
				WaterRoot.SetActive( true );
				WaterRoot.transform.localPosition = new Vector3(0, -Znum/2*BlockHeight, 0);
				WaterRoot.transform.localScale = new Vector3( Xnum, _y, Ynum );
				iTween.Stop( WaterRoot );
			}
		}
	}

	/// <summary>
	/// Moves the cursor to a cell and colours it by whether a block may be put above. The top level
	/// shows NOT_PUT_HEIGHT; an occupied cell above, an unputtable base or magma above shows
	/// NOT_PUT. Returns whether the rounded cell changed. In stage select, with the cursor hidden,
	/// or without a warning window, it does nothing and returns false.
	/// </summary>
	bool UpdateCursor( float x, float y, float z )
	{
		if( State == eState.STAGE_SELECT || !Cursor.gameObject.activeInHierarchy || !WorningWindow )
		{
			return false;
		}

		var _isMoved = Mathf.RoundToInt(x - CursorPos.x) != 0 || Mathf.RoundToInt(y - CursorPos.y) != 0 || Mathf.RoundToInt(z - CursorPos.z) != 0;

		// At the top level the cell above lies outside the grid, and NONE is used for it.
		var _nextId = z+1 >= Znum ? eBlockId.NONE : BlockIdList[Mathf.RoundToInt(x)][Mathf.RoundToInt(y)][Mathf.RoundToInt(z+1)];

		CursorPos.Set( x, y, z );
		// The cursor is lifted by the offset of the block directly above it; for example, a star's
		// 2 levels adds 0.5 world units.
		var _offset = BlockSettings[_nextId].cursorOffset;

		iTween.MoveTo( Cursor.gameObject, iTween.Hash("time", 0.1f, "position", GetPosition(x, y, z + _offset), "islocal", true, "easetype", iTween.EaseType.easeInOutSine ) );

		if( z+1 >= Znum )
		{
			CursorProjector.material.SetColor( "_Color", CursorInvalidColor );
			if( WorningWindow.GetType() != PRWorningWindow.eType.NOT_PUT_HEIGHT )
			{
				WorningWindow.Open( PRWorningWindow.eType.NOT_PUT_HEIGHT );
			}
			return _isMoved;
		}
		else if( _nextId != eBlockId.NONE || !BlockSettings[BlockIdList[Mathf.RoundToInt(x)][Mathf.RoundToInt(y)][Mathf.RoundToInt(z)]].isPut || WaterType == eWaterType.MAGMA && z+1 < WaterHeight )
		{
			CursorProjector.material.SetColor( "_Color", CursorInvalidColor );
			if( WorningWindow.GetType() != PRWorningWindow.eType.NOT_PUT )
			{
				WorningWindow.Open( PRWorningWindow.eType.NOT_PUT );
			}
		}
		else
		{
			CursorProjector.material.SetColor( "_Color", CursorActiveColor );
			if( WorningWindow.GetType() != PRWorningWindow.eType.NONE )
			{
				WorningWindow.Close();
			}
		}

		return _isMoved;
	}

	/// <summary>
	/// Restarts the zoom coroutine so only one runs; with no stage loaded it stops the old one and
	/// starts none.
	/// </summary>
	public void UpdateZoom( float duration = 0.5f )
	{
		if( ZoomCoroutine != null )
		{
			StopCoroutine( ZoomCoroutine );
		}

		if( Xnum == 0 || Ynum == 0 )
		{
			return;
		}
		ZoomCoroutine = StartCoroutine( StartZoom(duration) );
	}

	/// <summary>
	/// Eases StageRoot's position and scale toward the zoom target with a cubic in-out curve over
	/// duration. WORLD ends once reached, while CURSOR and PLAYER keep running and re-aim every
	/// frame, so the view follows.
	/// </summary>
	IEnumerator StartZoom( float duration )
	{
		var _fromPos	= StageRoot.transform.localPosition;
		var _toPos		= Vector3.zero;
		var _fromScale	= StageRoot.transform.localScale;
		var _toScale	= Vector3.zero;
		float _scale	= 1.0f;

		var _state		= this.State;
		var _zoom		= this.Zoom;

		bool isContinue = true;
		float c = 0;
		float t = 0;

		while( isContinue )
		{
			if( duration > 0 )
			{
				c += Time.deltaTime / duration;
			}
			else
			{
				c = 1;
			}

			// Cubic ease in-out: c 0.25 gives t 0.0625, and c 0.75 gives t 0.9375.
			var s = c / 0.5f;
			if (s < 1) {
				t = 0.5f * s * s * s;
			} else {
				s -= 2;
				t = 0.5f * (s * s * s + 2);
			}

			if( t >= 1.0f )
			{
				t = 1.0f;
				if( Zoom == eZoom.WORLD )
				{
					isContinue = false;
				}
			}

			switch( Zoom )
			{
			case eZoom.WORLD:
				// Fits the larger side into nine units: a 15-wide stage scales to 0.6.
				_scale = 9.0f / Mathf.Max( Xnum, Ynum );
				_toPos = Vector3.zero;
				break;

			case eZoom.CURSOR:
				_scale = 2.0f;
				// Moves the stage so that the target's rotated, scaled position lands at the
				// origin.
				_toPos = StageRoot.transform.localRotation * -Cursor.transform.localPosition * _scale;
				break;

			case eZoom.PLAYER:
				_scale = 2.0f;
				// Without a player (removed by a blast, or a stage without a start), the view keeps
				// its last target.
				if( Player != null )
				{
					_toPos = StageRoot.transform.localRotation * -Player.transform.localPosition * _scale;
				}
				break;
			}
			_toScale.Set( _scale, _scale, _scale );

			StageRoot.transform.localPosition = ( _toPos - _fromPos ) * t + _fromPos;
			StageRoot.transform.localScale    = ( _toScale - _fromScale ) * t + _fromScale;

			if( CursorCanvasRoot != null )
			{
				// Counter-scales the cursor UI: stage scale 2 gives 1, and scale 1 gives 1.5.
				CursorCanvasRoot.transform.localScale = new Vector3(2.0f, 2.0f, 2.0f) - StageRoot.transform.localScale/2.0f;
			}
		
			// A state or zoom change during the tween restarts the curve from the current pose. A
			// PLAYER zoom in put or edit becomes CURSOR; otherwise a CURSOR zoom becomes PLAYER.
			if( _state != this.State || _zoom != this.Zoom )
			{
				c = 0;
				t = 0;
				if( ( State == eState.PUT || State == eState.EDIT ) && Zoom == eZoom.PLAYER )
				{
					Zoom = eZoom.CURSOR;
				}
				else if( Zoom == eZoom.CURSOR )
				{
					Zoom = eZoom.PLAYER;
				}
				_state = this.State;
				_zoom = this.Zoom;

				_fromPos = StageRoot.transform.localPosition;
				_fromScale = StageRoot.transform.localScale;
			}

			yield return null;
		}

		ZoomCoroutine = null;
	}

	/// <summary>
	/// Chooses the key help line for the state and any open window, then converts it with
	/// Utility.KeyHelpConv before showing it.
	/// </summary>
	public void UpdateKeyHelp()
	{
		string _str;

		switch( State )
		{
		case eState.PUT:
			if( BlockPlate.Count == 0 )
			{
				_str = "[8]移動 [1]戻す [2]開始 [3]ズーム [4][5]ブロック切替 [6][7]回転";
			}
			else
			{
				_str = "[8]移動 [0]配置 [1]戻す [3]ズーム [4][5]ブロック切替 [6][7]回転";
			}
			break;
		case eState.RUN:
			_str = "[1]やり直し [2]スキップ [3]ズーム [6][7]回転";
			break;
		case eState.CLEAR:
			if( DialogWindow.IsOpen() )
			{
				_str = "[14]選択 [0]決定 [1]閉じる";
			}
			else
			{
				_str = string.Empty;
			}
			break;
		case eState.GAMEOVER:
			_str = string.Empty;
			break;
		case eState.EDIT:
			if( DialogWindow.IsOpen() )
			{
				_str = "[14]選択 [0]決定 [1]閉じる";
			}
			else if( SelectWindow.IsOpen() )
			{
				_str = "[8]選択 [0][1][4]閉じる [2]追加 [3]削除 [5]向き";
			}
			else if( NameEntryWindow.IsOpen() )
			{
				_str = "[8]選択 [0]入力 [1]取消 [2]終了 [3]変換 [4][5]切替";
			}
			else if( EditorMenuWindow.IsOpen() )
			{
				_str = "[13]選択 [0]決定 [1][2]閉じる";
			}
			else
			{
				_str = "[8]移動 [0]配置 [1]消す [2]メニュー [3]ズーム [4]ブロック選択 [5]向き [6][7]回転";
			}
			break;
		default:
			_str = string.Empty;
			break;
		}

		_str = Utility.KeyHelpConv( _str );

		if( KeyHelpText )
		{
			KeyHelpText.SetText( _str );
		}
	}

	public void SetStageTitle( string name )
	{
		if( StageTitleText == null )
		{
			return;
		}
		StageTitleText.text = name;
	}

	/// <summary>
	/// Clamps to 1..9, animates the water and re-seats the cursor, since GetHeight depends on the
	/// magma level.
	/// </summary>
	public void SetWaterHeight( int h )
	{
		WaterHeight = Mathf.Clamp( h, 1, 9 );
		UpdateWaterHeight( WaterHeight );
		var _posX = Mathf.RoundToInt( CursorPos.x );
		var _posY = Mathf.RoundToInt( CursorPos.y );
		var _posZ = GetHeight( _posX, _posY, false );
		UpdateCursor( _posX, _posY, _posZ );
	}

	/// <summary>
	/// Rounds the float level to the int that the stage file stores.
	/// </summary>
	public int GetWaterHeight()
	{
		return Mathf.RoundToInt( WaterHeight );
	}

	/// <summary>
	/// Shows the matching surface object and re-seats the cursor, because magma changes both
	/// GetHeight and the put check.
	/// </summary>
	public void SetWaterType( eWaterType type )
	{
		WaterType = type;
		Water.SetActive( type == eWaterType.WATER );
		Magma.SetActive( type == eWaterType.MAGMA );

		var _posX = Mathf.RoundToInt( CursorPos.x );
		var _posY = Mathf.RoundToInt( CursorPos.y );
		var _posZ = GetHeight( _posX, _posY, false );
		UpdateCursor( _posX, _posY, _posZ );
	}

	public eWaterType GetWatarType()
	{
		return WaterType;
	}

	/// <summary>
	/// Resizes the map to size by size about its centre. The current grid is copied, centred, into
	/// the 15 by 15 scratch grid, and the new map is cut from its centre. Cells outside the old map
	/// keep what earlier resizes left there, and empty ones get a floor tile at level 0. Example:
	/// going from 9 to 7 copies into 3..11 and keeps 4..10; growing back to 9 takes 3..11 again,
	/// restoring the trimmed ring.
	/// </summary>
	public void SetMapSize( int size )
	{
		if( Xnum == size && Ynum == size )
		{
			return;
		}

		// Updates only the stage metadata; the blocks are copied from the live grid below.
		ParseData(false);

		// Both copies rely on at most 15 columns each way and 9 levels, the scratch grid's size.
		var _max = Mathf.Max( Xnum, Ynum, 15 );
		var _offset = (_max - Xnum)/2;
		for( int i = 0; i < _max; ++i )
		{
			for( int j = 0; j < _max; ++j )
			{
				for( int k = 0; k < Znum; ++k )
				{
					if( i >= _offset && j >= _offset && i < _offset+Xnum && j < _offset+Ynum )
					{
						TmpBlockIdList[i][j][k] = BlockIdList[i-_offset][j-_offset][k];
					}
					else
					{
						if( TmpBlockIdList[i][j][k] == eBlockId.NONE )
						{
							TmpBlockIdList[i][j][k] = k==0 ? eBlockId.TILE_00 : eBlockId.NONE;
						}
					}
				}
			}
		}

		_offset = (_max-size)/2;
		Data.blocks.Clear();
		for( int i = 0; i < size; ++i )
		{
			var _y = new Y();
			for( int j = 0; j < size; ++j )
			{
				var _z = new Z();
				for( int k = 0; k < Znum; ++k )
				{
					_z.z.Add( (int)TmpBlockIdList[i+_offset][j+_offset][k] );
				}
				_y.y.Add( _z );
			}
			Data.blocks.Add( _y );
		}

		// オブジェクトを全部消す
		DeleteStage();


		// ブロック作成
		CreateStage( Data );

		Xnum = Ynum = size;

		UpdateZoom( 0.5f );
	}

	/// <summary>
	/// Returns only the x size, as the map is kept square by SetMapSize.
	/// </summary>
	public int GetMapSize()
	{
		return Xnum;
	}

	/// <summary>
	/// A stage is playable with exactly three stars, a player, a goal and at least one plate.
	/// </summary>
	public bool IsPlayableStar()
	{
		return StarPosList.Count == 3;
	}

	public bool IsPlayableStart()
	{
		return Player != null;
	}

	public bool IsPlayableGoal()
	{
		for( int i=0; i<Xnum; ++i )
		{
			for( int j=0; j<Ynum; ++j )
			{
				for( int k=0; k<Znum; ++k )
				{
					if( BlockIdList[i][j][k] == eBlockId.GOAL )
					{
						return true;
					}
				}
			}
		}
		return false;
	}

	public bool IsPlayableBlockPlate()
	{
		return BlockPlate.Count > 0;
	}

	public bool IsPlayable()
	{
		return IsPlayableStar() && IsPlayableStart() && IsPlayableGoal() && IsPlayableBlockPlate();
	}

	/// <summary>
	/// Writes the editor state back into Data: title, owner from the save data, water, player
	/// facing (if a player exists), plates in ring order and, unless isBlockClear is false, the
	/// whole block grid. It does nothing before a grid exists.
	/// </summary>
	void ParseData( bool isBlockClear = true )
	{
		if( BlockIdList.Count == 0 )
		{
			return;
		}

		Data.name			 = StageTitleText.text;
		Data.owner			 = SaveData.GetContent().ownerName;
		Data.ownerID		 = SaveData.GetContent().ownerId;
		Data.waterHeight	 = GetWaterHeight();
		Data.waterType		 = (int)WaterType;
		if( Player != null )
		{
			Data.playerDirection = (int)Player.GetDirection();
		}

		Data.putBlocks.Clear();
		for( int i=0; i<BlockPlate.Count; ++i )
		{
			Data.putBlocks.Add( (int)BlockPlate[i].id );
		}

		if( isBlockClear )
		{
			Data.blocks.Clear();
			for( int i=0; i<Xnum; ++i )
			{
				var _y = new Y();
				for( int j=0; j<Ynum; ++j )
				{
					var _z = new Z();
					for( int k=0; k<Znum; ++k )
					{
						_z.z.Add( (int)BlockIdList[i][j][k] );
					}
					_y.y.Add( _z );
				}
				Data.blocks.Add( _y );
			}
		}
	}

	/// <summary>
	/// Syncs from the live grid, serialises Data with JsonUtility, encodes it and writes it as
	/// UTF-8 to FileName under the persistent data path.
	/// </summary>
	public void Save()
	{
		ParseData();

		var _path = Application.persistentDataPath + "/" + FileName;

		var _json = JsonUtility.ToJson( Data );
		Debug.Log( "Save json \n" + _json );

		var _enc = System.Text.Encoding.UTF8;
		System.IO.File.WriteAllText( _path, SaveData.encode( _json, EncryptKey ), _enc );
	}

	/// <summary>
	/// Reads and decodes a stage file and remembers its name for Save. A missing file is replaced
	/// by an empty stage, which is saved at once.
	/// </summary>
	public Stage Load( string fileName )
	{
		FileName = fileName;

		var _path = Application.persistentDataPath + "/" + FileName;

		if( System.IO.File.Exists( _path ) )
		{
			var _enc = System.Text.Encoding.UTF8;
			var _json = SaveData.decode( System.IO.File.ReadAllText(_path, _enc), EncryptKey ) + "  \n\n";
			Debug.Log( "Load json \n"+_json );
			Data = JsonUtility.FromJson<Stage>( _json );
		}
		else
		{
			Data = GetEmptyStage();
			Save();
		}

		return Data;
	}

	/// <summary>
	/// Loads from an asset and clears FileName.
	/// </summary>
	public Stage Load( TextAsset asset )
	{
		FileName = string.Empty;
		var _json = SaveData.decode( asset.text, EncryptKey ) + "  \n\n";
		Debug.Log( "Load json \n"+_json );
		Data = JsonUtility.FromJson<Stage>( _json );
		return Data;
	}

	/// <summary>
	/// Picks the first free name of the form stageNNNN.dat, counting from 0000 (stage0002.dat when
	/// 0000 and 0001 exist), then saves an empty stage there.
	/// </summary>
	public void NewFile()
	{
		var _fileName = string.Empty;

		int _no = 0;
		while( _fileName.Length == 0 )
		{
			var _path = Application.persistentDataPath + "/" + string.Format( "stage{0:0000}.dat", _no );

			if( !System.IO.File.Exists( _path ) )
			{
				_fileName = string.Format( "stage{0:0000}.dat", _no );
			}
			++_no;
		}

		FileName = _fileName;

		Data = GetEmptyStage();
		Save();
	}

	/// <summary>
	/// A 9 by 9 by 9 stage with a floor of TILE_00 at level 0, one TILE_00 plate and water height
	/// 0, which UpdateWaterHeight shows as flat.
	/// </summary>
	public Stage GetEmptyStage()
	{
		var _data  = new Stage();
		_data.name = SaveData.GetContent().ownerName + "のステージ";
		for( int i=0; i<9; ++i )
		{
			var _y = new Y();
			for( int j=0; j<9; ++j )
			{
				var _z = new Z();
				for( int k=0; k<9; ++k )
				{
					_z.z.Add( k == 0 ? (int)eBlockId.TILE_00 : (int)eBlockId.NONE );
				}
				_y.y.Add( _z );
			}
			_data.blocks.Add( _y );
		}

		for( int p=0; p<1; ++p )
		{
			_data.putBlocks.Add( (int)eBlockId.TILE_00 );
		}

		_data.waterHeight = 0;
		_data.waterType = (int)eWaterType.WATER;

		return _data;
	}

	/// <summary>
	/// Enters put mode. A null data reuses the current Data, which is how a retry rebuilds the same
	/// stage. A PLAYER zoom switches to CURSOR.
	/// </summary>
	public void StartPutMode( Stage data =null )
	{
		State = eState.PUT;
		SelectWindow.Hide();
		Cursor.gameObject.SetActive( true );

		if( data != null )
		{
			Data = data;
		}
		DeleteStage();
		CreateStage( Data );

		if( Zoom == eZoom.PLAYER )
		{
			Zoom = eZoom.CURSOR;
		}
		UpdateZoom( 0.5f );

		UpdateKeyHelp();

		StarNum = 0;
		UpdateStar();

		UpdateBG();
	}

	/// <summary>
	/// Enters edit mode on data, or on a new file when data is null, and fills the select window
	/// from BlockSettings; it always starts from the world view.
	/// </summary>
	public void StartEditMode( Stage data = null )
	{
		State = eState.EDIT;
		SelectWindow.Create( BlockSettings );
		SelectWindow.Show();
		Cursor.gameObject.SetActive( true );

		if( data == null )
		{
			NewFile();
		}
		else
		{
			Data = data;
		}
		DeleteStage();
		CreateStage( Data );

		Zoom = eZoom.WORLD;
		UpdateZoom( 0.5f );

		UpdateKeyHelp();

		StarNum = 0;
		UpdateStar();

		UpdateBG();

		IsEditor = true;
	}

	public void StartStageSelectMode()
	{
		State = eState.STAGE_SELECT;
		SelectWindow.Hide();
		Cursor.gameObject.SetActive( false );

		UpdateKeyHelp();

		UpdateBG();
	}

	/// <summary>
	/// Shows the first StarNum of the three icons.
	/// </summary>
	void UpdateStar()
	{
		if( Stars.Count != 3 )
		{
			return;
		}

		for( int i=0; i<3; ++i )
		{
			Stars[i].gameObject.SetActive( i < StarNum );
		}
	}

	/// <summary>
	/// When the list is not empty, it needs at least two backgrounds.
	/// </summary>
	void UpdateBG()
	{
		if( BackGrounds.Count == 0 )
		{
			return;
		}

		if( State == eState.EDIT )
		{
			BackGrounds[0].SetActive( false );
			BackGrounds[1].SetActive( true );
		}
		else
		{
			BackGrounds[0].SetActive( true );
			BackGrounds[1].SetActive( false );
		}
	}

	/// <summary>
	/// Ends a run: removes the block at pos, turns off fast speed and, once Utility.Invoke runs the
	/// delegate, either offers posting from the editor or records the play result. Posting needs
	/// three stars and a stage not yet uploaded. The best star count is kept.
	/// </summary>
	public void OnClear( Vector3 pos )
	{
		State = eState.CLEAR;

		DeleteStageBlock( pos );

		Player.SetSpeed( false );

		SoundManager.Instance.PlayBGM( SoundManager.eBGM.CLEAR );
		BrameVex.Utility.Invoke( this, delegate{
			if( IsEditor )
			{
				if( Data.isUpload )
				{
					DialogWindow.Open( "このステージはすでに投稿済のため\n投稿できません", delegate
					{
						FadeManager.Instance.CallFunc(delegate{
							StartEditMode( Data );
						}, 0.5f);
						SoundManager.Instance.PlayBGM( SoundManager.eBGM.EDIT );
					}, null,
						true
					);
					return;
				}
				else
				{
					if( StarNum >= 3 )
					{
						DialogWindow.Open( "このステージを投稿しますか？\n一度投稿すると修正出来ません", delegate
						{
							Loading.Instance.Open();
							WWWManager.Instance.PostStageData( Data, delegate( bool isSuccess )
							{
								Loading.Instance.Close();

								if( !isSuccess )
								{
									FailedPost();
								}
								else
								{
									SuccessPost();
								}
							});
						}, delegate
						{
							FadeManager.Instance.CallFunc(delegate{
								StartEditMode( Data );
							}, 0.5f);
							SoundManager.Instance.PlayBGM( SoundManager.eBGM.EDIT );
						}, 
							false
						);
					}
					else
					{
						DialogWindow.Open( "[3]を取ってクリアしないと\n投稿出来ません", delegate
						{
							FadeManager.Instance.CallFunc(delegate{
								StartEditMode( Data );
							}, 0.5f);
							SoundManager.Instance.PlayBGM( SoundManager.eBGM.EDIT );
						}, null,
							true
						);
					}
					return;
				}
			}
			else
			{
				// Local stages have no StageUID, so their results are filed under the stage name.
				var _key = (MainManager.Instance.StageUID==null?Data.name:MainManager.Instance.StageUID);
				var _result = SaveData.GetContent().GetStageResult( _key );
				_result.clear = true;
				_result.play++;
				_result.star = Mathf.Max( StarNum, _result.star );
				SaveData.GetContent().SetStageResult( _key, _result );
				SaveData.Instance().Save();

				// The extra dialog opens only for a server stage owned by someone else and not yet
				// marked good. Both answers report to the server before returning to stage select.
				if( !_result.good && MainManager.Instance.StageUID != null && MainManager.Instance.StageOwnerID != SaveData.GetContent().ownerId )
				{
					DialogWindow.Open( "<color=#FF6>【そーなのかー】</color>を送りますか？", delegate
					{
						_result.good = true;
						SaveData.GetContent().SetStageResult( _key, _result );
						SaveData.Instance().Save();
						WWWManager.Instance.UpdateStageData( MainManager.Instance.StageUID, 1, 1  );

						MainManager.Instance.Shene = MainManager.eShene.STAGE_SELECT;
						FadeManager.Instance.LoadLevel( "stage_select", 0.5f );
					},
					delegate
					{
						WWWManager.Instance.UpdateStageData( MainManager.Instance.StageUID, 1 ,0 );

						MainManager.Instance.Shene = MainManager.eShene.STAGE_SELECT;
						FadeManager.Instance.LoadLevel( "stage_select", 0.5f );
					},
						false
					);
					SoundManager.Instance.PlaySE( SoundManager.eSE.MENU );
				}
				else
				{
					// Coming from stage select, a server stage just reports the play, while a
					// local one may unlock a block; coming from anywhere else, the game returns to
					// edit select.
					if( MainManager.Instance.PreShene == MainManager.eShene.STAGE_SELECT )
					{
						if( MainManager.Instance.StageUID != null )
						{
							WWWManager.Instance.UpdateStageData( MainManager.Instance.StageUID, 0 ,0 );

							MainManager.Instance.Shene = MainManager.eShene.STAGE_SELECT;
							FadeManager.Instance.LoadLevel( "stage_select", 0.5f );
						}
						else
						{
							UnlockBlock();
						}
					}
					else
					{
						MainManager.Instance.Shene = MainManager.eShene.EDIT_SELECT;
						FadeManager.Instance.LoadLevel( "edit_select", 0.5f );
					}
				}
			}
		}, 4);

		UpdateKeyHelp();

		Zoom = eZoom.PLAYER;
		UpdateZoom( 0.5f );
	}

	/// <summary>
	/// The uploaded flag is set before the dialog, so the Save in its callback writes it.
	/// StartEditMode rebuilds the grid first, so that Save reads a loaded stage.
	/// </summary>
	void SuccessPost()
	{
		Data.isUpload = true;

		DialogWindow.Open( "ステージを投稿しました", delegate
		{
			StartEditMode( Data );
			Save();
			MainManager.Instance.Shene = MainManager.eShene.EDIT_SELECT;
			FadeManager.Instance.LoadLevel( "edit_select", 0.5f );
		}, null, 
			true
		);
	}

	/// <summary>
	/// Offers a retry. Each further failure opens this dialog again, and declining returns to the
	/// editor.
	/// </summary>
	void FailedPost()
	{
		DialogWindow.Open( "投稿に失敗しました\n再送信しますか？", delegate
		{
			Loading.Instance.Open();
			WWWManager.Instance.PostStageData( Data, delegate( bool isSuccess )
			{
				Loading.Instance.Close();

				if( !isSuccess )
				{
					FailedPost();
				}
				else
				{
					SuccessPost();
				}
			});
		}, delegate
		{
			FadeManager.Instance.CallFunc(delegate{
				StartEditMode( Data );
			}, 0.5f);
			SoundManager.Instance.PlayBGM( SoundManager.eBGM.EDIT );
		}, 
			false
		);
	}

	public void OnWater( Vector3 pos )
	{
		RunEffect( eEffect.WATER, pos, 0.75f );
	}

	public void OnStar( Vector3 pos )
	{
		StarNum++;
		UpdateStar();
		DeleteStageBlock( pos );

		RunEffect( eEffect.STAR, pos, 0.5f );

		SoundManager.Instance.PlaySE( SoundManager.eSE.STAR );
	}

	/// <summary>
	/// Flips every red arrow to the opposite direction (BL and TR swap, BR and TL swap), raises or
	/// lowers every red elevator and sets off every red bomb, then shows this switch as on.
	/// </summary>
	public void OnRedSwitch( Vector3 pos )
	{
		for( int i=0; i<Xnum; ++i )
		{
			for( int j=0; j<Ynum; ++j )
			{
				for( int k=0; k<Znum; ++k )
				{
					switch( GetBlockId(i, j, k) )
					{
						case eBlockId.RED_ARROW_BL:
							ChangeStageBlock( i, j, k, eBlockId.RED_ARROW_TR );
							break;
						case eBlockId.RED_ARROW_BR:
							ChangeStageBlock( i, j, k, eBlockId.RED_ARROW_TL );
							break;
						case eBlockId.RED_ARROW_TL:
							ChangeStageBlock( i, j, k, eBlockId.RED_ARROW_BR );
							break;
						case eBlockId.RED_ARROW_TR:
							ChangeStageBlock( i, j, k, eBlockId.RED_ARROW_BL );
							break;
						case eBlockId.RED_ELEVATOR_DOWN:
							ChangeStageBlock( i, j, k, eBlockId.RED_ELEVATOR_UP );
							break;
						case eBlockId.RED_ELEVATOR_UP:
							ChangeStageBlock( i, j, k, eBlockId.RED_ELEVATOR_DOWN );
							break;
						case eBlockId.RED_BOMB:
							Bomb( i, j, k, eBlockId.RED_BOMB );
							break;
					}
				}
			}
		}

		ChangeStageBlock( pos, eBlockId.RED_SWITCH_ON );
		RunEffect( eEffect.SWITCH, pos, BlockHeight );
		SoundManager.Instance.PlaySE( SoundManager.eSE.SWITCH );
	}

	/// <summary>
	/// Works like OnRedSwitch for yellow blocks; the red elevator cases do nothing.
	/// </summary>
	public void OnYellowSwitch( Vector3 pos )
	{
		for( int i=0; i<Xnum; ++i )
		{
			for( int j=0; j<Ynum; ++j )
			{
				for( int k=0; k<Znum; ++k )
				{
					switch( GetBlockId(i, j, k) )
					{
						case eBlockId.RED_ELEVATOR_DOWN:
						case eBlockId.RED_ELEVATOR_UP:
							break;
						case eBlockId.YELLOW_ARROW_BL:
							ChangeStageBlock( i, j, k, eBlockId.YELLOW_ARROW_TR );
							break;
						case eBlockId.YELLOW_ARROW_BR:
							ChangeStageBlock( i, j, k, eBlockId.YELLOW_ARROW_TL );
							break;
						case eBlockId.YELLOW_ARROW_TL:
							ChangeStageBlock( i, j, k, eBlockId.YELLOW_ARROW_BR );
							break;
						case eBlockId.YELLOW_ARROW_TR:
							ChangeStageBlock( i, j, k, eBlockId.YELLOW_ARROW_BL );
							break;
						case eBlockId.YELLOW_ELEVATOR_DOWN:
							ChangeStageBlock( i, j, k, eBlockId.YELLOW_ELEVATOR_UP );
							break;
						case eBlockId.YELLOW_ELEVATOR_UP:
							ChangeStageBlock( i, j, k, eBlockId.YELLOW_ELEVATOR_DOWN );
							break;
						case eBlockId.YELLOW_BOMB:
							Bomb( i, j, k, eBlockId.YELLOW_BOMB );
							break;
					}
				}
			}
		}

		ChangeStageBlock( pos, eBlockId.YELLOW_SWITCH_ON );
		RunEffect( eEffect.SWITCH, pos, BlockHeight );
		SoundManager.Instance.PlaySE( SoundManager.eSE.SWITCH );
	}

	/// <summary>
	/// Raises the water one level, clamped at 9 by SetWaterHeight.
	/// </summary>
	public void OnWataerUpSwitch( Vector3 pos )
	{
		SetWaterHeight( GetWaterHeight() + 1 );
		ChangeStageBlock( pos, eBlockId.WATER_UP_SWITCH_ON );
		RunEffect( eEffect.SWITCH, pos, BlockHeight );
		SoundManager.Instance.PlaySE( SoundManager.eSE.WATER );
	}

	/// <summary>
	/// Lowers the water one level, clamped at 1 by SetWaterHeight.
	/// </summary>
	public void OnWataerDownSwitch( Vector3 pos )
	{
		SetWaterHeight( GetWaterHeight() - 1 );
		ChangeStageBlock( pos, eBlockId.WATER_DOWN_SWITCH_ON );
		RunEffect( eEffect.SWITCH, pos, BlockHeight );
		SoundManager.Instance.PlaySE( SoundManager.eSE.WATER );
	}

	/// <summary>
	/// Deletes the block at a cell and, if it was a bomb of bombId's colour, blasts the 3 by 3
	/// columns around it from one level below up to the top. A same-colour bomb in range chains the
	/// blast, and because the deleted cell reads NONE, the recursion ends. Example: a bomb at (4,
	/// 4, 2) clears columns 3..5 by 3..5 from level 1 up.
	/// </summary>
	void Bomb( int x, int y, int z, eBlockId bombId )
	{
		var _removeId = GetBlockId( x, y, z );
		// DeleteStageBlock keeps level 0 and the cell holding the Player, so the floor survives;
		// the player is removed separately below.
		DeleteStageBlock( x, y, z, 0 );

		if( _removeId != bombId )
		{
			return;
		}

		RunEffect( eEffect.EXPROSION, x, y, z, 1.0f );

		for( int i = z-1; i < Znum; ++i )
		{
			Bomb( x-1, y-1, i, bombId );
			Bomb( x-1, y  , i, bombId );
			Bomb( x-1, y+1, i, bombId );

			Bomb( x  , y-1, i, bombId );
			Bomb( x  , y  , i, bombId );
			Bomb( x  , y+1, i, bombId );

			Bomb( x+1, y-1, i, bombId );
			Bomb( x+1, y  , i, bombId );
			Bomb( x+1, y+1, i, bombId );
		}

		if( Player != null )
		{
			// A player within one column of the bomb in both x and y shrinks away and Player
			// becomes null; StartZoom and the run handling check for null.
			if( Mathf.Abs( Player.PositionInStage.x - x ) <= 1 && Mathf.Abs( Player.PositionInStage.y - y ) <= 1 )
			{
				iTween.ScaleTo( Player.gameObject, iTween.Hash("time", 0.5f, "scale", Vector3.zero, "islocal", true ) );
				Destroy( Player.gameObject, 1 );
				Player = null;
			}
		}

		SoundManager.Instance.PlaySE( SoundManager.eSE.EXPLOSION );
	}

	void RunEffect( eEffect index, Vector3 pos, float scale = 1 )
	{
		var _x = Mathf.RoundToInt( pos.x );
		var _y = Mathf.RoundToInt( pos.y );
		var _z = Mathf.RoundToInt( pos.z );
		RunEffect( index, _x, _y, _z, scale );
	}

	/// <summary>
	/// Plays the listed effect one level above the cell, scaled by the stage's current scale, and
	/// destroys it after two seconds.
	/// </summary>
	void RunEffect( eEffect index, int x, int y, int z, float scale = 1 )
	{
		var _index = (int)index;
		if( _index >= Effects.Count )
		{
			return;
		}

		var _root = new GameObject( "effect" );
		_root.transform.SetParent( StageRoot.transform );
		_root.transform.localPosition = GetPosition( x, y, z + 1 );
		_root.transform.localRotation = Quaternion.Euler( Vector3.zero );
		scale *= StageRoot.transform.localScale.x;
		_root.transform.localScale = new Vector3( scale, scale, scale );
		var _emitter = _root.AddComponent<EffekseerEmitter>();
		_emitter.Play( Effects[_index] );

		Destroy( _root, 2.0f );
	}

	/// <summary>
	/// Asks to leave a put-mode stage with nothing put: back to the editor after a test run,
	/// otherwise to the screen it came from. Cancelling does nothing.
	/// </summary>
	void Back()
	{
		if( IsEditor )
		{
			DialogWindow.Open( "エディット画面に戻りますか？", delegate
			{
				FadeManager.Instance.CallFunc(delegate{
					StartEditMode( Data );
				}, 0.5f);
				SoundManager.Instance.PlayBGM( SoundManager.eBGM.EDIT );
			}, delegate
			{
			}, 
				false
			);
		}
		else
		{
			DialogWindow.Open( "ステージ選択画面に戻りますか？", delegate
			{
				if( MainManager.Instance.PreShene == MainManager.eShene.STAGE_SELECT )
				{
					MainManager.Instance.Shene = MainManager.eShene.STAGE_SELECT;
					FadeManager.Instance.LoadLevel( "stage_select", 0.5f );
				}
				else
				{
					MainManager.Instance.Shene = MainManager.eShene.EDIT_SELECT;
					FadeManager.Instance.LoadLevel( "edit_select", 0.5f );
				}
			}, delegate
			{
			}, 
				false
			);
		}
	}

	/// <summary>
	/// Grants MainManager's unlock id once, saves, and shows the ids in brackets before going to
	/// stage select. Unlocking a lower elevator also unlocks the upper elevator of the same colour.
	/// </summary>
	void UnlockBlock()
	{
		if( !SaveData.GetContent().unlockBlock.Contains((int)MainManager.Instance.UnlockID) && MainManager.Instance.UnlockID != eBlockId.NONE )
		{
			var _str = "ステージエディットで\n新しいブロックが使えるようになりました！\n[" + (int)MainManager.Instance.UnlockID + "]";
			SaveData.GetContent().unlockBlock.Add( (int)MainManager.Instance.UnlockID );

			switch( MainManager.Instance.UnlockID )
			{
			case eBlockId.RED_ELEVATOR_DOWN:
				SaveData.GetContent().unlockBlock.Add( (int)eBlockId.RED_ELEVATOR_UP );
				_str += "[" + (int)eBlockId.RED_ELEVATOR_UP + "]";
				break;
			case eBlockId.YELLOW_ELEVATOR_DOWN:
				SaveData.GetContent().unlockBlock.Add( (int)eBlockId.YELLOW_ELEVATOR_UP );
				_str += "[" + (int)eBlockId.YELLOW_ELEVATOR_UP + "]";
				break;
			}

			SaveData.Instance().Save();

			DialogWindow.Open( _str, delegate
			{
				MainManager.Instance.Shene = MainManager.eShene.STAGE_SELECT;
				FadeManager.Instance.LoadLevel( "stage_select", 0.5f );
			}, null, 
				true
			);

		}
		else
		{
			MainManager.Instance.Shene = MainManager.eShene.STAGE_SELECT;
			FadeManager.Instance.LoadLevel( "stage_select", 0.5f );
		}
	}
}
