/*
 * A UI panel that shows the search condition, stage creator and a count in one Text, filled from a
 * rich-text template. It opens and closes by tweening its own scale and alpha through GUITween.
 */
using UnityEngine;
using UnityEngine.UI;

public class InfoWindow : MonoBehaviour {
	protected static TitleManager instance;
	/// <summary>
	/// Finds the first TitleManager in the scene and caches it, logging a warning when none exists.
	/// </summary>
	public static TitleManager Instance {
		get {
			if (instance == null) {
				instance = (TitleManager)FindObjectOfType(typeof(TitleManager));
				if (instance == null) {
					Debug.LogWarning(typeof(TitleManager) + " is nothing");
				}
			}
			return instance;
		}
	}

	private string Search = "新しい順";
	private string Owner = "？？？";
	[SerializeField] private Text Text;
	private int Good;
	/// <summary>
	/// Unity rich-text colour tags wrap the headings; {0}, {1} and {2} take Search, Owner and Good.
	/// </summary>
	private const string TEMPLATE =
@"<color=#f66>【検索条件】</color>
{0} 

<color=#ff6>【ステージを作った人】</color>
{1} 

<color=#ff6>【そーなのかー】</color>
{2} ";

	// Use this for initialization
	private void Start () {
		// Starts hidden at zero scale and zero alpha so Open grows it from nothing; the object
		// needs a CanvasGroup.
		this.GetComponent<CanvasGroup> ().alpha = 0;
		this.GetComponent<RectTransform> ().localScale = Vector3.zero;
	}
	
	// Update is called once per frame
	private void Update () {
	}


    /// <summary>
    /// The setters only store values, so this must be called after them to show the changes.
    /// </summary>
    public void UpdateText() {
		Text.text = string.Format (TEMPLATE, this.Search, this.Owner, this.Good);
	}

	public void SetSearch(string text) {
		this.Search = text;
	}

	public void SetOwner(string text) {
		this.Owner = text;
	}
	public void SetGood(int good) {
		this.Good = good;
	}

	public void Open () {
		GUITween.ValueTo (this.GetComponent<RectTransform> (), this.GetComponent<CanvasGroup> (), 
							GUITween.Hash (
								"duration", 0.2f,
								"scale", new Vector3 (1, 1, 1),
								"alpha", 1,
								"ease", GUITween.EaseType.easeInOutSine)
						); 
	}

	public void Close () {
		GUITween.ValueTo (this.GetComponent<RectTransform> (), this.GetComponent<CanvasGroup> (), 
			GUITween.Hash (
				"duration", 0.2f,
				"scale", new Vector3 (0, 0, 0),
				"alpha", 0,
				"ease", GUITween.EaseType.easeInOutSine)
		); 
	}
}
