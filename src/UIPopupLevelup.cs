/*
 * Level-up popup: OpenWithValues shows "LEVEL" with the new level and puts the reward box count
 * into the localized reward text; plain Open only logs a warning.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIPopupLevelup : UIPopup {
    [SerializeField]
    Text newLevelText;
    [SerializeField]
    Text rewardDescText;

    public override void Open() {
        Debug.LogWarning("UIPopupLevelup shouldn't be open without parameters");
    }

    public void OpenWithValues(int level, int rewardBoxCount) {
        base.Open();

        newLevelText.text = "LEVEL " + level.ToString();
        rewardDescText.text = string.Format(SmartLocalization.LanguageManager.Instance.GetTextValue("UI.Levelup.Reward"), rewardBoxCount);
    }
}
