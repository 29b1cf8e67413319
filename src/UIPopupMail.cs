/*
 * Lists the player's mails in a pooled scroll view and runs the bulk claim and delete actions.
 * OpenMailPopup fetches all mails, subscribes MailsDataListener to ServerNetworkManager's mail
 * data event, builds the scroll items once and binds them to the mail count. Close removes the
 * subscription. Opening one mail fetches it by id, parses it into a MailStruct and hands it to
 * UIPopupMailViewer. After claim and delete calls, the button text and list are refreshed from
 * ServerNetworkManager's stored mail data.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

//每封邮件数据
public class MailStruct {
    /// <summary>
    /// Status values are 1 received, 2 read, 3 claimed.
    /// </summary>
    public int id;                         //邮件id
    public string uuid;                    //接受邮件的玩家uuid
    public string title;                   //邮件标题
    public string content;                 //邮件文本
    /// <summary>
    /// JsonUtility does not fill this. UIPopupMail.OpenMailViewer replaces it with a list read from
    /// a LitJson parse, and the viewer reads each element's "type" and "content" keys.
    /// </summary>
    public List<JsonData> attachments;//奖励长度数组
    public int status;                     //状态：1-已收到;2-已读;3-已领取
    public string gmtCreated;              //日期
    public int days;                       //邮件持续天数
}

public class UIPopupMail : UIPopup {
    public UIPopupMailViewer mailViewer;
    public DynamicScrollView scrollView;    //性能优化系统
    [SerializeField]
    Text btnContent;                        //一键领取/删除 文本显示
    [SerializeField]
    Text imgEmptyHint;

    public Sprite spMailRead;
    public Sprite spMailUnread;

    public void OpenMailPopup() {
        UIManager.Instance.ShowCanvas("Loading Canvas");

        ServerNetworkManager.Instance.RequestAllMails(() => {
            // Subscribed only after a successful fetch; Close removes one subscription.
            ServerNetworkManager.Instance.mailsDataListener += MailsDataListener;     //注册服务器修改mail数据事件
            base.Open();
            int count = ServerNetworkManager.Instance.GetMailDataCount();

            // The item pool is built once; later opens reuse it and only rebind it to the new
            // count.
            if (!scrollView.isInit) {
                scrollView.Init(GenItems(), count);
            }
            scrollView.ManualUpdateItems(count);

            SetBtnStatus();
            UIManager.Instance.HideCanvas("Loading Canvas");
        }, (string error) => {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });
    }

    protected override void OnOpen() {
        base.OnOpen();

        // A vertical normalized position of 1 puts the list at its top.
        scrollView.scrollRect.verticalNormalizedPosition = 1f;
    }

    public override void Close() {
        ServerNetworkManager.Instance.mailsDataListener -= MailsDataListener;     //注销服务器修改mail数据事件
        base.Close();
    }

    //创建
    private List<DynamicScrollViewItem> GenItems() {
        List<DynamicScrollViewItem> res = new List<DynamicScrollViewItem>();
        // Creates viewCount reusable items indexed from 0, not one per mail; ManualUpdateItems
        // maps the mail data onto them.
        for (int i = 0; i < scrollView.viewCount; i++) {
            ListItemMail item = new ListItemMail(scrollView, "UI/List Item Mail", i);
            res.Add(item);
        }
        return res;
    }

    //设置按钮是否激活
    private void SetBtnStatus() {
        if (ServerNetworkManager.Instance.GetMailDataCount() == 0) {
            // With no mails the bulk button's parent object is hidden and the empty hint is shown.
            btnContent.transform.parent.gameObject.SetActive(false);
            imgEmptyHint.gameObject.SetActive(true);
        }
        else {
            btnContent.transform.parent.gameObject.SetActive(true);
            imgEmptyHint.gameObject.SetActive(false);

            //如果列表中，有未被领取的奖励，则按钮显示：一键领取
            if (ServerNetworkManager.Instance.CheckUnclaimedMails()) {
                btnContent.text = LanguageManager.Instance.GetTextValue("UI.Button.OneKeyClaim");
            }
            else {
                btnContent.text = LanguageManager.Instance.GetTextValue("UI.Button.OneKeyDelete");
            }
        }
    }

    //一键领/删
    public void OnClickBtn() {
        // Claiming runs at once with no prompt. Deleting asks first, with a prompt key that
        // depends on whether any mail is still unread, and the cancel action does nothing.
        if (ServerNetworkManager.Instance.CheckUnclaimedMails()) {
            ClaimAllRewards();
        }
        else {
            string strContent = string.Empty;
            if (ServerNetworkManager.Instance.CheckUnreadMails()) {
                strContent = "UI.Message.delete_mail_check1";
            }
            else {
                strContent = "UI.Message.delete_mail_check2";
            }
            UIManager.Instance.ShowAlertLocalized(strContent, DeleteAllMails, () => { });
        }
    }


    //打开显示邮件
    //----需要外部传参-----------
    public void OpenMailViewer(int _index) {
        // _index is a position in ServerNetworkManager's mail list; the full mail is then fetched
        // by that entry's id.
        MailStruct _mail = ServerNetworkManager.Instance.GetSpecificMailByIndex(_index);
        if (_mail == null) {
            Debug.LogError("Mail data is null.");
            return;
        }

        UIManager.Instance.ShowCanvas("Loading Canvas");

        //请求单个id的mail
        WebRequestManager.Instance.RequestSpecificMail(_mail.id,
            (string str) => {
                if (string.IsNullOrEmpty(str)) {
                    Debug.LogError("Main Content is null.");
                }
                else {
                    // The text is parsed twice. JsonUtility fills the plain fields, and
                    // attachments is then rebuilt from a LitJson parse. If attachments is missing
                    // or not an array, the list stays empty and the viewer shows no rewards.
                    var mail_Temp = JsonUtility.FromJson<MailStruct>(str);
                    mail_Temp.attachments = new List<JsonData>();
                    var json_Temp = JsonMapper.ToObject(str);
                    var attachments_Temp = json_Temp.ContainsKey("attachments") ? json_Temp["attachments"] : null;
                    if (attachments_Temp != null && attachments_Temp.IsArray) {
                        foreach (var element in attachments_Temp) {
                            mail_Temp.attachments.Add(element as JsonData);
                        }
                    }
                    if (mail_Temp != null) {
                        // The mail is marked read only when parsing gives a mail, just before the
                        // viewer opens.
                        ServerNetworkManager.Instance.MarkSpecificMailRead(_mail.id); //标记邮件设置为已读状态
                        mailViewer.OpenMailViewer(mail_Temp);
                    }
                    else {
                        Debug.LogError("Parse Main Content failed.");
                    }
                }

                UIManager.Instance.HideCanvas("Loading Canvas");
            },
            (string error) => {
                UIManager.Instance.HideCanvas("Loading Canvas");
                UIManager.Instance.ShowAlert(error);
            });
    }

    //删除全部
    private void DeleteAllMails() {
        // On success the button text is worked out again from ServerNetworkManager's mail data; on
        // failure the server's error is shown.
        ServerNetworkManager.Instance.DeleteAllMails(() => {
            UIManager.Instance.HideCanvas("Loading Canvas");
            SetBtnStatus();
        }, (string error) => {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });
    }

    //领取所有有奖励的mail
    private void ClaimAllRewards() {
        // The response is an object with optional "coins", "boxes" and "avatars" keys. Each amount
        // above zero and each avatar becomes one localized part of the reward message.
        ServerNetworkManager.Instance.ClaimAllMailsRewards((string data) => {
            //给服务器发请求领取奖励成功后，直接修改前端状态
            SetBtnStatus();

            //比如：Coin×20 Box×1
            List<string> strList = new List<string>();
            // JsonData implements IDictionary, so Contains checks for a key. int.Parse throws if
            // the value text is not an integer.
            IDictionary json_Temp = JsonMapper.ToObject(data);
            if (json_Temp.Contains("coins")) {
                int amount = int.Parse(json_Temp["coins"].ToString());
                if (amount > 0) {
                    string strTemp = LanguageManager.Instance.GetTextValue("Economy.Coin") + string.Format(" x{0}", amount);
                    strList.Add(strTemp);
                }
            }

            if (json_Temp.Contains("boxes")) {
                int amount = int.Parse(json_Temp["boxes"].ToString());
                if (amount > 0) {
                    string strTemp = LanguageManager.Instance.GetTextValue("Economy.Box") + string.Format(" x{0}", amount);
                    strList.Add(strTemp);
                }
            }

            if (json_Temp.Contains("avatars")) {
                var heros_Temp = JsonMapper.ToObject(data)["avatars"];
                if (heros_Temp.Count > 0) {
                    for (int i = 0; i < heros_Temp.Count; i++) {
                        var hero_Temp = heros_Temp[i];
                        // Each avatar's name becomes a localization key of the form "Hero.<name>".
                        string strTemp = LanguageManager.Instance.GetTextValue("Hero." + hero_Temp["name"].ToString());
                        strList.Add(strTemp);
                    }
                }
            }

            string _rewardsCombine = string.Empty;
            for (int i = 0; i < strList.Count; i++) {
                // Parts are joined with full-width commas, and the last ends with a full-width
                // exclamation mark. For example, coins 20 and boxes 1 give "<Coin text> x20，<Box
                // text> x1！". No parts gives an empty string.
                string separator = (i == strList.Count - 1) ? "！" : "，";
                _rewardsCombine += strList[i] + separator;
            }

            // The inventory is reloaded before the main view refreshes and the alert appears. If
            // the reload fails, only the loading canvas is hidden.
            ServerNetworkManager.Instance.GetInventory(() => {
                UIManager.Instance.HideCanvas("Loading Canvas");
                FindObjectOfType<UIViewOutgameMain>().Refresh();
                UIManager.Instance.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("UI.Message.Mail_Reward"), _rewardsCombine));
            }, () => {
                UIManager.Instance.HideCanvas("Loading Canvas");
            });
        }, (string error) => {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });
    }

    /// <summary>
    /// 这只是个注册方法，不是自动返回函数
    /// 此方法非常重要，是客户端同步数据的重要地方
    /// ★★★★★ 服务器修改mail数据后，通知mail界面修改对应数据，避免频繁的网络请求
    /// </summary>
    public void MailsDataListener() {
        //调用上次获取列表后的新数据
        scrollView.ManualUpdateItems(ServerNetworkManager.Instance.GetMailDataCount());

        // Runs whenever ServerNetworkManager raises mailsDataListener while this popup is
        // subscribed. It rebinds the list to the current mail count and resets the button, with no
        // request of its own.
        SetBtnStatus();
    }
}
