/*
 * A controller-driven on-screen keyboard for entering a name of up to MaxNum characters. Awake
 * hides the panel and builds a 10 by 5 grid of character cells plus a row of name slots. Open and
 * Close scale and fade the panel in and out and move State through its phases, and Update reads
 * buttons only while State is OPEN. The grid shows page 0 of the selected character group from
 * CharList: A copies the highlighted cell into the current name slot, and Y then cycles that slot
 * through the group's other pages at the same cell. GetName and SetName read and fill the slots,
 * and closing either calls the hook set through SetOnCloseFunc or hands a non-empty name to
 * PRGameManager.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Needs a CanvasGroup and a RectTransform on the same object, which Awake, Open and Close fetch
/// with GetComponent.
/// </summary>
public class NameEntry : MonoBehaviour
{
    /// <summary>
    /// Number of name slots Create builds; it also bounds NameIndex and limits how much of a string
    /// SetName keeps.
    /// </summary>
    [SerializeField]
    int MaxNum = 16;		//I
    [SerializeField]
    Font Font;				//I
    [SerializeField]
    RectTransform Cursor;	//I
    [SerializeField]
    RectTransform NameCursor;	//I

    [SerializeField]
    Sprite BG;			//I

    /// <summary>
    /// The 50 grid cells in row-major order, so a cell's index is column + row * H_NUM, the same
    /// form as SelectedIndex.
    /// </summary>
    List<Text> CharTextLst = new List<Text>();
    /// <summary>
    /// One Text per name slot from left to right; an empty text marks an empty slot.
    /// </summary>
    List<Text> NameTextLst = new List<Text>();

    /// <summary>
    /// Grid size is H_NUM columns by V_NUM rows, 50 cells, which matches the 50 strings in each
    /// page of CharList.
    /// </summary>
    const int H_NUM = 10;
    const int V_NUM = 5;
    /// <summary>
    /// Spacing in pixels between cell centres; Create and MoveCursor use the same formula with it,
    /// so the cursor lands on the cells.
    /// </summary>
    const int MARGIN_X = 100;
    const int MARGIN_Y = 100;
    /// <summary>
    /// Wrap bounds for MoveCursor; they hold the same values as H_NUM and V_NUM.
    /// </summary>
    const int X_MAX = 10;
    const int Y_MAX = 5;

    /// <summary>
    /// Row-major index of the highlighted cell, from 0 to 49.
    /// </summary>
    int SelectedIndex = 0;

    /// <summary>
    /// Name slot that A writes into and B clears, kept within 0 to MaxNum - 1 by clamping.
    /// </summary>
    int NameIndex = 0;

    /// <summary>
    /// Index of the group in CharList shown on the grid, stepped by L1 and R1.
    /// </summary>
    int SelectedType = 0;

    // 変更した文字
    int ChangedChar = 0;
    /// <summary>
    /// Group and cell of the last character entered with A, or -1 when there is none;
    /// ChangeNameChar needs both to cycle that character's variants.
    /// </summary>
    int ChangedCharType = -1;
    int ChangedCharIndex = -1;

    /// <summary>
    /// Nested as group, then page, then 50 strings in grid order. Only page 0 is ever shown; later
    /// pages hold variants of the page-0 character at the same cell, and an empty string marks a
    /// cell with no character.
    /// </summary>
    List<List<List<string>>> CharList = new List<List<List<string>>>()
    {
        // ひらがな
        new List<List<string>>()
        {
            new List<string>()
            {
                "あ", "か", "さ", "た", "な", "は", "ま", "や", "ら", "わ",
                "い", "き", "し", "ち", "に", "ひ", "み", "ゆ", "り", "を",
                "う", "く", "す", "つ", "ぬ", "ふ", "む", "よ", "る", "ん",
                "え", "け", "せ", "て", "ね", "へ", "め", "ー", "れ", "ゐ",
                "お", "こ", "そ", "と", "の", "ほ", "も",  "",  "ろ", "ゑ",
            },
            new List<string>()
            {
                "ぁ", "が", "ざ", "だ",  "",  "ば",  "",  "ゃ",  "",  "ゎ",
                "ぃ", "ぎ", "じ", "ぢ",  "",  "び",  "",  "ゅ",  "",   "",
                "ぅ", "ぐ", "ず", "づ",  "",  "ぶ",  "",  "ょ",  "",   "",
                "ぇ", "げ", "ぜ", "で",  "",  "べ",  "",  "～",  "",   "",
                "ぉ", "ご", "ぞ", "ど",  "",  "ぼ",  "",   "",   "",   "",
            },
            new List<string>()
            {
                 "",   "",   "",   "",   "", "ぱ",   "",   "",   "",   "",
                 "",   "",   "",   "",   "", "ぴ",   "",   "",   "",   "",
                "ゔ",  "",   "",  "っ",  "", "ぷ",   "",   "",   "",   "",
                 "",   "",   "",   "",   "", "ぺ",   "",   "",   "",   "",
                 "",   "",   "",   "",   "", "ぽ",   "",   "",   "",   "",
            },
        },

        // カタカナ
        new List<List<string>>()
        {
            new List<string>()
            {
                "ア", "カ", "サ", "タ", "ナ", "ハ", "マ", "ヤ", "ラ", "ワ",
                "イ", "キ", "シ", "チ", "ニ", "ヒ", "ミ", "ユ", "リ", "ヲ",
                "ウ", "ク", "ス", "ツ", "ヌ", "フ", "ム", "ヨ", "ル", "ン",
                "エ", "ケ", "セ", "テ", "ネ", "ヘ", "メ", "ー", "レ", "ヰ",
                "オ", "コ", "ソ", "ト", "ノ", "ホ", "モ",  "",  "ロ", "ヱ",
            },
            new List<string>()
            {
                "ァ", "ガ", "ザ", "ダ",  "",  "バ",  "",  "ャ",  "",  "ヮ",
                "ィ", "ギ", "ジ", "ヂ",  "",  "ビ",  "",  "ュ",  "",   "",
                "ゥ", "グ", "ズ", "ヅ",  "",  "ブ",  "",  "ョ",  "",   "",
                "ェ", "ゲ", "ゼ", "デ",  "",  "ベ",  "",  "～",  "",   "",
                "ォ", "ゴ", "ゾ", "ド",  "",  "ボ",  "",   "",   "",   "",
            },
            new List<string>()
            {
                 "",   "",   "",   "",   "", "パ",   "",   "",   "",   "",
                 "",   "",   "",   "",   "", "ピ",   "",   "",   "",   "",
                "ヴ",  "",   "",  "ッ",  "", "プ",   "",   "",   "",   "",
                 "",   "",   "",   "",   "", "ペ",   "",   "",   "",   "",
                 "",   "",   "",   "",   "", "ポ",   "",   "",   "",   "",
            },
        },

        // 英数字・記号
        new List<List<string>>()
        {
            new List<string>()
            {
                "Ａ", "Ｂ", "Ｃ", "Ｄ", "Ｅ", "Ｆ", "Ｇ", "Ｈ", "Ｉ", "Ｊ",
                "Ｋ", "Ｌ", "Ｍ", "Ｎ", "Ｏ", "Ｐ", "Ｑ", "Ｒ", "Ｓ", "Ｔ",
                "Ｕ", "Ｖ", "Ｗ", "Ｘ", "Ｙ", "Ｚ",  "",   "",   "",   "",
                "０", "１", "２", "３", "４", "５", "６", "７", "８", "９",
                "※", "＋", "－", "＝", "★", "♥", "■", "◆", "▲", "▼",
            },
            new List<string>()
            {
                "ａ", "ｂ", "ｃ", "ｄ", "ｅ", "ｆ", "ｇ", "ｈ", "ｉ", "ｊ",
                "ｋ", "ｌ", "ｍ", "ｎ", "ｏ", "ｐ", "ｑ", "ｒ", "ｓ", "ｔ",
                "ｕ", "ｖ", "ｗ", "ｘ", "ｙ", "ｚ",  "",   "",   "",   "",
                "〇", "一", "二", "三", "四", "五", "六", "七", "八", "九",
                 "",   "",   "",   "", "☆", "♡", "□", "◇", "△", "▽",
            },
            new List<string>()
            {
                 "",   "",   "",   "",   "",   "",   "",   "",   "",   "",
                 "",   "",   "",   "",   "",   "",   "",   "",   "",   "",
                 "",   "",   "",   "",   "",   "",   "",   "",   "",   "",
                "零", "壱", "弐", "参", "肆", "伍", "陸", "漆", "捌", "玖",
                 "",   "",   "",   "",   "",   "",   "",   "",   "",   "",
            },
        },
        
        // 用語
        new List<List<string>>()
        {
            new List<string>()
            {
                "東", "西", "南", "北", "方", "宵", "闇",  "暗",   "夜",  "幽",
                "星", "日", "月", "火", "水", "木", "金",   "土",   "精",  "霊",
                "黒", "白", "赤", "黄", "緑", "青", "悪",   "鬼",   "怪",  "獄",
                "魔", "法", "森", "林", "竹", "店", "社",   "人",   "里",  "山",
                "河", "童", "天", "狗", "氷", "湖", "池",   "川",   "大",  "小",
            },
        },

        // 東方Project主要
        new List<List<string>>()
        {
            new List<string>()
            {
                "紅", "妖", "永", "花", "風", "地", "星", "神", "輝", "紺",
                "萃", "緋", "非", "心", "深", "殿", "蓮", "廟", "針", "珠",
                "映", "塚", "則", "綺", "秘", "時", "船", "戦", "城", "伝",
                "博", "麗", "抄", "楼", "録", "空", "庵", "争", "夢",  "々",
                "霧", "雨", "晴", "曇", "雪", "雷", "堂", "幻", "想", "郷",
            },
        },

        // その他
        new List<List<string>>()
        {
            new List<string>()
            {
                "鈴", "茨", "仙", "香", "求", "史", "口", "耳",   "目",  "鼻",
                "奈", "歌", "儚", "霖", "聞", "紀", "授", "童",  "祭",  "幼",
                "食", "類", "者", "物", "墓", "場", "邪", "聖",  "迷",  "路",
                "春", "夏", "秋", "冬", "面", "獣", "鳥", "鮫",  "蟹",  "鵺",
                "犬", "狼", "猫", "鼠", "狐", "狸", "獏", "蜃",  "魚",  "獺",
            },
        },
    };

    /// <summary>
    /// Starts as NONE, so Update ignores input until Open's tween has finished.
    /// </summary>
    eState State = eState.NONE;

    /// <summary>
    /// Tab images, one per group in CharList order; each needs a Text child for UpdateChar to
    /// recolour.
    /// </summary>
    [SerializeField]
    List<Image> TypeList;			//I
    [SerializeField]
    Color SelectedColor;			//I
    [SerializeField]
    Color UnselectedColor;			//I

    /// <summary>
    /// Optional close hook; when set, Close calls it instead of the default name handling.
    /// </summary>
    UnityAction OnCloseFunc = null;

    #region Unityフック
    void Awake()
    {
        // Starts invisible and at zero scale so Open can grow it to full size.
        this.GetComponent<CanvasGroup>().alpha = 0f;
        this.GetComponent<RectTransform>().localScale = Vector3.zero;
        // The cells must exist before MoveCursor, which reads their texts, and before
        // UpdateNameCursor, which reads slot positions.
        Create();
        MoveCursor(0, 0);
        // Snaps the name cursor to slot 0 without a tween while the panel is hidden.
        UpdateNameCursor(false);
    }

    public void Create()
    {
        CharTextLst.Clear();
        NameTextLst.Clear();
        for (int y = 0; y < V_NUM; ++y)
        {
            // 1列
            for (int x = 0; x < H_NUM; ++x)
            {
                GameObject root = new GameObject("Char");
                RectTransform rootTrans = root.AddComponent<RectTransform>();
                // 行
                rootTrans.SetParent(this.transform);
                rootTrans.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
                // Centres the grid: column 0 sits at x = -450 and column 9 at 450, row 0 at y =
                // 150 and row 4 at -250.
                rootTrans.anchoredPosition = new Vector2((x - 4.5f) * MARGIN_X, (y - 1.5f) * -MARGIN_Y);
                rootTrans.sizeDelta = new Vector2(90f, 90f);
                rootTrans.localRotation = Quaternion.Euler(0f, 0f, 0f);
                rootTrans.localScale = Vector3.one;
                // The BG sprite is the cell background; the label goes on a child object so it is
                // drawn over it.
                Image img = root.AddComponent<Image>();
                img.sprite = BG;

                GameObject obj = new GameObject();
                RectTransform trans = obj.AddComponent<RectTransform>();
                trans.SetParent(rootTrans);
                trans.localPosition = Vector3.zero;
                trans.anchoredPosition = Vector2.zero;
                trans.sizeDelta = new Vector2(64f, 64f);
                trans.localRotation = Quaternion.Euler(0f, 0f, 0f);
                trans.localScale = Vector3.one;
                Text lbl = obj.AddComponent<Text>();
                lbl.font = this.Font;
                lbl.fontSize = 64;
                lbl.color = new Color(1f, 1f, 1f);
                lbl.horizontalOverflow = HorizontalWrapMode.Overflow;
                lbl.verticalOverflow = VerticalWrapMode.Overflow;
                lbl.alignment = TextAnchor.MiddleCenter;
                CharTextLst.Add(lbl);
            }
        }
        for (int i = 0; i < MaxNum; ++i)
        {
            GameObject root = new GameObject("Name" + i);
            RectTransform rootTrans = root.AddComponent<RectTransform>();
            // 行
            rootTrans.SetParent(this.transform);
            rootTrans.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            // MaxNum / 2 is integer division; with 16 slots the offset is 7.5, placing slot 0 at x
            // = -450 and slot 15 at 450, 60 pixels apart, above the grid at y = 270.
            rootTrans.anchoredPosition = new Vector2((i - (MaxNum / 2 - 0.5f)) * 60, 270f);
            rootTrans.sizeDelta = new Vector2(48f, 48f);
            rootTrans.localRotation = Quaternion.Euler(0f, 0f, 0f);
            Text lbl = root.AddComponent<Text>();
            lbl.text = string.Empty;
            lbl.font = this.Font;
            lbl.fontSize = 48;
            lbl.color = new Color(1f, 1f, 1f);
            lbl.horizontalOverflow = HorizontalWrapMode.Overflow;
            lbl.verticalOverflow = VerticalWrapMode.Overflow;
            lbl.alignment = TextAnchor.MiddleCenter;
            NameTextLst.Add(lbl);
        }
        // A large sibling index moves both cursors after the newly created children, so they are
        // drawn over the cells and slots.
        Cursor.SetSiblingIndex(100);
        NameCursor.SetSiblingIndex(100);
        // Fills the grid with page 0 of the current group and colours the tabs.
        UpdateChar();
    }

    // Update is called once per frame
    void Update()
    {
        // Only OPEN reacts, and the else-if chain handles at most one button per frame, taking the
        // first match in the order listed.
        switch (State)
        {
        case eState.OPEN:
            if (InputEx.GetButtonDown(InputEx.Button.A))
            {
                AddNameChar();
                SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
            }
            else if (InputEx.GetButtonRepeat(InputEx.Button.B) && !InputEx.GetButton(InputEx.Button.A))
            {
                // B deletes only while A is not held, so pressing both does not add and delete in
                // turn.
                DeleteNameChar();
                SoundManager.Instance.PlaySE(SoundManager.eSE.CANCEL);
            }
            else if (InputEx.GetButtonDown(InputEx.Button.X))
            {
                // X closes from inside the panel through the same path as an outside Close call.
                Close();
                SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
            }
            else if (InputEx.GetButtonDown(InputEx.Button.Y))
            {
                ChangeNameChar();
                SoundManager.Instance.PlaySE(SoundManager.eSE.OK);
            }
            else if (InputEx.GetButtonDown(InputEx.Button.L1))
            {
                // L1 and R1 step through the six groups with wrap-around: from group 0, L1 goes to
                // group 5, and from group 5, R1 goes to group 0.
                --SelectedType;
                if (SelectedType < 0)
                {
                    SelectedType = CharList.Count - 1;
                }
                UpdateChar();
                SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
            }
            else if (InputEx.GetButtonDown(InputEx.Button.R1))
            {
                ++SelectedType;
                if (SelectedType >= CharList.Count)
                {
                    SelectedType = 0;
                }
                UpdateChar();
                SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
            }
            else if (InputEx.GetButtonRepeat(InputEx.Button.L) && !InputEx.GetButton(InputEx.Button.R))
            {
                // Each direction moves only while its opposite is not held, and GetButtonRepeat
                // lets a held button keep moving.
                MoveCursor(-1, 0);
            }
            else if (InputEx.GetButtonRepeat(InputEx.Button.R) && !InputEx.GetButton(InputEx.Button.L))
            {
                MoveCursor(1, 0);
            }
            else if (InputEx.GetButtonRepeat(InputEx.Button.U) && !InputEx.GetButton(InputEx.Button.D))
            {
                MoveCursor(0, -1);
            }
            else if(InputEx.GetButtonRepeat(InputEx.Button.D) && !InputEx.GetButton(InputEx.Button.U))
            {
                MoveCursor(0, 1);
            }
            break;
        }
    }
    #endregion

    #region 文字部
    void UpdateChar()
    {
        // Always page 0; the other pages are reached only through ChangeNameChar.
        int grid = 0;
        for (int i = 0; i < CharTextLst.Count; ++i)
        {
            CharTextLst[i].text = CharList[SelectedType][grid][i];
        }
        // The selected tab gets a SelectedColor fill with UnselectedColor text, while the others
        // get a transparent fill with SelectedColor text, the same pair inverted.
        for (int i = 0; i < TypeList.Count; ++i )
        {
            Image img = TypeList[i];
            Text txt = img.GetComponentInChildren<Text>();
            if (i == SelectedType)
            {
                img.color = SelectedColor;
                txt.color = UnselectedColor;
            }
            else
            {
                img.color = new Color(0f, 0f, 0f, 0f);
                txt.color = SelectedColor;
            }
        }
    }

    // 選択したカーソルを動かす
    void MoveCursor(int moveX, int moveY)
    {
        // Splits the row-major index into column and row; for example, index 23 is column 3, row
        // 2.
        int x = SelectedIndex % H_NUM;
        int y = SelectedIndex / H_NUM;
        if (moveX != 0)
        {
            bool loop = true;
            // Keeps stepping with wrap-around until it lands on a non-empty cell, so blank cells
            // are skipped. In hiragana row 4, moving right from column 6 passes the blank column 7
            // and stops at column 8. The loop ends only once such a cell is found in the row being
            // walked.
            while (loop)
            {
                x += moveX;
                if (x < 0)
                {
                    x = X_MAX - 1;
                }
                if (x >= X_MAX)
                {
                    x = 0;
                }
                SelectedIndex = x + (y * H_NUM);
                loop = (CharTextLst[SelectedIndex].text.Length == 0);
            }
        }
        else if (moveY != 0)
        {
            // The same skip-and-wrap walk along a column; moving down from row 4 wraps to row 0.
            bool loop = true;
            while (loop)
            {
                y += moveY;
                if (y < 0)
                {
                    y = Y_MAX - 1;
                }
                if (y >= Y_MAX)
                {
                    y = 0;
                }
                SelectedIndex = x + (y * H_NUM);
                loop = (CharTextLst[SelectedIndex].text.Length == 0);
            }
        }

        // Uses the same position formula as Create, so the cursor ends centred on the cell. With a
        // zero move it only re-aligns the cursor, which Awake and Open rely on.
        GUITween.ValueTo(Cursor, null,
            GUITween.Hash(
            "duration", 0.1f,
            "x", (x - 4.5f) * MARGIN_X,
            "y", (y - 1.5f) * -MARGIN_Y,
            "ease", GUITween.EaseType.easeInOutSine
            ));

        // No sound for MoveCursor(0, 0), the re-align call.
        if(moveX != 0 || moveY != 0)
        {
            SoundManager.Instance.PlaySE(SoundManager.eSE.CURSOR);
        }
    }

    // 名前に選択している文字を入れる
    void AddNameChar()
    {
        // Records the entered cell and group and resets the page counter, because grid texts come
        // only from page 0; ChangeNameChar cycles from this starting point.
        ChangedChar = 0;
        ChangedCharIndex = SelectedIndex;
        ChangedCharType = SelectedType;
        // 名前にもう文字が入っていたら次の場所へ
        if (!NameTextLst[NameIndex].text.Equals(string.Empty))
        {
            // An empty current slot is filled in place, and a filled one advances to the next. The
            // clamp holds the index at the last slot, so with 16 slots all filled, a new character
            // overwrites slot 15.
            NameIndex = Mathf.Clamp(NameIndex + 1, 0, MaxNum - 1);
        }
        NameTextLst[NameIndex].text = CharTextLst[SelectedIndex].text;
        UpdateNameCursor();
    }

    // 名前の文字を削除する
    void DeleteNameChar()
    {
        // Clearing the recorded cell stops Y from changing the slot left of the deleted one.
        ChangedChar = 0;
        ChangedCharIndex = -1;
        ChangedCharType = -1;
        // Clears the current slot, then steps back; at slot 0 it clears and stays, so repeated B
        // presses empty the name from the end.
        NameTextLst[NameIndex].text = string.Empty;
        NameIndex = Mathf.Clamp(NameIndex - 1, 0, MaxNum - 1);
        UpdateNameCursor();
    }

    // 名前の文字を変更する
    void ChangeNameChar()
    {
        // Does nothing on an empty slot, or when no character has been entered since the last
        // delete or SetName.
        if(NameTextLst[NameIndex].text.Equals(string.Empty) || ChangedCharIndex < 0)
        {
            return;
        }
        // Uses the recorded group, not SelectedType, so switching tabs after entering a character
        // still cycles that character. Groups with one page give max 1, so the counter returns to
        // 0 and the character stays the same.
        int max = CharList[ChangedCharType].Count;
        ++ChangedChar;
        if (ChangedChar >= max)
        {
            ChangedChar = 0;
        }
        string nowChar = CharList[ChangedCharType][ChangedChar][ChangedCharIndex];
        // A blank variant restarts at page 0. For か, page 1 gives が, and page 2 is blank, so the
        // next press returns to か; は cycles through ば and ぱ before coming back.
        if (nowChar.Equals(string.Empty))
        {
            ChangedChar = 0;
            nowChar = CharList[ChangedCharType][ChangedChar][ChangedCharIndex];
        }
        NameTextLst[NameIndex].text = nowChar;
    }

    // 名前カーソルを更新
    void UpdateNameCursor(bool animation = true)
    {
        // カーソルを移動
        if(animation)
        {
            // The animated path tweens to the slot's position; the snap path is used from Awake
            // while the panel is hidden.
            Vector2 pos = NameTextLst[NameIndex].rectTransform.anchoredPosition;

            GUITween.ValueTo(NameCursor, null,
                GUITween.Hash(
                "duration", 0.1f,
                "x", pos.x,
                "y", pos.y,
                "ease", GUITween.EaseType.easeInOutSine
                ));
        }
        else
        {
            NameCursor.anchoredPosition = NameTextLst[NameIndex].rectTransform.anchoredPosition;
        }
    }
    #endregion

    #region 入出力
    public string GetName()
    {
        // Concatenates every slot in order; empty slots add nothing, so a gap between characters
        // disappears from the result.
        string result = string.Empty;
        for (int i = 0; i < MaxNum; ++i)
        {
            result += NameTextLst[i].text;
        }
        return result;
    }

    public void SetName(string name)
    {
        // Resets the input position and turns off Y cycling, since the new text does not come from
        // a recorded grid cell.
        NameIndex = 0;
        ChangedCharIndex = -1;
        // Slots left from an earlier, longer name are cleared first.
        for (int i = 0; i < MaxNum; ++i)
        {
            NameTextLst[i].text = string.Empty;
        }
        if (name.Length > 0)
        {
            // Takes one UTF-16 code unit per slot and drops anything past MaxNum. NameIndex ends
            // on the last filled slot: "ABC" fills slots 0 to 2 and leaves NameIndex at 2, so the
            // next A appends at slot 3.
            for (int i = 0; i < MaxNum && i < name.Length; ++i)
            {
                NameTextLst[i].text = name.Substring(i, 1);
                if(NameTextLst[i].text.Length > 0)
                {
                    NameIndex = i;
                }
            }
        }
        else
        {
            NameIndex = 0;
        }
        // Animated, so the cursor glides to the new position if the panel is visible.
        UpdateNameCursor();
    }

    public void Open()
    {
        // Repeated calls while opening or already open are ignored.
        if (State == eState.OPEN || State == eState.OPEN_START)
        {
            return;
        }
        
        State = eState.OPEN_START;
        // Runs when the tween ends; only then does State become OPEN so input starts, and the
        // cursor is re-aligned.
        UnityAction func = () =>
            {
                State = eState.OPEN;
                MoveCursor(0, 0);
            };

        // Grows to full scale and fades in over 0.2 seconds.
        GUITween.ValueTo(this.GetComponent<RectTransform>(), this.GetComponent<CanvasGroup>(),
            GUITween.Hash(
            "duration", 0.2f,
            "scale", new Vector3(1f, 1f, 1f),
            "alpha", 1f,
            "ease", GUITween.EaseType.easeInOutSine,
            "callback", func
            ));
    }

    public void Close()
    {
        // Ignored while already closing or closed; from NONE, OPEN_START or OPEN it proceeds.
        if (State == eState.CLOSE_START || State == eState.CLOSE)
        {
            return;
        }

        State = eState.CLOSE_START;
        UnityAction func;
        // The branch is chosen when Close is called, so a hook set later does not affect a close
        // already running.
        if (OnCloseFunc == null)
        {
            func = () =>
            {
                State = eState.CLOSE;
                // Without a hook, finishing refreshes the key help and passes the name on as the
                // stage title, but only if the name is non-empty.
                PRGameManager.Instance.UpdateKeyHelp();
                string enteredName = GetName();
                if(enteredName.Length > 0)
                {
                    PRGameManager.Instance.SetStageTitle(enteredName);
                }
            };
        }
        else
        {
            func = () =>
            {
                State = eState.CLOSE;
                OnCloseFunc();
            };
        }

        // Shrinks and fades out over 0.2 seconds; State becomes CLOSE only in the callback.
        GUITween.ValueTo(this.GetComponent<RectTransform>(), this.GetComponent<CanvasGroup>(),
            GUITween.Hash(
            "duration", 0.2f,
            "scale", new Vector3(0f, 0f, 0f),
            "alpha", 0f,
            "ease", GUITween.EaseType.easeInOutSine,
            "callback", func
            ));
    }

    public bool IsOpen()
    {
        // Counts CLOSE_START as open, so callers see the panel as open until the fade-out
        // finishes; NONE and CLOSE count as closed.
        return (State == eState.OPEN) || (State == eState.OPEN_START) || (State == eState.CLOSE_START);
    }

    public void SetOnCloseFunc(UnityAction action)
    {
        // Passing null restores the default close behaviour.
        OnCloseFunc = action;
    }
    #endregion

    /// <summary>
    /// States run in the order NONE, OPEN_START, OPEN, CLOSE_START, CLOSE, and each _START state
    /// lasts while its tween plays.
    /// </summary>
    enum eState
    {
        NONE,				//何もしていない
        CLOSE,				//表示していない
        CLOSE_START,        //閉じた直後
        OPEN,				//表示している
        OPEN_START,			//開いた直後
    }
}
