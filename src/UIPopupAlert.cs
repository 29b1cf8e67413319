/*
 * A single alert popup that keeps the message, callbacks and stay-open flag of its latest opening.
 * Each OpenWithValues replaces the previous callbacks. The button handlers close the popup as
 * needed and then invoke the stored callback.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class UIPopupAlert : UIPopup
{
    [SerializeField]
    Text messageText;
    [SerializeField]
    Transform cancelButton;

    UnityAction onOk;
    UnityAction onCancel;
    bool stayOpen;

    public override void Open()
    {
        // Plain Open only warns, so the alert never shows without a message.
        Debug.LogWarning("UIPopupAlert shouldn't be open without parameters");
    }

    public void OpenWithValues(string message, UnityAction onOk, UnityAction onCancel, bool stayOpen)
    {
        base.Open();

        messageText.text = message;
        this.onOk = onOk;
        this.onCancel = onCancel;
        this.stayOpen = stayOpen;
        cancelButton.gameObject.SetActive(null != onCancel);
    }

    // The alert closes before its callback runs, so the callback may open it again.
    public void OnOkButton()
    {
        if (!stayOpen)
        {
            Close();
        }
        if (null != onOk)
        {
            onOk();
        }
    }

    public void OnCancelButton()
    {
        Close();
        if (null != onCancel)
        {
            onCancel();
        }
    }
}
