/*
 * One row of the stage-select list. Set stores the stage name, star count, upload flag, stage
 * data, file name and online metadata, then redraws the icons. UpdateIcon turns on the StarList
 * objects for the star count and upload flag, using the black set while the row is selected.
 * Getters expose the stored values, and CheckVersion compares the stage version with the running
 * version.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class StageSelectItem : MonoBehaviour {

    [SerializeField]
    private Text StageName;

    [SerializeField]
    private List<GameObject> StarList;

    /// <summary>
    /// 最大星数
    /// </summary>
    private const int MAX_STAR_NUM = 3;
    /// <summary>
    /// Indexes into StarList, so that list needs eight objects in this order.
    /// </summary>
    private enum eStar
    {
        STAR0,
        STAR1,
        STAR2,
        STAR_BLACK0,
        STAR_BLACK1,
        STAR_BLACK2,
        UPLOAD,
        UPLOAD_BLACK,
    }

    /// <summary>
    /// 星数
    /// </summary>
    private int StarNum;

    /// <summary>
    /// アップローダーかどうか
    /// </summary>
    private bool IsUpload;

    /// <summary>
    /// 選択されているかどうか
    /// </summary>
    private bool IsSelect;

    /// <summary>
    /// ファイル名
    /// </summary>
    private string FileName = string.Empty;

	private BrameVex.Stage Data;

	private int Good;

    private string UID;

    private string OwnerID;

    private float Version;
    
    // Use this for initialization
    void Start ()
    {

    }
    
	
	// Update is called once per frame
	void Update () {
	
	}

	/// <summary>
	/// Optional arguments default to 0 likes, no ids and version 0.
	/// </summary>
	public void Set(string name, int star, bool upload, BrameVex.Stage data, string file, int good = 0, string uid = null, string owner = null, float version = 0.0f)
	{
        StageName.text = name;
        StarNum = star;
        IsUpload = upload;
        // The icons depend only on StarNum, IsUpload and IsSelect, so they can be drawn before the
        // remaining fields are set.
        UpdateIcon();
		Data = data;
        FileName = file;
		Good = good;
        UID = uid;
        OwnerID = owner;
        Version = version;
	}

    /// <summary>
    /// アイコンを更新
    /// </summary>
    public void UpdateIcon()
    {
        // Example: StarNum 2 and not selected turns on STAR0 and STAR1 and turns off STAR2 and all
        // black stars.
        StarList[(int)eStar.STAR0 ].SetActive( !IsSelect && StarNum >= 1);
        StarList[(int)eStar.STAR1 ].SetActive( !IsSelect && StarNum >= 2);
        StarList[(int)eStar.STAR2 ].SetActive( !IsSelect && StarNum >= 3);
        StarList[(int)eStar.STAR_BLACK0].SetActive( IsSelect && StarNum >= 1);
        StarList[(int)eStar.STAR_BLACK1].SetActive( IsSelect && StarNum >= 2);
        StarList[(int)eStar.STAR_BLACK2].SetActive( IsSelect && StarNum >= 3);
        StarList[(int)eStar.UPLOAD].SetActive( !IsSelect && IsUpload);
        StarList[(int)eStar.UPLOAD_BLACK].SetActive( IsSelect && IsUpload);
    }

	public BrameVex.Stage GetData()
	{
		return Data;
	}

    /// <summary>
    /// Only records the flag; UpdateIcon must be called to show it.
    /// </summary>
    public void SetSelect( bool flag )
    {
        IsSelect = flag;
    }

    public string GetFileName()
    {
        return FileName;
    }

	public bool GetIsUpload()
	{
		return IsUpload;
	}

	public int GetGood()
	{
		return Good;
	}
	
	public string GetUID()
	{
        return UID;
	}

    public string GetOwnerID()
    {
        return OwnerID;
    }

    public bool  CheckVersion()
    {
        // True when the stage's version is no higher than VersionNum; the default 0 passes
        // whenever VersionNum is at least 0.
        return Version <= BrameVex.Utility.VersionNum;
    }
}
