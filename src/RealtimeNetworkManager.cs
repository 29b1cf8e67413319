/*
 * Drives Photon matchmaking and the scene changes around a match. StartRealtimeNetwork either
 * connects or uses offline mode during review or tutorial. OnConnectedToMaster then joins or
 * creates a room, depending on JoinMode. Random matches search an SQL lobby by the tier (C0) and
 * gameplay-mode (C1) room properties, then by mode only, and finally create a room. Private
 * matches use a lobby named after CurrentRoomName. Joining loads the room's map additively while
 * the message queue is paused. A disconnect returns to Outgame, leaving RecentDisconnectReason for
 * the UI.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SmartLocalization;

public class RealtimeNetworkManager : Photon.PunBehaviour
{
    private static RealtimeNetworkManager instance;
    public static RealtimeNetworkManager Instance
    {
        get
        {
            if (null == instance)
            {
                instance = FindObjectOfType<RealtimeNetworkManager>();
            }

            return instance;
        }
    }

    /// <summary>
    /// Sent as the Photon game version and added to every lobby name, so clients with different
    /// values never meet in one lobby.
    /// </summary>
    [SerializeField]
    private int version;
    public int Version
    {
        get { return version; }
    }

    /// <summary>
    /// Holds 1 while the tier-and-mode query runs, 2 during the mode-only retry, and 0 once a room
    /// is joined.
    /// </summary>
    private int joinRoomAttemptCount;

    /// <summary>
    /// Null selects random matchmaking. A name selects the private lobby "name_version", which has
    /// no ping check and no master-client room edits.
    /// </summary>
    private string currentRoomName;

    /// <summary>
    /// Used as the room's MaxPlayers and as the number of per-slot entries that ResetPlayerRoomData
    /// resets.
    /// </summary>
    public static int NumberOfPlayers = 6;

    [SerializeField]
    private GameplayModeType gameplayMode;

    /// <summary>
    /// Set by failure callbacks just before they disconnect, so the reason is still there after the
    /// return to Outgame.
    /// </summary>
    public string RecentDisconnectReason = string.Empty;

    public string NickName
    {
        get { return PhotonNetwork.player.NickName; }
        set { PhotonNetwork.player.NickName = value; }

    }
    public string CurrentRoomName
    {
        get { return currentRoomName; }
        set { currentRoomName = value; }
    }

    /// <summary>
    /// True searches for an existing room on connect; false skips the search and creates one.
    /// </summary>
    private bool joinMode = true;
    public bool JoinMode
    {
        get { return joinMode; }
        set { joinMode = value; }
    }

    public GameplayModeType GameplayMode
    {
        get { return gameplayMode; }
        set { gameplayMode = value; }
    }


    private void Start()
    {
        SetPhotonSettings();
    }

    private void SetPhotonSettings()
    {
        PhotonNetwork.MaxResendsBeforeDisconnect = 10;

        PhotonNetwork.networkingPeer.MaximumTransferUnit = 520;

        // Time for photon to timeout if app stay in background
        PhotonNetwork.BackgroundTimeout = 3f;

        // Photon callbacks are delivered only to PunBehaviour subclasses.
        PhotonNetwork.SendMonoMessageTargetType = typeof(Photon.PunBehaviour);

        PhotonNetwork.networkingPeer.IsModifiedLib = true;
    }
    
    public void StartRealtimeNetwork()
    {
        LogInPhoton();
    }

    private void LogInPhoton()
    {
        if (PhotonHandler.AppQuits) { return; }

        Debug.Log("RealtimeNetworkManager.LogInPhoton");

        NickName = ServerNetworkManager.Instance.NickNameWithoutTail;
        
        // Once per app version the stored best region is cleared, so Photon chooses a region again
        // after an update.
        string playerPrefsKey = "server_setting_exist_" + Application.version;
        if (false == PlayerPrefs.HasKey(playerPrefsKey))
        {
            PhotonHandler.BestRegionCodeInPreferences = CloudRegionCode.none;
            PlayerPrefs.SetInt(playerPrefsKey, 1);
        }

        // Review and tutorial sessions run offline. Outside RELEASE server mode, no connection is
        // made at all.
        if (ServerNetworkManager.Instance.IsInReview || ServerNetworkManager.Instance.inTutorial)
        {
            PhotonNetwork.offlineMode = true;
        }
        else if(OptionManager.Instance.Server == ServerModeType.RELEASE)
        {
            PhotonNetwork.ConnectUsingSettings(version.ToString());
        }
    }

    /// <summary>
    /// The exit path taken on every Photon disconnect. The flag ignores repeated calls until one
    /// frame after Outgame has loaded. The fade-out plays only when "Temp Objects" is gone, which
    /// happens once AfterMapLoaded has destroyed it.
    /// </summary>
    private void BackToOutgame()
    {
        if (PhotonHandler.AppQuits || isReturningToOutgame) { return; }
        isReturningToOutgame = true;

        GameObject tempObject = GameObject.Find("Temp Objects");
        if(null == tempObject)
        {
            FindObjectOfType<UIViewFadeHUD>().FadeOut();
        }

        ResetPlayerRoomData();
        StartCoroutine(BackToOutgameAfter(1.0f));
    }

    private bool isReturningToOutgame;
    
    /// <summary>
    /// Waits 1 second when called from BackToOutgame, so the fade can play before Outgame loads.
    /// </summary>
    IEnumerator BackToOutgameAfter(float after)
    {
        yield return new WaitForSeconds(after);
        SceneChangeManager.Instance.LoadOutGame();

        StartCoroutine(AfterOutgameLoaded());
    }

    /// <summary>
    /// LoadScene completes on the following frame, so the flag is cleared only after that frame.
    /// </summary>
    IEnumerator AfterOutgameLoaded()
    {
        yield return null;
        isReturningToOutgame = false;

    }

    /// <summary>
    /// The message queue stops before the map loads, so incoming Photon messages wait until the
    /// map's objects exist. AfterMapLoaded starts the queue again.
    /// </summary>
    private void LoadMapForThisRoom(int mapId)
    {
        if (PhotonHandler.AppQuits) { return; }

        SceneChangeManager.Instance.LoadMap(mapId);

        PhotonNetwork.isMessageQueueRunning = false;
        StartCoroutine(AfterMapLoaded());
    }

    /// <summary>
    /// After one frame the map scene is in place. Messages resume, the placeholder "Temp Objects"
    /// is destroyed, and the spawn or tutorial battle controller is set up before the scoreboard,
    /// the timer and the fade-in.
    /// </summary>
    IEnumerator AfterMapLoaded()
    {
        yield return null;
        PhotonNetwork.isMessageQueueRunning = true;

        GameObject toDestroy = GameObject.Find("Temp Objects");
        if (null != toDestroy)
        {
            Destroy(toDestroy);
        }

        if (ServerNetworkManager.Instance.inTutorial == false)
        {
            FindObjectOfType<SpawnController>().InitializeAfterMapLoad();
        }
        else
        {
            FindObjectOfType<TutorialBattleController>().InitializeAfterMapLoad();
        }

        FindObjectOfType<UIViewScoreboard>().InitializeAfterMapLoad();
        FindObjectOfType<TimeController>().InitializeAfterMapLoad();
        FindObjectOfType<UIViewFadeHUD>().FadeIn();

    }

    /// <summary>
    /// Only the master client of a random-match room closes it, which stops further players from
    /// joining.
    /// </summary>
    public void CloseRoom()
    {
        if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient && null == currentRoomName)
        {
            Debug.Log("RealtimeNetworkManager.CloseRoom");
            PhotonNetwork.room.IsOpen = false;
        }
    }
    /// <summary>
    /// Setting C0 to 2 lets the tier-and-mode query of tier-2 players (levels 3 to 9) match this
    /// room, whatever tier created it.
    /// </summary>
    public void LooseRoomFilter()
    {
        if (PhotonNetwork.inRoom && PhotonNetwork.isMasterClient && null == currentRoomName)
        {
            if(PhotonNetwork.room.CustomProperties.ContainsKey("C0"))
            {
                Debug.Log("RealtimeNetworkManager.LooseRoomFilter");
                // Sent with SetCustomProperties, so the lobby's matchmaking sees the new tier.
                PhotonNetwork.room.SetCustomProperties(new ExitGames.Client.Photon.Hashtable { { "C0", 2 } });
            }
        }
    }

    /// <summary>
    /// Resets slots 0 to NumberOfPlayers-1 (0–5 by default) on the local player through the
    /// extension setters, then clears TagObject.
    /// </summary>
    private void ResetPlayerRoomData()
    {
        if (PhotonHandler.AppQuits) { return; }

        if (null == PhotonNetwork.player) { return; }


        for (int i = 0; i < NumberOfPlayers; ++i)
        {
            HPExtensions.SetHP(PhotonNetwork.player, i, 0);
            HPExtensions.SetAdditionalHP(PhotonNetwork.player, i, 0);
            ExpInBattleExtension.SetExpInBattle(PhotonNetwork.player, i, 0);
            InventoryExtensions.SetCurrentWeapon(PhotonNetwork.player, i, 0);
            ScoreExtensions.SetKillCount(PhotonNetwork.player, i, 0);
            ScoreExtensions.SetDieCount(PhotonNetwork.player, i, 0);
            ScoreExtensions.SetAssistCount(PhotonNetwork.player, i, 0);
            ScoreExtensions.SetScore(PhotonNetwork.player, i, 0);
            StateExtensions.SetState(PhotonNetwork.player, i, CharacterStateType.RESPAWNED);
            TeamExtension.SetTeam(PhotonNetwork.player, i, CharacterTeamType.NONE);
        }

        PhotonNetwork.player.TagObject = null;
    }

    private void CreateRoom()
    {
        Debug.Log(string.Format("RealtimeNetworkManager.CreateRoomWithHash: C0 = {0}, C1 = {1}", LevelToTier(), (int)gameplayMode));
        RoomOptions createRoomOption = new RoomOptions();
        // A stored map above 5 picks a random map. Range(1,100) gives 1–99, % 5 gives 0–4 and +1
        // gives 1–5, so 37 becomes map 3. Team arena always uses map 6.
        int mapTypeValue = OutLog.selectMap > 5 ? Random.Range(1, 100) % 5 + 1 : OutLog.selectMap;
        if(Instance.GameplayMode == GameplayModeType.TEAM_ARENA)
        {
            mapTypeValue = 6;
        }
        createRoomOption.CustomRoomProperties = new ExitGames.Client.Photon.Hashtable { 
                                                                                            { "map", mapTypeValue }        ,
                                                                                            { "C0", LevelToTier() }        ,
                                                                                            { "C1", (int)gameplayMode }    
                                                                                        };

        // Only C0 and C1 can be queried from the lobby; joining clients read map in OnJoinedRoom.
        createRoomOption.CustomRoomPropertiesForLobby = new[] { "C0" , "C1"};
        createRoomOption.MaxPlayers = (byte)NumberOfPlayers;

        // A random-match room is created only when the ping is at or below the limit. The limit is
        // the configured value, or 275 when the config is missing or below 10. A higher ping
        // disconnects with a ping message.
        if(null == currentRoomName)
        {
            int forbidPingValue = 0;
            if (null == ServerNetworkManager.Instance ||
                null == ServerNetworkManager.Instance.gameConstantConfig ||
                ServerNetworkManager.Instance.gameConstantConfig.forbid_player_create_room_ping < 10)
            {
                forbidPingValue = 275;
            }
            else
            {
                forbidPingValue = ServerNetworkManager.Instance.gameConstantConfig.forbid_player_create_room_ping;
            }

            if (PhotonNetwork.GetPing() <= forbidPingValue)
            {
                TypedLobby lobby = new TypedLobby("mainLobby_" + version, LobbyType.SqlLobby);
                PhotonNetwork.CreateRoom(null, createRoomOption, lobby);
            }
            else
            {
                RecentDisconnectReason = LanguageManager.Instance.GetTextValue("UI.Message.disconnect_ping");
                PhotonNetwork.Disconnect();
            }
        }
        else
        {
            // Private rooms go into the default-type lobby named after the room, with no ping
            // check.
            TypedLobby lobby = new TypedLobby(currentRoomName + "_" + version, LobbyType.Default);
            PhotonNetwork.CreateRoom(null, createRoomOption, lobby);
        }
    }




    private int tier2Level = 3;
    private int tier3Level = 10;
    /// <summary>
    /// Levels below 3 give tier 1, levels 3 to 9 give tier 2, and 10 and above give tier 3; for
    /// example, level 5 is tier 2.
    /// </summary>
    private int LevelToTier()
    {
        if (ServerNetworkManager.Instance.Level < tier2Level)
        {
            return 1;
        }
        else if (ServerNetworkManager.Instance.Level < tier3Level)
        {
            return 2;
        }
        else
        {
            return 3;
        }
    }

    #region Callback

    public override void OnConnectedToMaster()
    {
        Debug.Log("RealtimeNetworkManager.OnConnectedToMaster: with ping: " + PhotonNetwork.GetPing());
        Debug.Log("# of Players in current server: " + PhotonNetwork.countOfPlayers);
        
        if (joinMode)
        {
            // Try to search and join a matching room
            joinRoomAttemptCount = 1;
            // The SQL query needs both tier and mode to match. If no room matches,
            // OnPhotonRandomJoinFailed continues the search.
            if (null == currentRoomName)    // RandomMatch Mode
            {
                Debug.Log("RealtimeNetworkManager.JoinRoomWithQuery: " + string.Format("C0 = {0} AND C1 = {1}", LevelToTier(), (int)gameplayMode));
                TypedLobby lobby = new TypedLobby("mainLobby_" + version, LobbyType.SqlLobby);
                PhotonNetwork.JoinRandomRoom(null, (byte)NumberOfPlayers, MatchmakingMode.FillRoom, lobby, string.Format("C0 = {0} AND C1 = {1}", LevelToTier(), (int)gameplayMode), null);
            }
            else    // PrivateRoom Mode
            {
                Debug.Log("RealtimeNetworkManager.JoinRoomWithName: " + currentRoomName);
                TypedLobby lobby = new TypedLobby(currentRoomName + "_" + version, LobbyType.Default);
                // The private lobby only holds rooms for this name, so any room in it is joined
                // without a filter.
                PhotonNetwork.JoinRandomRoom(null, (byte)NumberOfPlayers, MatchmakingMode.FillRoom, lobby, null, null);
            }

        }
        else
        {
            CreateRoom();
        }
    }


    /// <summary>
    /// In a random match, a first failure retries with mode only, and a second failure creates a
    /// room. In a private match, a failure disconnects with a no-room message, which leads back to
    /// Outgame.
    /// </summary>
    public override void OnPhotonRandomJoinFailed(object[] codeAndMsg)
    {
        Debug.Log("RealtimeNetworkManager.OnPhotonRandomJoinFailed");

        if (null == currentRoomName)
        {
            if (1 == joinRoomAttemptCount)
            {
                joinRoomAttemptCount = 2;
                Debug.Log("RealtimeNetworkManager.JoinRoomWithQuety: " + string.Format("C1 = {0}", (int)gameplayMode));
                TypedLobby lobby = new TypedLobby("mainLobby_" + version, LobbyType.SqlLobby);
                PhotonNetwork.JoinRandomRoom(null, (byte)NumberOfPlayers, MatchmakingMode.FillRoom, lobby, string.Format("C1 = {0}", (int)gameplayMode), null);
            }
            else
            {
                CreateRoom();
            }
        }
        else
        {
            RecentDisconnectReason = string.Format(LanguageManager.Instance.GetTextValue("UI.Message.no_room"), currentRoomName);
            PhotonNetwork.Disconnect();
        }
    }


    public override void OnPhotonCreateRoomFailed(object[] codeAndMsg)
    {
        Debug.Log("OnPhotonCreateRoomFailed: " + codeAndMsg[0] + ", : " + codeAndMsg[1]);
        RecentDisconnectReason = string.Format(LanguageManager.Instance.GetTextValue("UI.Message.network"), currentRoomName);
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// The room's C1 replaces the local gameplay mode, so joiners follow the creator's mode. A room
    /// without a map property gets a random map from 1 to 5.
    /// </summary>
    public override void OnJoinedRoom()
    {
        Debug.Log("RealtimeNetworkManager.OnJoinedRoom");
        joinRoomAttemptCount = 0;

        if (PhotonNetwork.room.CustomProperties.ContainsKey("C1"))
        {
            gameplayMode = (GameplayModeType)((int)PhotonNetwork.room.CustomProperties["C1"]);
        }

        if (PhotonNetwork.room.CustomProperties.ContainsKey("map"))
        {
            int mapId = (int)PhotonNetwork.room.CustomProperties["map"];
            LoadMapForThisRoom(mapId);
        }
        else
        {
            LoadMapForThisRoom(Random.Range(1, 100) % 5 + 1);
        }


    }

    /// <summary>
    /// Leaving without a battle result records an error reason for the Outgame UI.
    /// </summary>
    public override void OnLeftRoom()
    {

        if(null == PlayerInfoManager.Instance.lastBattleResult)
        {
            RecentDisconnectReason = LanguageManager.Instance.GetTextValue("UI.Message.Battle_end_with_error");
        }

        Debug.Log("RealtimeNetworkManager.OnLeftRoom");
    }

    public override void OnPhotonMaxCccuReached()
    {
        RecentDisconnectReason = LanguageManager.Instance.GetTextValue("UI.Message.disconnect_ccu");
        Debug.LogWarning("RealtimeNetworkManager.OnPhotonMaxCccuReached");
    }

    public override void OnFailedToConnectToPhoton(DisconnectCause cause)
    {
        Debug.LogWarning("RealtimeNetworkManager.OnFailedToConnectToPhoton: " + cause);
    }

    public override void OnConnectionFail(DisconnectCause cause)
    {
        Debug.LogWarning("RealtimeNetworkManager.OnConnectionFail: " + cause);
    }

    public override void OnDisconnectedFromPhoton()
    {
        Debug.Log("RealtimeNetworkManager.OnDisconnectedFromPhoton");

        Debug.Log("ResentReliableCommands: " + PhotonNetwork.ResentReliableCommands);
        BackToOutgame();
    }
    #endregion


}
