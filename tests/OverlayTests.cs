/*
 * Overlay tests drive a debug window drawn as GUI controls: "gui X" presses the control labelled
 * X. The screen lists windows and labels with a [GUI] prefix and each URL the game opened with
 * [Opened]. "page" commands open the market or video pages, and ten taps on the version text open
 * the overlay.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OverlayTests : GameTest
{
    [Fact]
    public void OverlayOpensTestsTheChannelAndCloses()
    {
        Start();
        Assert.Contains("[GUI] Window: View Log\n", Do("gui O"));
        Assert.Contains("[Opened] market://details?id=com.example.game\n", Do("gui Test Channel URL"));
        Assert.DoesNotContain("View Log", Do("gui Close"));
    }

    [Fact]
    public void MarketPageOpensTheChannelsUpdateUrlAndQuits()
    {
        Start();
        Assert.Contains("[Opened] https://example.com/download/onesdk.apk\n", Do("page market"));
        Assert.True(Application.quitting);
    }

    [Fact]
    public void IPhoneMarketAndYoutubePagesOpen()
    {
        Start(RuntimePlatform.IPhonePlayer);
        Assert.Contains("[Opened] https://itunes.apple.com/cn/app/id0000000000\n", Do("page market"));
        Assert.Contains("[Opened] https://www.youtube.com/feed/subscriptions\n", Do("page youtube"));
    }

    [Fact]
    public void LabelWithAKeyShowsItsValue()
    {
        Assert.Contains("Title: Lobby\n", Start());
    }

    [Fact]
    public void LogsGoToTheirTabsAndAListKeeps400()
    {
        Start();
        Debug.LogWarning("to warning");
        Debug.LogError("to error");
        for (int i = 0; i < 300; i++)
        {
            Debug.Log("normal " + i);
        }
        string normal = Do("gui O");
        // Split gives one piece more than there are separators, so subtracting one counts the
        // labels.
        Assert.Equal(401, normal.Split("[GUI] Label: ").Length - 1);
        Assert.Contains("[GUI] Label: normal 299\n", normal);
        Assert.DoesNotContain("to warning", normal);
        string warning = Do("gui Warning");
        Assert.Contains("[GUI] Label: to warning\n", warning);
        Assert.DoesNotContain("to error", warning);
        Assert.Contains("[GUI] Label: to error\n", Do("gui Error"));
        Assert.DoesNotContain("to error", Do("gui Clear"));
    }

    [Fact]
    public void CustomServerGetsTheLoginAfterPrefsAreWiped()
    {
        using var other = new GameServer();
        // The part from '#' on is not shown, so "Ivy#7" displays as Ivy.
        other.State["nickname"] = "Ivy#7";
        string url = other.Start();
        Start();
        PlayerPrefs.SetString("marker", "x");
        Do("gui O");
        Do("gui Config");
        Do("gui Custom");
        Do("type \"Login URL\" " + url);
        // Apply wipes PlayerPrefs, as the missing marker shows, keeps both URLs as typed and logs
        // in again at the new server.
        Do("type \"API URL\" " + url + "./");
        Assert.Contains("Main View/nickNameText: Ivy\n", Do("gui Apply"));
        Assert.False(PlayerPrefs.HasKey("marker"));
        Assert.Equal(url, WebRequestManager.loginUrl);
        Assert.Equal(url + "./", WebRequestManager.apiUrl);
    }

    [Fact]
    public void ConfigClearsLocalDataAndResetsTheTutorial()
    {
        Start();
        Do("gui O");
        Do("gui Config");
        Do("gui Clear All Local Data");
        Assert.False(PlayerPrefs.HasKey("AuthKey"));
        Do("gui Reset Tutorial");
        Assert.Equal(0, (int)server.State["tutorialStep"]);
    }

    [Fact]
    public void TenTapsOpenTheOverlayAndCloseStartsTheCountAgain()
    {
        Start();
        for (int i = 0; i < 9; i++)
        {
            Assert.DoesNotContain("View Log", Do("tap-version"));
        }
        // The tenth tap opens the overlay; Close resets the count, so a single tap afterwards does
        // nothing.
        Assert.Contains("View Log", Do("tap-version"));
        Do("gui Close");
        Assert.DoesNotContain("View Log", Do("tap-version"));
    }

    [Fact]
    public void HeroesTabSelectsAHero()
    {
        Start();
        Do("gui O");
        Do("gui Heroes");
        Assert.Contains("Main View/heroNameText: Engineer\n", Do("gui Engineer"));
        Assert.Equal("h04", ServerNetworkManager.Instance.SelectedHero.heroID);
        // The hero picked in the overlay becomes the selected hero and counts as possessed.
        Assert.True(ServerNetworkManager.Instance.SelectedHero.isPossessed);
    }

    [Fact]
    public void UpdateFailureAlertStaysAndItsOkAsksAgain()
    {
        Start();
        // Host.Set writes the private sdkChannel field. With "nope", no update link is found and
        // the too-old alert shows; after the channel is changed, OK asks again and opens that
        // channel's link while the alert stays.
        Host.Set(OneSDKManager.instance, "sdkChannel", "nope");
        Assert.Contains("UI/Alert/messageText: This version is too old. Please update the game.\n", Do("page market"));
        Host.Set(OneSDKManager.instance, "sdkChannel", "Test Channel");
        string screen = Do("ok");
        Assert.Contains("UI/Alert/messageText: This version is too old.", screen);
        Assert.Contains("[Opened] https://example.com/download/test.apk\n", screen);
    }

    [Fact]
    public void LabelWithAnEmptyKeyStaysAsItIs()
    {
        Start();
        var label = new GameObject("Plain");
        label.AddComponent<Text>().text = "as is";
        label.AddComponent<TextLocalization>().key = "";
        // An empty key leaves the text as set; "frames 2" lets the new components run before the
        // screen is read.
        Assert.Contains("Plain: as is\n", Do("frames 2"));
    }
}
