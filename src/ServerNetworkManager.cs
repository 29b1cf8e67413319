/*
 * Keeps the account as the game server last reported it and sends each request through
 * WebRequestManager.Post with success and error callbacks. The login and inventory replies fill
 * the public fields that views read. Box requests re-read the inventory before answering, and a
 * private mail list serves rows by index. Instance is found in the scene on first use and cached,
 * and Start keeps only the first managers object alive.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The player's state as the game server holds it, and the requests that change it. The mail
/// requests update the cached list, then call mailsDataListener, then call back.
/// </summary>
public class ServerNetworkManager : MonoBehaviour
{
    private static ServerNetworkManager instance;
    /// <summary>
    /// Once cached, Instance keeps returning the same object, so Start on a later copy sees a
    /// different instance and destroys that copy.
    /// </summary>
    public static ServerNetworkManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = FindObjectOfType<ServerNetworkManager>();
            }
            return instance;
        }
    }

    public string AuthKey;
    public string NickNameWithoutTail;
    public int Level;
    public bool IsInReview;
    public bool inTutorial;
    public int LocalTutorialStep;
    public int Coin;
    public int Box;
    public List<HeroModel> HeroList = new List<HeroModel>();
    public HeroModel SelectedHero;
    public List<CoinBundleModel> CoinBundleList = new List<CoinBundleModel>();
    public GameConstantConfig gameConstantConfig;

    /// <summary>
    /// This is a single delegate, and null means nobody is notified of mail changes.
    /// </summary>
    public Action mailsDataListener;
    private List<MailStruct> mails = new List<MailStruct>();

    /// <summary>
    /// The managers' startup: the first managers object is kept across scene loads, and the copy
    /// that each later Outgame load builds is dropped.
    /// </summary>
    private void Start()
    {
        if (Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        DontDestroyOnLoad(gameObject);
        // Only the kept object reaches this line, so OutLog is initialized once.
        GetComponent<OutLog>().Init();
    }

    public void Login(Action onSuccess, Action<string> onError)
    {
        // Clearing the key first means a login in flight or a failed one never counts as an
        // existing session in OutgameController.Start.
        AuthKey = null;
        WebRequestManager.Instance.Post("login", new JsonData(), (string text) =>
        {
            JsonData data = JsonMapper.ToObject(text);
            AuthKey = data["authKey"].ToString();
            // The key is saved so the next Outgame Start can reuse the session.
            PlayerPrefs.SetString("AuthKey", AuthKey);
            string nickName = data["nickname"].ToString();
            // Only the text before the first # is kept: Ann#1234 gives Ann, and a name with no #
            // stays whole.
            NickNameWithoutTail = nickName.Split('#')[0];
            Level = (int)data["level"];
            IsInReview = (bool)data["inReview"];
            inTutorial = (bool)data["inTutorial"];
            LocalTutorialStep = (int)data["tutorialStep"];
            CoinBundleList = JsonMapper.ToObject<List<CoinBundleModel>>(data["coinBundles"].ToJson());
            gameConstantConfig = JsonMapper.ToObject<GameConstantConfig>(data["gameConstantConfig"].ToJson());
            // The login reply also carries the inventory fields.
            ReadInventory(data);
            onSuccess();
        }, onError);
    }

    public void GetInventory(Action onSuccess, Action onError = null)
    {
        // The error text is dropped, and onError is called with no argument only when one was
        // given.
        RequestInventory(onSuccess, (string error) =>
        {
            if (null != onError)
            {
                onError();
            }
        });
    }

    private void RequestInventory(Action onSuccess, Action<string> onError)
    {
        WebRequestManager.Instance.Post("inventory", new JsonData(), (string text) =>
        {
            ReadInventory(JsonMapper.ToObject(text));
            onSuccess();
        }, onError);
    }

    private void ReadInventory(JsonData data)
    {
        Coin = (int)data["coins"];
        Box = (int)data["boxes"];
        HeroList = JsonMapper.ToObject<List<HeroModel>>(data["heroes"].ToJson());
        string selected = data["selectedHero"].ToString();
        // SelectedHero becomes null when no hero in the list has the selected heroID.
        SelectedHero = HeroList.Find((HeroModel h) => h.heroID == selected);
    }

    public void ChangePlayerCoins(int coins)
    {
        // This sets the cached total only and sends no request.
        Coin = coins;
    }

    public void ValidateAndroidPurchase(PurchaseData purchaseData, Action<int> onSuccess, Action<string> onError)
    {
        Validate("validateAndroid", purchaseData, onSuccess, onError);
    }

    public void ValidateiOSPurchase(PurchaseData purchaseData, Action<int> onSuccess, Action<string> onError)
    {
        Validate("validateiOS", purchaseData, onSuccess, onError);
    }

    // The server answers the player's new coin total.
    private void Validate(string request, PurchaseData purchaseData, Action<int> onSuccess, Action<string> onError)
    {
        // PurchaseData goes through LitJson to JSON and back into a JsonData request body.
        WebRequestManager.Instance.Post(request, JsonMapper.ToObject(JsonMapper.ToJson(purchaseData)), (string text) =>
        {
            // The reply text is parsed as the new coin total.
            onSuccess(int.Parse(text));
        }, onError);
    }

    /// <summary>
    /// Opens up to 10 boxes. Box and the inventory are read again before onSuccess gets the
    /// rewards array.
    /// </summary>
    public void OpenMultiBoxes(Action<JsonData> onSuccess, Action<string> onError)
    {
        // Box 3 opens 3, Box 25 opens 10, and Box 0 sends a request with count 0.
        OpenBoxes(Math.Min(Box, 10), onSuccess, onError);
    }

    public void OpenBoxes(int count, Action<JsonData> onSuccess, Action<string> onError)
    {
        WebRequestManager.Instance.Post("openBoxes", new JsonData { ["count"] = count }, (string text) =>
        {
            JsonData rewards = JsonMapper.ToObject(text);
            // onSuccess waits for the inventory refresh, so Coin, Box and HeroList are current
            // when it sees the rewards. A failed refresh reports through onError even after the
            // boxes opened.
            RequestInventory(() => onSuccess(rewards), onError);
        }, onError);
    }

    public void RequestAllMails(Action onSuccess, Action<string> onError)
    {
        WebRequestManager.Instance.Post("mails", new JsonData(), (string text) =>
        {
            // The whole list is replaced, and mailsDataListener is not called here.
            mails = new List<MailStruct>();
            foreach (JsonData element in JsonMapper.ToObject(text))
            {
                MailStruct mail = JsonUtility.FromJson<MailStruct>(element.ToJson());
                // A mail without an attachments key gets an empty list, so the attachment counts
                // in the checks below never meet null.
                mail.attachments = new List<JsonData>();
                if (element.ContainsKey("attachments"))
                {
                    foreach (JsonData attachment in element["attachments"])
                    {
                        mail.attachments.Add(attachment);
                    }
                }
                mails.Add(mail);
            }
            onSuccess();
        }, onError);
    }

    public int GetMailDataCount()
    {
        return mails.Count;
    }

    public MailStruct GetSpecificMailByIndex(int index)
    {
        // An index outside the list, such as -1 or Count, returns null.
        return index >= 0 && index < mails.Count ? mails[index] : null;
    }

    // A mail has unclaimed rewards while it has attachments and is not claimed (status 3).
    public bool CheckUnclaimedMails()
    {
        return mails.Exists((MailStruct m) => m.attachments.Count > 0 && m.status != 3);
    }

    public bool CheckUnreadMails()
    {
        return mails.Exists((MailStruct m) => m.status == 1);
    }

    public void MarkSpecificMailRead(int id)
    {
        MailStruct mail = mails.Find((MailStruct m) => m.id == id);
        // Read marking is local only. Only status 1 moves to 2, so claimed mails and repeated
        // calls cause no notification.
        if (null != mail && mail.status == 1)
        {
            mail.status = 2;
            NotifyMailsChanged();
        }
    }

    public void DeleteSpecificMailByID(int id, Action onSuccess, Action<string> onError)
    {
        WebRequestManager.Instance.Post("deleteMail", new JsonData { ["id"] = id }, (string text) =>
        {
            // The mail is removed locally only after the server confirms.
            mails.RemoveAll((MailStruct m) => m.id == id);
            NotifyMailsChanged();
            onSuccess();
        }, onError);
    }

    public void DeleteAllMails(Action onSuccess, Action<string> onError)
    {
        WebRequestManager.Instance.Post("deleteAllMails", new JsonData(), (string text) =>
        {
            mails.Clear();
            NotifyMailsChanged();
            onSuccess();
        }, onError);
    }

    public void ClaimSpecificMailRewards(int id, Action<string> onSuccess, Action<string> onError)
    {
        WebRequestManager.Instance.Post("claimMail", new JsonData { ["id"] = id }, (string text) =>
        {
            // Status 3 drops the mail from CheckUnclaimedMails, and the server's reply text is
            // passed on.
            mails.Find((MailStruct m) => m.id == id).status = 3;
            NotifyMailsChanged();
            onSuccess(text);
        }, onError);
    }

    public void ClaimAllMailsRewards(Action<string> onSuccess, Action<string> onError)
    {
        WebRequestManager.Instance.Post("claimAllMails", new JsonData(), (string text) =>
        {
            // Every mail with attachments becomes claimed whatever its status was. Mails without
            // attachments keep theirs.
            foreach (MailStruct mail in mails.FindAll((MailStruct m) => m.attachments.Count > 0))
            {
                mail.status = 3;
            }
            NotifyMailsChanged();
            onSuccess(text);
        }, onError);
    }

    private void NotifyMailsChanged()
    {
        if (null != mailsDataListener)
        {
            mailsDataListener();
        }
    }
}
