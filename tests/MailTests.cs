/*
 * Mail tests open the mail popup and a viewer for one mail, then claim or delete through the
 * viewer button or the bulk button. They check list rows, alerts, main view counts and the mails
 * the server keeps. The default server holds four mails, and claims add to the account's 120 coins
 * and 3 boxes. Tests set status 3 to leave a mail with nothing to claim; 2 marks a read mail and 1
 * an unread one.
 */
using LitJson;
using Xunit;

public class MailTests : GameTest
{
    [Fact]
    public void MailListShowsEveryMailReadOrUnread()
    {
        Start();
        string screen = Do("mail");

        Assert.Contains("List Item Mail 0/Title: Welcome gift\n", screen);
        Assert.Contains("List Item Mail 3/Date: 2026-11-15\n", screen);
        Assert.Contains("[Image] content/UI/List Item Mail 1: UI/mail_unread\n", screen);
        Assert.Contains("[Image] content/UI/List Item Mail 2: UI/mail_read\n", screen);
        Assert.Contains("Popup Mail/Bulk Button/Text: Claim all\n", screen);
        Assert.DoesNotContain("Loading", screen);
    }

    [Fact]
    public void ViewerShowsClaimsAndDeletesAMail()
    {
        Start();
        Do("mail");
        string screen = Do("mail-item 0");
        Assert.Contains("Popup Mail Viewer/content: Thanks for playing! | Here is a small gift.\n", screen);
        Assert.Contains("textCoin: x20\n", screen);
        Assert.Contains("textBox: x1\n", screen);
        Assert.Contains("Prop/Name: Vanguard\n", screen);
        Assert.Contains("btnContent: Claim\n", screen);
        Assert.Contains("List Item Mail 0: UI/mail_read\n", screen);

        screen = Do("viewer-button");
        // The reward text joins items with a full-width comma and ends with a full-width
        // exclamation mark. 120 + 20 gives 140 coins and 3 + 1 gives 4 boxes.
        Assert.Contains("UI/Alert/messageText: You received: Coin x20，Box x1，Vanguard！\n", screen);
        Assert.Contains("Main View/coinText: 140\n", screen);
        Assert.Contains("Main View/boxText: 4\n", screen);
        Assert.Contains("btnContent: Delete\n", screen);

        Do("ok");
        // Once the reward is claimed, the same button deletes: the viewer closes and the list is
        // rebuilt with three rows, so index 3 is gone.
        screen = Do("viewer-button");
        Assert.DoesNotContain("Popup Mail Viewer", screen);
        Assert.DoesNotContain("List Item Mail 3", screen);
        Assert.Equal(3, server.State["mails"].Count);
    }

    [Fact]
    public void BulkButtonClaimsAllThenDeletesAll()
    {
        Start();
        Do("mail");
        string screen = Do("mail-button");
        // All mails together give 70 coins, so 120 + 70 = 190. The bulk button then deletes, and
        // one more mail-button followed by ok empties the list.
        Assert.Contains("UI/Alert/messageText: You received: Coin x70，Box x1，Vanguard！\n", screen);
        Assert.Contains("Main View/coinText: 190\n", screen);
        Assert.Contains("Bulk Button/Text: Delete all\n", screen);

        Do("ok");
        Do("mail-button");
        screen = Do("ok");
        Assert.Contains("Popup Mail/imgEmptyHint: No mail\n", screen);
        Assert.DoesNotContain("Bulk Button", screen);
        Assert.Equal(0, server.State["mails"].Count);
    }

    [Fact]
    public void AttachmentsSumByTypeAndSkipEntriesWithoutTypeOrContent()
    {
        // Coins of type 0 sum to 5 + 7 = 12 and type 2 names hero h02, Medic. The entry without a
        // type and the type-1 entry without content are both skipped, so no box line appears.
        server.State["mails"][0]["attachments"] = JsonMapper.ToObject(
            "[{\"type\":0,\"content\":\"5\"},{\"type\":0,\"content\":\"7\"},{\"type\":2,\"content\":\"h02\"},{\"content\":\"9\"},{\"type\":1}]");
        Start();
        Do("mail");
        string screen = Do("mail-item 0");

        Assert.Contains("textCoin: x12\n", screen);
        Assert.DoesNotContain("textBox", screen);
        Assert.Single(System.Text.RegularExpressions.Regex.Matches(screen, "Prop/Name"));
        Assert.Contains("Prop/Name: Medic\n", screen);
    }

    [Fact]
    public void MailWithoutAttachmentsOpenedAfterOneWithShowsNoRewards()
    {
        server.State["mails"][2].Remove("attachments");
        Start();
        Do("mail");
        Do("mail-item 0");
        // A mail with attachments is opened first, so the check shows that its rewards do not
        // linger for a mail with none.
        Do("close viewer");
        string screen = Do("mail-item 2");

        Assert.Contains("Popup Mail Viewer/title: Patch notes\n", screen);
        Assert.DoesNotContain("textCoin", screen);
        Assert.DoesNotContain("textBox", screen);
        Assert.DoesNotContain("Prop/Name", screen);
        Assert.Contains("btnContent: Delete\n", screen);
        Assert.DoesNotContain("Loading", screen);
    }

    [Fact]
    public void ReadButUnclaimedMailStillOffersClaim()
    {
        server.State["mails"][0]["status"] = 3;
        Start();
        Do("mail");
        Do("mail-item 1");
        Do("close viewer");
        string screen = Do("mail-item 1");

        // Opening mail 1 marks it read (status 2) on the server, yet Claim is still offered, since
        // reading is not claiming.
        Assert.Equal(2, (int)server.State["mails"][1]["status"]);
        Assert.Contains("btnContent: Claim\n", screen);
        Assert.Contains("Bulk Button/Text: Claim all\n", screen);
        Assert.Contains("btnContent: Delete\n", Do("mail-item 3"));
    }

    [Theory]
    [InlineData(1, "Some mails are unread. Delete all mails anyway?")]
    [InlineData(2, "Delete all mails?")]
    public void DeleteAllConfirmWarnsOfUnreadMail(int patchNotesStatus, string confirm)
    {
        // With mails 0 and 1 already claimed, the bulk button offers to delete. The patch notes
        // mail at index 2 decides whether the confirmation warns of unread mail, and cancel keeps
        // all four.
        server.State["mails"][0]["status"] = 3;
        server.State["mails"][1]["status"] = 3;
        server.State["mails"][2]["status"] = patchNotesStatus;
        Start();
        Assert.Contains("Bulk Button/Text: Delete all\n", Do("mail"));

        Assert.Contains("UI/Alert/messageText: " + confirm + "\n", Do("mail-button"));
        Assert.Contains("List Item Mail 3", Do("cancel"));
        Assert.Equal(4, server.State["mails"].Count);
    }

    [Theory]
    [InlineData("mail-item 1", "viewer-button")]
    [InlineData("mail-button", "frames 1")]
    public void RewardTextEndsWithExclamationAndLeavesOutZeroAmounts(string open, string claim)
    {
        server.State["mails"][0]["status"] = 3;
        server.State["mails"][1]["attachments"] = JsonMapper.ToObject("[{\"type\":2,\"content\":\"h04\"}]");
        Start();
        Do("mail");
        Do(open);

        // For the bulk case mail-button has already claimed, so the claim step only runs a frame.
        // The single hero is all that is given, and no "Coin x0" or "Box x0" part appears.
        Assert.Contains("UI/Alert/messageText: You received: Engineer！\n", Do(claim));
    }

    [Fact]
    public void NoMailShowsTheEmptyHint()
    {
        server.State["mails"].Clear();
        Start();
        string screen = Do("mail");

        Assert.Contains("Popup Mail/imgEmptyHint: No mail\n", screen);
        Assert.DoesNotContain("Bulk Button", screen);
    }

    [Fact]
    public void ServerRefusalShowsInAnAlertAndHidesLoading()
    {
        Start();
        Do("mail");
        // The mail is removed on the server after the list has loaded, so opening its row is
        // refused.
        server.State["mails"].Remove(server.State["mails"][0]);
        string screen = Do("mail-item 0");

        Assert.Contains("UI/Alert/messageText: unknown mail\n", screen);
        Assert.DoesNotContain("Loading", screen);
        Assert.DoesNotContain("Popup Mail Viewer", screen);
    }
}
