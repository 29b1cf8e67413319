/*
 * Shows the rewards from opening boxes as one localized line each: OpenWithValue opens the popup,
 * then fills the text while the open tween is still playing.
 */
using System.Collections.Generic;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

public class UIPopupMultiBoxesRewards : UIPopup
{
    [SerializeField]
    Text rewardsText;

    public void OpenWithValue(List<OpenBoxModel> rewards)
    {
        base.Open();

        // An empty list leaves the text empty.
        rewardsText.text = string.Join("\n", rewards.ConvertAll(Describe));
    }

    // Type 0 is coins, 1 boxes and 2 a hero, e.g. "Coin x30" or the hero's name.
    private static string Describe(OpenBoxModel reward)
    {
        if (reward.type == 2)
        {
            return LanguageManager.Instance.GetTextValue("Hero." + reward.content);
        }
        // Any type other than 0 or 2 gets the box label.
        return LanguageManager.Instance.GetTextValue(reward.type == 0 ? "Economy.Coin" : "Economy.Box") + " x" + reward.content;
    }
}
