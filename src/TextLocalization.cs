/*
 * At start, replaces the attached Text's content with the localized string for key, when both are
 * present.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class TextLocalization : MonoBehaviour
{
	public string key;

	private Text text;

	private void Start()
	{
		text = GetComponent<Text>();
		if (!string.IsNullOrEmpty(key) && text != null)
		{
			text.text = LanguageManager.Instance.GetTextValue(key);
		}
	}
}
