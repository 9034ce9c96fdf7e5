// Stands in for NGUI 2.x UIInput (Tasharen Entertainment's NGUI, not served by any registry): a text field.
// Selected (touched, or selected = true), it takes the text UICamera passes it (OnInput: characters,
// backspace, and Return, which submits: the field loses the selection, then functionName with the text is
// sent to eventReceiver, itself if none). Its label shows the text with a caret, or the default text.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	public UILabel label;
	public int maxChars;
	public string caratChar = "|";
	public Color activeColor = Color.white;
	public GameObject eventReceiver;
	public string functionName = "OnSubmit";

	string mText = "";
	string mDefaultText = "";
	Color mDefaultColor = Color.white;
	bool mDoInit = true;

	public string text
	{
		get
		{
			if (mDoInit) Init();
			return mText;
		}
		set
		{
			if (mDoInit) Init();
			mText = value ?? "";
			UpdateLabel();
		}
	}

	public bool selected
	{
		get { return UICamera.selectedObject == gameObject; }
		set
		{
			if (!value && UICamera.selectedObject == gameObject) UICamera.selectedObject = null;
			else if (value) UICamera.selectedObject = gameObject;
		}
	}

	void Init()
	{
		mDoInit = false;
		if (label == null) label = GetComponentInChildren<UILabel>();
		if (label != null)
		{
			mDefaultText = label.text;
			mDefaultColor = label.color;
		}
	}

	void UpdateLabel()
	{
		if (label == null) return;
		var sel = selected;
		label.text = sel ? mText + caratChar : string.IsNullOrEmpty(mText) ? mDefaultText : mText;
		label.color = sel || !string.IsNullOrEmpty(mText) ? activeColor : mDefaultColor;
	}

	void OnSelect(bool isSelected)
	{
		if (mDoInit) Init();
		if (label == null || !enabled || !gameObject.activeInHierarchy) return;
		// While nothing is typed the label shows the default text, which the game may have set since.
		if (isSelected && string.IsNullOrEmpty(mText)) mDefaultText = label.text;
		UpdateLabel();
	}

	void OnInput(string input)
	{
		if (mDoInit) Init();
		if (!selected || !enabled || !gameObject.activeInHierarchy) return;
		foreach (var c in input)
		{
			if (c == '\b')
			{
				if (mText.Length > 0) mText = mText.Substring(0, mText.Length - 1);
			}
			else if (c == '\r' || c == '\n')
			{
				selected = false;
				if (eventReceiver == null) eventReceiver = gameObject;
				eventReceiver.SendMessage(functionName, mText, SendMessageOptions.DontRequireReceiver);
				return;
			}
			else if (c >= ' ' && (maxChars <= 0 || mText.Length < maxChars)) mText += c;
		}
		UpdateLabel();
	}
}
