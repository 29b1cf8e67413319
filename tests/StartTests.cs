/*
 * Runs one start-up and checks that the returned screen text shows the player's name, level, coins
 * and boxes, and that the server kept the nickname.
 */
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void OutgameLogsInAndShowsThePlayer()
    {
        string screen = Start();

        // The trailing newline makes each check match a whole line, so a displayed value such as
        // Rex#4821 would fail here.
        Assert.Contains("Main View/nickNameText: Rex\n", screen);
        Assert.Contains("Main View/levelText: Lv.4\n", screen);
        Assert.Contains("Main View/coinText: 120\n", screen);
        Assert.Contains("Main View/boxText: 3\n", screen);
        Assert.Equal("Rex#4821", server.State["nickname"].ToString());
    }
}
