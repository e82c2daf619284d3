/*
 * Shows a paged list of stage files saved in persistentDataPath, 14 slots per page, and previews
 * the selected stage through PRGameManager. Start counts consecutive stage files to find the last
 * page, restores the saved index and page from MainManager, and builds the list. LoadStageList
 * fills one page and ends it with a new-stage item at the first missing file, if that falls on the
 * page. MoveCursor and MovePage change the selection and rebuild the preview. A opens the stage
 * for editing, or for an uploaded stage asks through DialogWindow about test play, while B returns
 * to the title.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;

public class EditSelectManager : MonoBehaviour
{
    [SerializeField]
    RectTransform Cursor;
    int SelectedIndex;
    [SerializeField]
    RectTransform Layout;
    [SerializeField]
    List<RectTransform> Contents = new List<RectTransform>();
    [SerializeField]
    PictoText KeyHelpText;

    [SerializeField]
    GameObject StageSelectItemPrefab;
    List<StageSelectItem> StageSelectItemList = new List<StageSelectItem>();

    int PageNum;
    int PageMax;
    [SerializeField]
    Text PageNumText;
    [SerializeField]
    Text SheneTitleText;
    [SerializeField]
    DialogWindow DialogWindow;

    /// <summary>
    /// Slots per page: slot s on page p maps to file number s + p * 14.
    /// </summary>
    const int STAGE_MAX = 14;

    // Use this for initialization
    void Start()
    {
        UpdateKeyHelp();

        string path;
        int i = 0;
        bool isEnd = false;
        // Counts up from stage0000 until a file is missing; on exit i is one past that missing
        // number.
        while (!isEnd)
        {
            path = Application.persistentDataPath + "/" + string.Format("stage{0:0000}.dat", i);
            if (!File.Exists(path))
            {
                isEnd = true;
            }
            i++;
        }
        // i - 1 is the first missing number, so PageMax is the page that holds it. With files
        // 0–13, i ends at 15 and PageMax is 1, which leaves room for the new-stage slot; with
        // files 0–12 it is 0.
        PageMax = (i - 1) / STAGE_MAX;

        // Restores the position saved when leaving this scene; LoadStageList clamps the index to
        // the page.
        SelectedIndex = MainManager.Instance.EditSelectIndex;
        PageNum = MainManager.Instance.EditSelectPage;
        LoadStageList(PageNum);

        UpdatePageNum();
    }

    // Update is called once per frame
    void Update()
    {
        // While the dialog is showing or tweening, all list input is blocked.
        if (DialogWindow.IsOpen())
        {
            return;
        }

        if (InputEx.GetButtonDown(InputEx.Button.A))
        {
            MainManager.Instance.StageFileName = StageSelectItemList[SelectedIndex].GetFileName();
            MainManager.Instance.StageData = StageSelectItemList[SelectedIndex].GetData();
            MainManager.Instance.StageUID = null;
            MainManager.Instance.UnlockID = PRGameManager.eBlockId.NONE;

            // An uploaded stage cannot be edited: the dialog's Yes loads the main scene to play
            // it, and No leaves this scene as it is.
            if (StageSelectItemList[SelectedIndex].GetIsUpload())
            {
                DialogWindow.Open("このステージは投稿済のため編集出来ません\nテストプレイしますか？", () =>{
                    MainManager.Instance.Shene = MainManager.eShene.PLAY;
                    FadeManager.Instance.LoadLevel("main", 0.5f);
                    SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
                }, () =>{
                }
                , false
                );
                // Shene is set to PLAY before the dialog is answered; PreShene and the saved index
                // and page below are stored on both branches.
                MainManager.Instance.Shene = MainManager.eShene.PLAY;
            }
            else
            {
                MainManager.Instance.Shene = MainManager.eShene.EDIT;
                FadeManager.Instance.LoadLevel("main", 0.5f);
            }
            MainManager.Instance.PreShene = MainManager.eShene.EDIT_SELECT;
            MainManager.Instance.EditSelectIndex = SelectedIndex;
            MainManager.Instance.EditSelectPage = PageNum;

            SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
        }
        else if (InputEx.GetButtonDown(InputEx.Button.B))
        {
            MainManager.Instance.Shene = MainManager.eShene.TITLE;
            FadeManager.Instance.LoadLevel("title", 0.5f);

            // Saving the index and page lets Start restore the same position when this scene loads
            // again.
            MainManager.Instance.EditSelectIndex = SelectedIndex;
            MainManager.Instance.EditSelectPage = PageNum;

            SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
        }
        else if (InputEx.GetButtonRepeat(InputEx.Button.U) && !InputEx.GetButton(InputEx.Button.D))
        {
            // Up and Down move within the page with key repeat; L and R flip pages only on a fresh
            // press.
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
    /// Rebuilds one page: it destroys the old item objects, then for slots 0–13 it loads each
    /// existing file. It stops at the first missing file, which becomes a new-stage item holding an
    /// empty stage and the file name it would be saved under.
    /// </summary>
    void LoadStageList(int page = 0)
    {
        foreach (RectTransform content in Contents)
        {
            Destroy(content.gameObject);
        }
        Contents.Clear();
        StageSelectItemList.Clear();
        for (int i = 0; i < STAGE_MAX; i++)
        {
            string path = string.Format("stage{0:0000}.dat", i + (page * STAGE_MAX));
            string fullPath = Application.persistentDataPath + "/" + path;
            if (File.Exists(fullPath))
            {
                BrameVex.Stage stage = PRGameManager.Instance.Load(path);

                GameObject obj = Instantiate(StageSelectItemPrefab, Vector3.zero, Quaternion.Euler(0, 0, 0));
                RectTransform rect = obj.GetComponent<RectTransform>();
                rect.SetParent(Layout);
                rect.localScale = Vector3.one;
                Contents.Add(rect);

                StageSelectItem item = obj.GetComponent<StageSelectItem>();
                item.Set(stage.name, 0, stage.isUpload, stage, path);
                StageSelectItemList.Add(item);
            }
            else
            {
                GameObject obj = Instantiate(StageSelectItemPrefab, Vector3.zero, Quaternion.Euler(0, 0, 0));
                RectTransform rect = obj.GetComponent<RectTransform>();
                rect.SetParent(Layout);
                rect.localScale = Vector3.one;
                Contents.Add(rect);

                StageSelectItem item = obj.GetComponent<StageSelectItem>();
                item.Set("<color=#FFF8ABFF>新規作成</color>", 0, false, PRGameManager.Instance.GetEmptyStage(), path);
                StageSelectItemList.Add(item);

                break;
            }
        }

        // A page always has at least one item, since slot 0 is either a file or the new-stage
        // item; for example, index 10 on a page of 4 items becomes 3.
        SelectedIndex = Mathf.Clamp(SelectedIndex, 0, Contents.Count - 1);

        // Replaces the preview with the selected stage.
        PRGameManager.Instance.DeleteStage();
        PRGameManager.Instance.CreateStage(StageSelectItemList[SelectedIndex].GetData());
        PRGameManager.Instance.UpdateZoom(0.0f);
        StageSelectItemList[SelectedIndex].SetSelect(true);
        StageSelectItemList[SelectedIndex].UpdateIcon();

        // MoveCursor() with no move keeps the index, so it places the cursor without rebuilding
        // the preview or playing a sound.
        BrameVex.Utility.Invoke(this, () =>{
            MoveCursor();

        }, 1);
    }
    /// <summary>
    /// Deselects the old item, wraps the index (for example -1 from 0 goes to the last item) and
    /// tweens the cursor. It rebuilds the preview and plays a sound only when the index actually
    /// changes.
    /// </summary>
    void MoveCursor(int move = 0)
    {
        StageSelectItemList[SelectedIndex].SetSelect(false);
        StageSelectItemList[SelectedIndex].UpdateIcon();

        int lastSelect = SelectedIndex;

        int newIndex = SelectedIndex + move;
        int max = Contents.Count - 1;

        if (newIndex < 0)
        {
            newIndex = max;
        }
        if (newIndex > max)
        {
            newIndex = 0;
        }

        SelectedIndex = newIndex;
        // When the cursor is first shown, it is placed on the target at once, so the tween that
        // follows has no distance to cover.
        if (!Cursor.gameObject.activeInHierarchy)
        {
            Cursor.gameObject.SetActive(true);
            Cursor.anchoredPosition = new Vector2(
                Contents[newIndex].localPosition.x + Cursor.sizeDelta.x / 2.0f,
                Contents[newIndex].localPosition.y + Layout.localPosition.y - Cursor.sizeDelta.y / 2.0f
                );
        }
        GUITween.ValueTo(Cursor, null, GUITween.Hash("duration", 0.1f,
             "x", Contents[newIndex].localPosition.x + Cursor.sizeDelta.x / 2.0f,            
             "y", Contents[newIndex].localPosition.y + Layout.localPosition.y - Cursor.sizeDelta.y / 2.0f,
             "ease", GUITween.EaseType.easeInOutSine));

        if (lastSelect != SelectedIndex)
        {
            PRGameManager.Instance.DeleteStage();
            PRGameManager.Instance.CreateStage(StageSelectItemList[SelectedIndex].GetData());
            PRGameManager.Instance.UpdateZoom(0.0f);
            SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
        }
        StageSelectItemList[SelectedIndex].SetSelect(true);
        StageSelectItemList[SelectedIndex].UpdateIcon();
    }
    /// <summary>
    /// Wraps between 0 and PageMax, so L on page 0 goes to the last page. With PageMax 0 the page
    /// never changes and nothing reloads.
    /// </summary>
    void MovePage(int move)
    {
        int newPageNum = PageNum + move;
        int max = PageMax;

        if (newPageNum < 0)
        {
            newPageNum = max;
        }
        if (newPageNum > max)
        {
            newPageNum = 0;
        }
        if (PageNum != newPageNum)
        {
            PageNum = newPageNum;
            LoadStageList(PageNum);
            UpdatePageNum();
            if (move != 0)
            {
                SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
            }
        }
    }

    public void UpdateKeyHelp()
    {
        string str = "[8]選択 [0]決定 [1]戻る [3]ズーム [6][7]回転";
        // The bracketed numbers are converted by Utility.KeyHelpConv before display.
        str = BrameVex.Utility.KeyHelpConv(str);
        KeyHelpText.SetText(str);
    }
    public void UpdatePageNum()
    {
        // Shows the 1-based page over the total, each padded to width 2; for example, page 0 of
        // PageMax 1 shows as " 1/ 2".
        PageNumText.text = string.Format("{0,2}/{1,2}", PageNum + 1, PageMax + 1);
    }
}
