/*
 * The constructor finds the Title and Date texts and the Image on the row prefab, and wires the
 * click to the viewer using the row's index. UpdateItem refreshes that index and fills the row
 * from cached mail dataIndex, showing the unread sprite for status 1 and the read sprite
 * otherwise.
 */
using UnityEngine;
using UnityEngine.UI;

public class ListItemMail : DynamicScrollViewItem
{
    Text title;
    Text date;
    Image icon;

    public ListItemMail(DynamicScrollView view, string prefabPath, int index) : base(view, prefabPath, index)
    {
        title = gameObject.transform.Find("Title").GetComponent<Text>();
        date = gameObject.transform.Find("Date").GetComponent<Text>();
        icon = gameObject.GetComponent<Image>();
        gameObject.GetComponent<Button>().onClick.AddListener(() => Object.FindObjectOfType<UIPopupMail>().OpenMailViewer(this.index));
    }

    public override void UpdateItem(int dataIndex)
    {
        base.UpdateItem(dataIndex);
        MailStruct mail = ServerNetworkManager.Instance.GetSpecificMailByIndex(dataIndex);
        UIPopupMail popup = Object.FindObjectOfType<UIPopupMail>();
        title.text = mail.title;
        date.text = mail.gmtCreated;
        icon.sprite = mail.status == 1 ? popup.spMailUnread : popup.spMailRead;
    }
}
