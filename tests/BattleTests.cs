/*
 * Battle tests start a match with the "play" command and check the screen text, the Photon rooms
 * and lobbies, the player's properties and the saved preferences. Add puts a room into a lobby
 * before a search. Created reads a property of the room the player ended up in. Replay ends one
 * match and plays the next, so a test can change the server state between matches. By the tests'
 * names and checks, C0 carries the tier and C1 the mode that matchmaking filters on.
 */
using ExitGames.Client.Photon;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class BattleTests : GameTest
{
    /// <summary>
    /// Only C0 and C1 are listed for the lobby, so searches can filter on those two, while map
    /// stays a room property. The lobby name gets "_" and the network version appended, and the
    /// tests read such lobbies back under keys like "mainLobby_0/SqlLobby".
    /// </summary>
    private static Room Add(string lobby, LobbyType type, int c0, int c1, int map)
    {
        var options = new RoomOptions { MaxPlayers = 6, CustomRoomPropertiesForLobby = new[] { "C0", "C1" } };
        options.CustomRoomProperties = new Hashtable { { "C0", c0 }, { "C1", c1 }, { "map", map } };
        return PhotonNetwork.AddRoom(new TypedLobby(lobby + "_" + RealtimeNetworkManager.Instance.Version, type), options, "Ana");
    }

    private static int Created(string key)
    {
        return (int)PhotonNetwork.room.CustomProperties[key];
    }

    /// <summary>
    /// PlayerPrefs are wiped before leaving, and the returned screen is that of the new match.
    /// </summary>
    private static string Replay()
    {
        PlayerPrefs.DeleteAll();
        Do("leave");
        return Do("play");
    }

    [Fact]
    public void PlayFightsOnAMapAndLeaveReturnsWithTheReason()
    {
        Start();
        string battle = Do("play");
        Assert.Contains("== Ingame ==\n", battle);
        Assert.Matches("Map_0[1-5]/.*/h01: Ranger\n", battle);
        Assert.Contains("Scoreboard/playersText: Rex\n", battle);
        Assert.DoesNotContain("Temp Objects", battle);
        Assert.DoesNotContain("(faded out)", battle);
        string back = Do("leave");
        Assert.Contains("== Outgame ==\n", back);
        Assert.Contains("UI/Alert/messageText: The battle ended with an error.\n", back);
    }

    [Fact]
    public void BattleShowsThePing()
    {
        Start();
        // The first "Ping" is the object in the screen path and the rest is its text; the 50 ms is
        // the ping GameTest sets for every test.
        Assert.Contains("Ping: Ping: 50ms\n", Do("play"));
    }

    [Fact]
    public void RandomMatchJoinsByTierThenByModeThenCreates()
    {
        Start();
        // The rooms, as (C0, C1, map), are (2,1,3), (3,0,1) and (2,0,2). The first play joins map
        // 2, the room that matches both values. With that room closed, map 1 (other tier, same
        // mode) wins over map 3 (same tier, other mode). With both closed, the player creates a
        // fourth room rather than joining (2,1,3), and so becomes master client.
        Add("mainLobby", LobbyType.SqlLobby, 2, 1, 3);
        Room otherTier = Add("mainLobby", LobbyType.SqlLobby, 3, 0, 1);
        Room sameTier = Add("mainLobby", LobbyType.SqlLobby, 2, 0, 2);
        Assert.Contains("Map_02/", Do("play"));
        Do("leave");
        sameTier.IsOpen = false;
        Assert.Contains("Map_01/", Do("play"));
        Do("leave");
        otherTier.IsOpen = false;
        Do("play");
        Assert.True(PhotonNetwork.isMasterClient);
        Assert.Equal(4, PhotonNetwork.lobbies["mainLobby_0/SqlLobby"].Count);
    }

    [Fact]
    public void CreatedRoomTakesTheTierAndTheMapRules()
    {
        server.State["level"] = 2;
        Start();
        Do("play");
        Assert.Equal(1, Created("C0"));
        Assert.InRange(Created("map"), 1, 5);
        // The player's level sets the tier of the created room: level 2 gives 1, level 3 gives 2
        // and level 10 gives 3.
        foreach ((int level, int tier) in new[] { (3, 2), (10, 3) })
        {
            server.State["level"] = level;
            Replay();
            Assert.Equal(tier, Created("C0"));
        }
        // These commands pick map 3 in the overlay's Config tab, and the choice still holds after
        // Replay has wiped PlayerPrefs.
        Do("gui O");
        Do("gui Config");
        Do("gui Map3");
        Assert.Contains("Map_03/", Replay());
        // In TEAM_ARENA the created room takes map 6, even with map 3 chosen above.
        RealtimeNetworkManager.Instance.GameplayMode = GameplayModeType.TEAM_ARENA;
        Replay();
        Assert.Equal(6, Created("map"));
    }

    [Fact]
    public void OnlyAHostUnderThePingLimitCreatesAndTheLimitDefaultsTo275()
    {
        Start();
        PhotonNetwork.Ping = 400;
        Assert.Contains("UI/Alert/messageText: Your connection is too slow to host a match.\n", Do("play"));
        PhotonNetwork.Ping = 300;
        Do("play");
        Assert.True(PhotonNetwork.inRoom);
        // With the server's default limit, a ping of 400 is refused and 300 is accepted. Once the
        // limit is set to 9, 275 is the limit in force: 276 is refused and 275 passes, so a ping
        // equal to the limit may still host.
        server.State["gameConstantConfig"]["forbid_player_create_room_ping"] = 9;
        PhotonNetwork.Ping = 276;
        Assert.Contains("too slow", Replay());
        PhotonNetwork.Ping = 275;
        Do("play");
        Assert.True(PhotonNetwork.inRoom);
    }

    [Fact]
    public void PrivateRoomIsReportedMissingCreatedOrJoined()
    {
        Start();
        Assert.Contains("UI/Alert/messageText: There is no room named myroom.\n", Do("play myroom"));
        Do("play myroom create");
        Assert.Same(PhotonNetwork.room, PhotonNetwork.lobbies["myroom_0/Default"][0]);
        Do("leave");
        // This room is owned by Ana and has C1 = 1; joining it shows both players, and the mode
        // afterwards is TEAM_ARENA.
        Add("myroom", LobbyType.Default, 3, 1, 4);
        string screen = Do("play myroom");
        Assert.Contains("Map_04/", screen);
        Assert.Contains("Scoreboard/playersText: Ana | Rex\n", screen);
        Assert.Equal(GameplayModeType.TEAM_ARENA, RealtimeNetworkManager.Instance.GameplayMode);
    }

    [Fact]
    public void LoosenedFilterAndClosedRoomReachTheLobby()
    {
        server.State["level"] = 1;
        Start();
        Do("play");
        Room room = PhotonNetwork.lobbies["mainLobby_0/SqlLobby"][0];
        // The room created at level 1 does not answer a tier-2, mode-0 search until loose-filter
        // changes it.
        Assert.False(room.Fits("C0 = 2 AND C1 = 0"));
        Do("loose-filter");
        Assert.True(room.Fits("C0 = 2 AND C1 = 0"));
        Do("close-room");
        Assert.False(room.IsOpen);
    }

    [Fact]
    public void TutorialFightsOfflineAtTheTutorialSpawnPoint()
    {
        server.State["tutorialStep"] = 0;
        Start();
        Assert.Matches("Map_0[1-5]/Tutorial/playerSpawnPoint0/h01: Ranger\n", Do("play"));
        Assert.Empty(PhotonNetwork.lobbies);
    }

    [Fact]
    public void RepeatedDisconnectsReturnToOutgameOnceAndResetTheSlots()
    {
        Start();
        Do("play");
        PhotonNetwork.Disconnect();
        Assert.Contains("UI/Alert/messageText: The battle ended with an error.\n", Do("leave"));
        // Both the disconnect and the leave end the battle, yet the scene change count must be 2,
        // so a second load of Outgame would fail this check. hp5 is one of the slots reset to 0.
        Assert.Equal(2, SceneChangeManager.Instance.NumberOfSceneChanges);
        Assert.Equal(0, PhotonNetwork.player.CustomProperties["hp5"]);
    }

    [Fact]
    public void SavedRegionIsClearedOncePerVersion()
    {
        Start();
        // The first play of this version clears the saved region; after a leave, a second play
        // leaves a newly saved region untouched.
        PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.asia;
        Do("play");
        Assert.Equal(CloudRegionCode.none, PhotonHandler.BestRegionCodeInPreferences);
        PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.asia;
        Do("leave");
        Do("play");
        Assert.Equal(CloudRegionCode.asia, PhotonHandler.BestRegionCodeInPreferences);
    }

    [Fact]
    public void PingColourIsGreenThenYellowFrom300ThenRedFrom600()
    {
        Start();
        Do("play");
        Text label = Object.FindObjectOfType<PingFPS>().GetComponent<Text>();
        // The thresholds are inclusive: 299 is green, 300 is yellow and 600 is red. "frames 20"
        // lets the label refresh after each change of ping.
        foreach ((int ping, Color colour) in new[] { (299, Color.green), (300, Color.yellow), (600, Color.red) })
        {
            PhotonNetwork.Ping = ping;
            Do("frames 20");
            Assert.Equal(colour, label.color);
        }
    }
}
