/*
 * UpdateEntity binds the row to one hero, renames the row to the heroID and fills the localized
 * name and rank. RefreshButton then labels the select button by whether this hero is the
 * server-side selected one and shows the new badge. The select button hands the stored hero to the
 * inventory popup found in the scene.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

// A row of the inventory's hero list, named after its hero.
public class ListItemHero : MonoBehaviour
{
    [SerializeField]
    Text nameText;
    [SerializeField]
    Text rankText;
    [SerializeField]
    Text selectButtonText;
    [SerializeField]
    Transform selectButton;
    [SerializeField]
    Transform newBadge;
    [SerializeField]
    Transform hiddenMark;

    HeroModel hero;

    public void UpdateEntity(HeroModel hero, bool selectable, bool hidden = false)
    {
        this.hero = hero;
        name = hero.heroID;
        nameText.text = LanguageManager.Instance.GetTextValue("Hero." + hero.heroID);
        rankText.text = LanguageManager.Instance.GetTextValue("UI.Rank." + hero.rank);
        // The button shows only when the caller allows selection and the hero is possessed.
        selectButton.gameObject.SetActive(selectable && hero.isPossessed);
        hiddenMark.gameObject.SetActive(hidden);
        RefreshButton();
    }

    public void RefreshButton()
    {
        bool selected = hero.heroID == ServerNetworkManager.Instance.SelectedHero.heroID;
        selectButtonText.text = LanguageManager.Instance.GetTextValue(selected ? "UI.Button.Selected" : "UI.Button.Select");
        newBadge.gameObject.SetActive(hero.isNew);
    }

    public void OnSelectButton()
    {
        FindObjectOfType<UIPopupInventory>().OnSelectButton(hero);
    }
}
