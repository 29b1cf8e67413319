/*
 * Shows the player's heroes and unopened boxes in a tabbed popup. OpenWithValues picks a tab and
 * calls Refresh. Refresh rebuilds the hero list from ServerNetworkManager.HeroList, updates the
 * box count, switches the box panel between one-box and multi-box layouts, and resets the alert
 * markers. Picking a hero goes through OutgameController and then refreshes alerts and item
 * buttons in place. Opening several boxes asks the server, rebuilds with Refresh and hands the
 * parsed rewards to the rewards popup.
 */
using System.Linq;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using LitJson;
using DG.Tweening;
using SmartLocalization;

public class UIPopupInventory : UIPopup {
    [SerializeField]
    UITab uiTab;
    [SerializeField]
    RectTransform listParentTransform;
    [SerializeField]
    Transform listItemHeroPrefab;

    [SerializeField]
    RectTransform boxContent;
    [SerializeField]
    RectTransform multiBoxesOpenButton;

    [SerializeField]
    Text boxCountText;
    [SerializeField]
    Text multiBoxesButtonText;
    [SerializeField]
    Text oneBoxButtonText;

    [SerializeField]
    Transform alertForHeroTab;
    [SerializeField]
    Transform alertForBoxTab;
    [SerializeField]
    Transform alertForBoxButton;

    [SerializeField]
    ScrollRect heroesRect;
    [SerializeField]
    UIPopupMultiBoxesRewards popupMultiBoxesRewards;

    /// <summary>
    /// Callers must use OpenWithValues; this override only logs a warning and does not open the
    /// popup.
    /// </summary>
    public override void Open() {
        Debug.LogWarning("UIPopupAlert shouldn't be open without parameters");
    }

    public void OpenWithValues(int tabID) {
        base.Open();

        // Horizontal scrolling stays off until OnOpen sets the scroll position back to 0 and turns
        // it on again.
        heroesRect.horizontal = false;

        uiTab.OnTabButton(tabID);
        Refresh();
    }

    protected override void OnOpen() {
        heroesRect.horizontalNormalizedPosition = 0.0f;
        heroesRect.horizontal = true;

        // During tutorial step 5 the tutorial popup's SetOpenBoxArrow is called on open, and
        // SwitchToOneBox calls it again once its move tween ends.
        if (ServerNetworkManager.Instance.inTutorial && ServerNetworkManager.Instance.LocalTutorialStep == 5) {
            FindObjectOfType<UIPopupTutorial>().SetOpenBoxArrow();
        }
    }

    public override void Close() {
        base.Close();

        heroesRect.horizontalNormalizedPosition = 0.0f;

        FindObjectOfType<UIViewOutgameMain>().Refresh();
    }

    public override void Refresh() {
        // Unity's Destroy takes effect at the end of the frame, so the old items are still
        // children while the new ones are being added.
        foreach(ListItemHero item in listParentTransform.GetComponentsInChildren<ListItemHero>()) {
            Destroy(item.gameObject);
        }

        // Each OrderBy is a stable sort, so the last one decides first: possessed heroes come
        // before unpossessed ones, then rank descending, then ArrangeNum descending. Any rank not
        // listed scores 3 and sorts above heroic. For example, an unpossessed heroic hero comes
        // after a possessed normal one.
        foreach (HeroModel item in ServerNetworkManager.Instance.HeroList.OrderByDescending(n => n.ArrangeNum).OrderByDescending(n => {
            if (n.rank == "hero_normal")
                return 0;
            if (n.rank == "hero_rare")
                return 1;
            if (n.rank == "hero_heroic")
                return 2;
            return 3;
        }).OrderBy(n => { bool isInCurrentBattle = true; return n.isPossessed != isInCurrentBattle; })) {   // show possessed heroes at top
            // A hidden hero is listed only when possessed, and then UpdateEntity gets a third
            // argument of true.
            if (item.isHidden == false) {
                Transform newItem = Instantiate(listItemHeroPrefab);
                newItem.GetComponent<ListItemHero>().UpdateEntity(item, true);
                newItem.SetParent(listParentTransform, false);
            }
            else {
                if (item.isPossessed == true) {
                    Transform newItem = Instantiate(listItemHeroPrefab);
                    newItem.GetComponent<ListItemHero>().UpdateEntity(item, true, true);
                    newItem.SetParent(listParentTransform, false);
                }
            }
        }

        string boxCountString = LanguageManager.Instance.GetTextValue("UI.LeftBox");
        boxCountText.text = string.Format(boxCountString, ServerNetworkManager.Instance.Box);

        AdjustBoxContent();
        RefreshAlertInfo();
    }

    void RefreshAlertInfo() {
        alertForHeroTab.gameObject.SetActive(false);
        foreach(HeroModel item in ServerNetworkManager.Instance.HeroList) {
            if (item.isNew == true) {
                alertForHeroTab.gameObject.SetActive(true);
                break;
            }
        }

        // Both box alerts follow one rule: they are on while at least one box is left.
        if (ServerNetworkManager.Instance.Box > 0) {
            alertForBoxTab.gameObject.SetActive(true);
            alertForBoxButton.gameObject.SetActive(true);
        }
        else {
            alertForBoxTab.gameObject.SetActive(false);
            alertForBoxButton.gameObject.SetActive(false);
        }
    }

    public void OnSelectButton(HeroModel selectedHero) {
        FindObjectOfType<OutgameController>().SelectHero(selectedHero, () => {
            // Runs only after SelectHero calls back. The new flag is cleared first, so
            // RefreshAlertInfo can hide the hero tab alert when no other hero is new.
            selectedHero.isNew = false;
            RefreshAlertInfo();
            FindObjectOfType<UIViewOutgameMain>().RefreshCharacterInfo();

            foreach (ListItemHero item in listParentTransform.GetComponentsInChildren<ListItemHero>()) {
                item.RefreshButton();
            }
        });
    }

    void AdjustBoxContent() {
        // A Box count of 0 or 1 uses the one-box layout; 2 or more also shows the multi-open
        // button.
        if (ServerNetworkManager.Instance.Box > 1) {
            SwitchToMultiBoxes();
        }
        else {
            SwitchToOneBox();
        }
    }

    void SwitchToOneBox() {
        if (ServerNetworkManager.Instance.Box == 0) {
            oneBoxButtonText.text = LanguageManager.Instance.GetTextValue("UI.Box.gotoshop");
        }
        else {
            oneBoxButtonText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Box.Open10"), 1);
        }

        // Grows the box to 300x300 and moves it to local Y 100 over half a second, which undoes
        // SwitchToMultiBoxes' 200x200 at Y 160.
        boxContent.DOSizeDelta(Vector2.one * 300.0f, 0.5f);
        boxContent.DOLocalMoveY(100.0f, 0.5f).OnComplete(() => {
            if (ServerNetworkManager.Instance.inTutorial && ServerNetworkManager.Instance.LocalTutorialStep == 5) {
                FindObjectOfType<UIPopupTutorial>().SetOpenBoxArrow();
            }
        });

        multiBoxesOpenButton.gameObject.SetActive(false);
    }

    void SwitchToMultiBoxes() {
        oneBoxButtonText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Box.Open10"), 1);

        // The multi-open count is capped at 10: Box 25 gives 10, and Box 4 gives 4.
        int count = ServerNetworkManager.Instance.Box > 10 ? 10 : ServerNetworkManager.Instance.Box;
        multiBoxesButtonText.text = string.Format(LanguageManager.Instance.GetTextValue("UI.Box.Open10"), count);

        boxContent.DOSizeDelta(Vector2.one * 200.0f, 0.5f);
        boxContent.DOLocalMoveY(160.0f, 0.5f);

        multiBoxesOpenButton.gameObject.SetActive(true);
    }

    public void OnBoxOpenButton() {
        FindObjectOfType<OutgameController>().NormalBoxOpen();
    }

    public void OnClickButtonOpenMultiBoxes() {
        UIManager.Instance.ShowCanvas("Loading Canvas");
        // Each array element is turned back into JSON text by LitJson and read by JsonUtility into
        // an OpenBoxModel, skipping null results. A result that is not an array only hides the
        // loading canvas.
        ServerNetworkManager.Instance.OpenMultiBoxes((JsonData result) => {
            UIManager.Instance.HideCanvas("Loading Canvas");
            if (result.IsArray) {
                List<OpenBoxModel> rewardList = new List<OpenBoxModel>();
                foreach (var obj in result) {
                    var reward = JsonUtility.FromJson<OpenBoxModel>(LitJson.JsonMapper.ToJson(obj));
                    if (reward != null) {
                        rewardList.Add(reward);
                    }
                }

                Refresh();
                popupMultiBoxesRewards.OpenWithValue(rewardList);
            }
        }, (string error) => {
            UIManager.Instance.HideCanvas("Loading Canvas");
            UIManager.Instance.ShowAlert(error);
        });
    }
}
