/*
 * Shows and hides child canvases by name, and opens the one serialized alert popup, optionally
 * with a localized message. Instance finds the scene's UIManager and keeps it once found.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.Events;

public class UIManager : MonoBehaviour
{
    private static UIManager instance;
    public static UIManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = FindObjectOfType<UIManager>();
            }
            return instance;
        }
    }

    [SerializeField]
    private UIPopupAlert alert;

    public void ShowCanvas(string canvasName)
    {
        // transform.Find searches only direct children by name (or a slash path), so a name that
        // matches none gives null and this line throws.
        transform.Find(canvasName).gameObject.SetActive(true);
    }

    public void HideCanvas(string canvasName)
    {
        transform.Find(canvasName).gameObject.SetActive(false);
    }

    /// <summary>
    /// The cancel button shows only with an onCancel. stayOpen keeps the alert up after OK.
    /// </summary>
    public void ShowAlert(string message, UnityAction onOk = null, UnityAction onCancel = null, bool stayOpen = false)
    {
        alert.OpenWithValues(message, onOk, onCancel, stayOpen);
    }

    public void ShowAlertLocalized(string key, UnityAction onOk = null, UnityAction onCancel = null)
    {
        ShowAlert(LanguageManager.Instance.GetTextValue(key), onOk, onCancel);
    }
}
