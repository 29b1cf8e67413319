using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIPopupMultiBoxesRewards : UIPopup
{
    [SerializeField]
    Text rewardsText;

    public void OpenWithValue(List<OpenBoxModel> rewards)
    {
        base.Open();

        rewardsText.text = string.Join("\n", rewards.ConvertAll((OpenBoxModel r) => r.Describe()));
    }
}
