/*
 * Runs the lobby once the Outgame scene is up. Start reuses a session whose AuthKey still matches
 * the saved one, or logs in behind the loading canvas. OnLoggedIn refreshes the main view, shows a
 * pending disconnect reason, and on iPhone initializes purchases with the server's coin bundles.
 * The other methods serve the lobby's popups: purchase results, hero selection, and opening a
 * single box.
 */
using System;
using System.Collections.Generic;
using LitJson;
using SmartLocalization;
using UnityEngine;

public class OutgameController : MonoBehaviour
{
    [SerializeField]
    UIPopupMultiBoxesRewards popupRewards;

    /// <summary>
    /// Logs in when this session has not yet, or its key was wiped with the local data.
    /// </summary>
    private void Start()
    {
        ServerNetworkManager server = ServerNetworkManager.Instance;
        // Comparing against the saved key means wiping PlayerPrefs forces a new login, even while
        // the kept manager still holds a key.
        if (null != server.AuthKey && server.AuthKey == PlayerPrefs.GetString("AuthKey", null))
        {
            OnLoggedIn();
            return;
        }
        UIManager.Instance.ShowCanvas("Loading Canvas");
        server.Login(OnLoggedIn, (string error) =>
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });
    }

    private void OnLoggedIn()
    {
        UIManager.Instance.HideCanvas("Loading Canvas");
        FindObjectOfType<UIViewOutgameMain>().Refresh();
        // A battle that ended by a disconnect tells its reason once back in the lobby.
        if (!string.IsNullOrEmpty(RealtimeNetworkManager.Instance.RecentDisconnectReason))
        {
            UIManager.Instance.ShowAlert(RealtimeNetworkManager.Instance.RecentDisconnectReason);
            RealtimeNetworkManager.Instance.RecentDisconnectReason = string.Empty;
        }
        if (Application.platform == RuntimePlatform.IPhonePlayer)
        {
            PurchaseManager.Instance.Initialize(ServerNetworkManager.Instance.CoinBundleList);
        }
    }

    public void OnPurchseItem(bool success, int amount)
    {
        FindObjectOfType<UIViewOutgameMain>().Refresh();
        if (success)
        {
            UIManager.Instance.ShowAlert(string.Format(LanguageManager.Instance.GetTextValue("UI.Message.buy_success"), amount));
        }
    }

    public void SelectHero(HeroModel hero, Action onSuccess)
    {
        // SelectedHero changes only once the server accepts. On error an alert shows and onSuccess
        // is not called.
        WebRequestManager.Instance.Post("selectHero", new JsonData { ["heroID"] = hero.heroID }, (string text) =>
        {
            ServerNetworkManager.Instance.SelectedHero = hero;
            onSuccess();
        }, (string error) => UIManager.Instance.ShowAlert(error));
    }

    public void NormalBoxOpen()
    {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        ServerNetworkManager.Instance.OpenBoxes(1, (JsonData rewards) =>
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            FindObjectOfType<UIPopupInventory>().Refresh();
            // One box was opened, so only the first reward in the array is shown.
            popupRewards.OpenWithValue(new List<OpenBoxModel> { JsonUtility.FromJson<OpenBoxModel>(rewards[0].ToJson()) });
        }, (string error) =>
        {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });
    }
}
