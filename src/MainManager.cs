/*
 * A singleton that keeps the current and previous scene and the title, stage and edit selections
 * across scenes. On its first Awake it loads the save data and sets up input.
 */
using UnityEngine;

public class MainManager : SingletonMonoBehaviour<MainManager>
{
	public enum eShene
	{
		TITLE = 0,
		STAGE_SELECT,
		PLAY,
		EDIT_SELECT,
		EDIT,
		OPTION,
	};
	public eShene Shene;
	public eShene PreShene;
	public BrameVex.Stage StageData;
	public string StageFileName = "stage0000.dat";
	public string StageUID;
	public string StageOwnerID;
	public PRGameManager.eBlockId UnlockID;
	public int TitleIndex;
	public int StageSelectIndex;
	public int StageSelectPage;
	public int StageSelectMode;
	public int EditSelectIndex;
	public int EditSelectPage;



	protected override void Awake()
	{
		if( CheckInstance() == false ){
			return;
		}
		// InputEx.Init must come before Set: it resets the bindings to the defaults and creates
		// the timer lists that the saved layout is laid over.
		SaveData.Instance().Load();
		InputEx.Init();
		InputEx.Set(SaveData.GetContent().keyConfig);
	}

	// Update is called once per frame
	void Update ()
	{
		if (Input.GetKeyDown(KeyCode.Escape))
		{
		}
		if (Input.GetKeyDown(KeyCode.F12))
		{
			Application.CaptureScreenshot("screenshot.png");
		}
	}

	void OnApplicationQuit()
	{
	}
}
