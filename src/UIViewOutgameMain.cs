/*
 * Fills the out-of-game main view from ServerNetworkManager with the nickname, level, coins, boxes
 * and the selected hero's localized name. RefreshCharacterInfo can update the hero name alone.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class UIViewOutgameMain : MonoBehaviour
{
    [SerializeField]
    Text nickNameText;
    [SerializeField]
    Text levelText;
    [SerializeField]
    Text coinText;
    [SerializeField]
    Text boxText;
    [SerializeField]
    Text heroNameText;

    public void Refresh()
    {
        ServerNetworkManager server = ServerNetworkManager.Instance;
        nickNameText.text = server.NickNameWithoutTail;
        // The localized "UI.Level" text is used as a format string, and its {0} receives the
        // level.
        levelText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Level"), server.Level);
        coinText.text = server.Coin.ToString();
        boxText.text = server.Box.ToString();
        RefreshCharacterInfo();
    }

    public void RefreshCharacterInfo()
    {
        heroNameText.text = LanguageManager.Instance.GetTextValue("Hero." + ServerNetworkManager.Instance.SelectedHero.heroID);
    }
}
