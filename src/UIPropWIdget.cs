/*
 * The constructor builds a GameObject with an Image and a child Text. UpdateProp looks the hero up
 * in the server's hero list, loads its thumbnail sprite from Resources and sets its localized
 * name.
 */
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

// A hero icon with its name, made under the given parent.
public class UIPropWIdget
{
    GameObject gameObject;
    Image icon;
    Text nameText;

    public UIPropWIdget(RectTransform parent)
    {
        gameObject = new GameObject("Prop");
        gameObject.transform.SetParent(parent, false);
        icon = gameObject.AddComponent<Image>();
        GameObject label = new GameObject("Name");
        label.transform.SetParent(gameObject.transform, false);
        nameText = label.AddComponent<Text>();
    }

    public void SetStatus(bool active)
    {
        gameObject.SetActive(active);
    }

    public void UpdateProp(string heroID)
    {
        HeroModel hero = ServerNetworkManager.Instance.HeroList.Find((HeroModel h) => h.heroID == heroID);
        // skinID is zero-padded to three digits, so skin 7 loads "Thumbs/thumb_007_01".
        icon.sprite = Resources.Load<Sprite>("Thumbs/thumb_" + hero.skinID.ToString("D3") + "_01");
        nameText.text = LanguageManager.Instance.GetTextValue("Hero." + heroID);
    }
}
