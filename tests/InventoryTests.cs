/*
 * Inventory tests open the popup on a tab, "inventory 0" for heroes and "inventory 1" for boxes,
 * then check the screen and the server state after selecting heroes and opening boxes. The default
 * account has 3 boxes and 120 coins, so one box of 30 coins brings it to 150.
 */
using System.Linq;
using UnityEngine.UI;
using Xunit;

public class InventoryTests : GameTest
{
    [Fact]
    public void InventoryListsHeroesAndSelectsOne()
    {
        Start();
        string screen = Do("inventory 0");
        Assert.Contains("Popup Inventory/boxCountText: Boxes left: 3\n", screen);
        Assert.Contains("Hero List/h01/selectButton/Text: Selected\n", screen);
        // Host.Get reads the private heroesRect field; the list scrolls horizontally and starts at
        // its left end.
        var list = (ScrollRect)Host.Get(Host.inventory, "heroesRect");
        Assert.True(list.horizontal);
        Assert.Equal(0f, list.horizontalNormalizedPosition);

        screen = Do("select h02");
        Assert.Equal("h02", server.State["selectedHero"].ToString());
        Assert.Equal("h02", ServerNetworkManager.Instance.SelectedHero.heroID);
        Assert.Contains("Main View/heroNameText: Medic\n", screen);
        Assert.Contains("Hero List/h02/selectButton/Text: Selected\n", screen);
        Assert.Contains("Hero List/h01/selectButton/Text: Select\n", screen);
    }

    [Fact]
    public void BoxesOpenOneThenMany()
    {
        Start();
        Do("inventory 1");
        string screen = Do("open-box");
        Assert.Contains("Popup Rewards/rewardsText: Coin x30\n", screen);
        Assert.Contains("Boxes left: 2\n", screen);
        Assert.Equal(150, (int)server.State["coins"]);

        // The two remaining boxes open at once, and their rewards are listed together, separated
        // by " | ".
        screen = Do("open-boxes");
        Assert.Contains("Popup Rewards/rewardsText: Coin x50 | Engineer\n", screen);
        Assert.Contains("Boxes left: 0\n", screen);
        Assert.DoesNotContain("alertForBox", screen);
        Assert.DoesNotContain("Loading", screen);
        Assert.Equal(0, (int)server.State["boxes"]);
    }

    [Fact]
    public void LevelupShowsLevelAndRewardBoxes()
    {
        Start();
        string screen = Do("levelup 7 2");

        Assert.Contains("Popup Levelup/newLevelText: LEVEL 7\n", screen);
        Assert.Contains("Popup Levelup/rewardDescText: You got 2 boxes!\n", screen);
    }

    [Fact]
    public void HeroesSortPossessedThenRankThenArrangeNumAndHideUnpossessedHidden()
    {
        // heroes[3] becomes legend rank and heroes[1] gets ArrangeNum 9, which moves both in the
        // expected order.
        server.State["heroes"][1]["ArrangeNum"] = 9;
        server.State["heroes"][3]["rank"] = "hero_legend";
        Start();
        // Host.Command is enough here, since only the row objects are checked, not the screen.
        Host.Command("inventory 0");

        var rows = UnityEngine.Object.FindObjectsOfType<ListItemHero>().Select(r => r.name);
        Assert.Equal("h06 h03 h02 h01 h04 h05", string.Join(" ", rows));
    }

    [Fact]
    public void BadgesFollowNewHeroesAndBoxesLeft()
    {
        server.State["boxes"] = 0;
        Start();
        string screen = Do("inventory 0");
        // With 0 boxes the box badge is absent; the hero tab badge and the NEW mark come from h03
        // and go once it is selected.
        Assert.Contains("Popup Inventory/alertForHeroTab: (!)\n", screen);
        Assert.Contains("Hero List/h03/newBadge: NEW\n", screen);
        Assert.DoesNotContain("alertForBox", screen);

        screen = Do("select h03");
        Assert.DoesNotContain("(!)", screen);
        Assert.DoesNotContain("NEW", screen);
    }

    [Theory]
    [InlineData(0, "Go to shop", null)]
    [InlineData(1, "Open 1", null)]
    [InlineData(2, "Open 1", "Open 2")]
    [InlineData(23, "Open 1", "Open 10")]
    public void BoxLayoutFollowsBoxCount(int boxes, string one, string multi)
    {
        server.State["boxes"] = boxes;
        Start();
        string screen = Do("inventory 1");

        Assert.Contains("Box Content/One Box Button: " + one + "\n", screen);
        // When multi is null the string reads "Multi Boxes Button/Text: \n", and the check then
        // requires that line to be absent. 23 boxes show "Open 10", so the multi button opens at
        // most 10.
        Assert.Equal(multi != null, screen.Contains("Multi Boxes Button/Text: " + multi + "\n"));
        Assert.Equal(boxes > 0, screen.Contains("alertForBoxTab: (!)"));
    }

    [Fact]
    public void TutorialStepFivePointsTheArrowAtTheOpenBoxButton()
    {
        server.State["tutorialStep"] = 5;
        Start();

        Assert.Contains("One Box Button/arrow: -> tap here\n", Do("inventory 1"));
    }

    [Fact]
    public void ClosingInventoryRefreshesTheMainView()
    {
        Start();
        Do("inventory 1");
        // The main view still shows 3 while the popup is open and is refreshed only when the popup
        // closes.
        Assert.Contains("Main View/boxText: 3\n", Do("open-box"));

        string screen = Do("close inventory");
        Assert.Contains("Main View/boxText: 2\n", screen);
        Assert.Contains("Main View/coinText: 150\n", screen);
    }

    [Theory]
    [InlineData("open-box")]
    [InlineData("open-boxes")]
    public void OpeningWithNoBoxLeftShowsTheRefusal(string command)
    {
        server.State["boxes"] = 0;
        Start();
        Do("inventory 1");
        string screen = Do(command);

        // The server refuses because it holds no box, and its refusal shows in the alert.
        Assert.Contains("UI/Alert/messageText: no box left\n", screen);
        Assert.DoesNotContain("Loading", screen);
    }
}
