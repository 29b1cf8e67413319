/*
 * Shows one mail's title, body and attachments, with a single button that either claims the
 * rewards or deletes the mail. OpenMailViewer stores the mail and sets the button mode through
 * SetBtnStatus. It then sums coin and box attachments into one row and lists up to five hero
 * attachments. OnClickBtn shows the loading canvas and, by the toDelete flag, either deletes the
 * mail on the server and closes the viewer, or claims it. A claim marks the mail claimed and shows
 * the reward message after the inventory reloads.
 */
using System.Collections;
using System.Collections.Generic;
using LitJson;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class UIPopupMailViewer : UIPopup {
    [SerializeField]
    Text title;
    [SerializeField]
    Text content;
    [SerializeField]
    Text textCoin;
    [SerializeField]
    Text textBox;
    [SerializeField]
    Text btnContent;
    [SerializeField]
    Image imgCoin;
    [SerializeField]
    Image imgBox;

    [SerializeField]
    Text titleReward;   //附件 文本标题

    [SerializeField]
    RectTransform rewardCoinsAndBoxes;  //金币和奖励附件
    [SerializeField]
    RectTransform rewardHeroes;         //英雄附件
    [SerializeField]
    RectTransform heroIconParent;       //英雄附件图标容器
    [SerializeField]
    ScrollRect contentScrollRect;

    /// <summary>
    /// The mail on show: DeleteMail and ClaimRewards use its id, and SetBtnStatus uses its
    /// attachments and status.
    /// </summary>
    MailStruct mail;
    /// <summary>
    /// Created on first open under heroIconParent and reused after that; heroes past the fifth are
    /// not shown.
    /// </summary>
    UIPropWIdget[] propWidgets;     // max: 5

    /// <summary>
    /// True means the button deletes the mail, false means it claims; only SetBtnStatus sets it.
    /// </summary>
    bool toDelete = false;

    protected override void OnOpen() {
        contentScrollRect.verticalNormalizedPosition = 1f;
    }

    /// <summary>
    /// mail must be set before SetBtnStatus, which reads it. A null attachments list shows no
    /// rewards.
    /// </summary>
    public void OpenMailViewer(MailStruct _mail) {
        mail = _mail;

        base.Open();

        //TF初始化
        if (propWidgets == null) {
            propWidgets = new UIPropWIdget[5];
            for (int i = 0; i < 5; i++) {
                propWidgets[i] = new UIPropWIdget(heroIconParent);
            }
        }

        bool hasAttachment = (_mail.attachments != null && _mail.attachments.Count > 0);
        SetBtnStatus();

        title.text = _mail.title;

        //替换换行符
        content.text = _mail.content.Replace("\\n", "\n");

        //清理过往数据
        rewardCoinsAndBoxes.gameObject.SetActive(false);
        // Both reward sections are hidden first so a previous mail's rewards do not stay on
        // screen.
        rewardHeroes.gameObject.SetActive(false);

        RectTransform rectTransform = this.GetComponent<RectTransform>();

        int strCoins = 0;
        int strBoxes = 0;
        List<string> listHeros = new List<string>();
        // Testing hasAttachment in the loop condition keeps a null list from being read. Type 0
        // adds coins, 1 adds boxes and 2 adds a hero name; other types are ignored. Entries
        // missing "type" or "content" are logged and skipped. For example, coin entries "10" and
        // "5" sum to 15.
        for (int i = 0; hasAttachment && i < _mail.attachments.Count; i++) {
            IDictionary temp = _mail.attachments[i];
            if (temp.Contains("type") == false || temp.Contains("content") == false) {
                Debug.LogError("Specific mail config error.");
                continue;
            }

            int types = int.Parse(temp["type"].ToString());
            string content = temp["content"].ToString();
            if (types == 0)     //金币
            {
                strCoins += int.Parse(content);
            }
            else if (types == 1) //boxes
            {
                strBoxes += int.Parse(content);
            }
            else if (types == 2)   ///heros
            {
                listHeros.Add(content);
            }
        }
        if (strCoins > 0 || strBoxes > 0) {
            rewardCoinsAndBoxes.gameObject.SetActive(true);
            imgCoin.gameObject.SetActive(false);
            imgBox.gameObject.SetActive(false);
            rewardCoinsAndBoxes.gameObject.SetActive(true);
            // With both rewards the coin icon sits at x 250 and the box icon follows, offset by
            // the coin text's preferred width plus 150: a coin text 60 wide puts the box at x 460.
            if (strCoins > 0 && strBoxes > 0) {
                imgCoin.gameObject.SetActive(true);
                imgBox.gameObject.SetActive(true);
                imgCoin.rectTransform.anchoredPosition = new Vector2(250, 0);
                textCoin.text = "x" + strCoins;
                float posX = imgCoin.rectTransform.anchoredPosition.x + textCoin.preferredWidth + 150;
                imgBox.rectTransform.anchoredPosition = new Vector2(posX, imgBox.rectTransform.anchoredPosition.y);
                textBox.text = "x" + strBoxes;
            }
            else if (strCoins > 0) {
                // With a single reward type, its icon goes at x 250 and the other icon stays
                // hidden.
                imgCoin.gameObject.SetActive(true);
                imgCoin.rectTransform.anchoredPosition = new Vector2(250, 0);
                textCoin.text = "x" + strCoins;
            }
            else if (strBoxes > 0) {
                imgBox.gameObject.SetActive(true);
                imgBox.rectTransform.anchoredPosition = new Vector2(250, 0);
                textBox.text = "x" + strBoxes;
            }
        }
        if (listHeros.Count > 0) {
            rewardHeroes.gameObject.SetActive(true);

            // Widgets 0 to n-1 show the first n hero names and the rest are hidden; with more than
            // five heroes only the first five appear.
            for (int i = 0; i < propWidgets.Length; i++) {
                if (i >= listHeros.Count) {
                    propWidgets[i].SetStatus(false);
                    continue;
                }

                propWidgets[i].SetStatus(true);
                propWidgets[i].UpdateProp(listHeros[i]);
            }
            // The hero row sits at y -500 on its own, or at y -580 to leave room below the coin
            // and box row.
            if (rewardCoinsAndBoxes.gameObject.activeSelf == false)
                rewardHeroes.anchoredPosition = new Vector2(rewardHeroes.anchoredPosition.x, -500f);
            else
                rewardHeroes.anchoredPosition = new Vector2(rewardHeroes.anchoredPosition.x, -580f);
        }
    }

    //设置按钮
    private void SetBtnStatus() {
        // The reward title shows only when the mail has at least one attachment.
        bool hasAttachment = (mail.attachments != null && mail.attachments.Count > 0);
        titleReward.gameObject.SetActive(hasAttachment);

        //如果有附件，且附件未被领取，则按钮显示领取；否则显示删除按钮
        toDelete = false;
        // Status 3 is claimed. ClaimRewards sets it after a successful claim, which flips the
        // button to delete.
        if (hasAttachment && mail.status != 3) {
            btnContent.text = LanguageManager.Instance.GetTextValue("UI.Button.Claim");
        }
        else {
            toDelete = true;
            btnContent.text = LanguageManager.Instance.GetTextValue("UI.Button.Delete");
        }
    }

    //点击按钮，领取或者删除
    public void OnClickBtn() {
        // The loading canvas shown here is hidden by the success or error callback of whichever
        // request runs.
        UIManager.Instance.ShowCanvas("Loading Canvas");

        //toDelete判断是否该删除邮件
        if (toDelete) {
            DeleteMail();
        }
        else {
            ClaimRewards();
        }
    }

    //删除
    private void DeleteMail() {
        ServerNetworkManager.Instance.DeleteSpecificMailByID(mail.id,
            () => {
                // Success closes the viewer; the mail list is not touched here.
                Close();
                UIManager.Instance.HideCanvas("Loading Canvas");
            },
            (string error) => {
                UIManager.Instance.HideCanvas("Loading Canvas");
                UIManager.Instance.ShowAlert(error);
            });
    }

    //领取
    private void ClaimRewards() {
        ServerNetworkManager.Instance.ClaimSpecificMailRewards(mail.id, (string data) => {

            //刷新页面mail状态
            mail.status = 3;
            // Running this after the status change turns the button into delete, so a second press
            // deletes instead of claiming again. Only this viewer's MailStruct is changed.
            SetBtnStatus();

            //比如：Coin×20 Box×1
            List<string> strList = new List<string>();
            // The response is read as in UIPopupMail.ClaimAllRewards: "coins" and "boxes" amounts
            // above zero, plus each "avatars" entry's name used as a "Hero.<name>" localization
            // key.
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
                        string strTemp = LanguageManager.Instance.GetTextValue("Hero." + hero_Temp["name"].ToString());
                        strList.Add(strTemp);
                    }
                }
            }

            string _rewardsCombine = string.Empty;
            for (int i = 0; i < strList.Count; i++) {
                // For example, 50 coins and one hero give "<Coin text> x50，<hero text>！".
                string separator = (i == strList.Count - 1) ? "！" : "，";
                _rewardsCombine += strList[i] + separator;
            }

            // The reward alert appears only after the inventory reload succeeds; on failure only
            // the loading canvas is hidden.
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
}
