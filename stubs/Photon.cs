// Stand-in for Photon PUN and the Photon server: an in-process "cloud" of lobbies holding rooms,
// with callbacks delivered to every active Photon.PunBehaviour on later frames.
using System;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using UnityEngine;

namespace ExitGames.Client.Photon
{
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get { return TryGetValue(key, out object value) ? value : null; }
            set { base[key] = value; }
        }
    }
}

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour { }

    public class PunBehaviour : MonoBehaviour
    {
        public virtual void OnConnectedToMaster() { }
        public virtual void OnPhotonRandomJoinFailed(object[] codeAndMsg) { }
        public virtual void OnPhotonCreateRoomFailed(object[] codeAndMsg) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPhotonMaxCccuReached() { }
        public virtual void OnFailedToConnectToPhoton(DisconnectCause cause) { }
        public virtual void OnConnectionFail(DisconnectCause cause) { }
        public virtual void OnDisconnectedFromPhoton() { }
    }
}

public enum LobbyType { Default, SqlLobby }

public enum MatchmakingMode { FillRoom }

public enum DisconnectCause { DisconnectByServerTimeout, DisconnectByClientTimeout, MaxCcuReached }

public enum CloudRegionCode { eu, us, asia, jp, none }

public class TypedLobby
{
    public string Name;
    public LobbyType Type;

    public TypedLobby(string name, LobbyType type) { Name = name; Type = type; }

    internal string Key { get { return Name + "/" + Type; } }
}

public class RoomOptions
{
    public Hashtable CustomRoomProperties = new Hashtable();
    public string[] CustomRoomPropertiesForLobby = new string[0];
    public byte MaxPlayers;
}

public class PhotonPlayer
{
    public string NickName = string.Empty;
    public object TagObject;
    public Hashtable CustomProperties = new Hashtable();

    /// <summary>
    /// The properties are set only on this local object, while PUN also sends them to the other
    /// players in the room.
    /// </summary>
    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        foreach (var p in propertiesToSet) { CustomProperties[p.Key] = p.Value; }
    }
}

public class Room
{
    internal Hashtable serverProperties;
    internal string[] lobbyProperties;
    internal List<PhotonPlayer> players = new List<PhotonPlayer>();
    internal TypedLobby lobby;
    public string Name;
    public byte MaxPlayers;
    public Hashtable CustomProperties = new Hashtable();

    internal Room(string name, TypedLobby lobby, RoomOptions options)
    {
        Name = name;
        this.lobby = lobby;
        MaxPlayers = options.MaxPlayers;
        serverProperties = new Hashtable();
        foreach (var p in options.CustomRoomProperties) { serverProperties[p.Key] = p.Value; }
        lobbyProperties = options.CustomRoomPropertiesForLobby ?? new string[0];
    }

    public bool IsOpen = true;

    public int PlayerCount { get { return players.Count; } }

    public void SetCustomProperties(Hashtable propertiesToSet)
    {
        foreach (var p in propertiesToSet)
        {
            CustomProperties[p.Key] = p.Value;
            serverProperties[p.Key] = p.Value;
        }
    }

    // What a lobby's matchmaking sees of the room.
    public bool Fits(string sqlFilter)
    {
        // Only filters made of key=value terms joined by " AND " are understood here, with values
        // compared as text. A Photon SQL lobby accepts fuller SQL-like expressions.
        if (string.IsNullOrEmpty(sqlFilter)) { return true; }
        foreach (string term in sqlFilter.Split(new[] { " AND " }, StringSplitOptions.None))
        {
            string[] pair = term.Split('=');
            string key = pair[0].Trim();
            if (!lobbyProperties.Contains(key) || !Equals(serverProperties[key]?.ToString(), pair[1].Trim())) { return false; }
        }
        return true;
    }
}

public class ServerSettings
{
    public enum HostingOption { NotSet, PhotonCloud, SelfHosted, OfflineMode }

    public HostingOption HostType = HostingOption.SelfHosted;
    public string ServerAddress = "127.0.0.1";
    public int ServerPort = 5055;
}

public class NetworkingPeer
{
    public int MaximumTransferUnit = 1200;
    public bool IsModifiedLib;
}

public static class PhotonHandler
{
    public static bool AppQuits;
    public static CloudRegionCode BestRegionCodeInPreferences = CloudRegionCode.asia;
}

public static class PhotonNetwork
{
    // The server's side: the open rooms of each lobby.
    public static Dictionary<string, List<Room>> lobbies = new Dictionary<string, List<Room>>();
    private static List<Action<Photon.PunBehaviour>> callbacks = new List<Action<Photon.PunBehaviour>>();
    private static bool offline, connected;
    private static int roomCount;

    // The stand-in's setting of the round trip time, in ms.
    public static int Ping = 50;
    public static PhotonPlayer player = new PhotonPlayer();
    public static Room room;
    public static bool isMasterClient;
    public static bool isMessageQueueRunning = true;
    public static int MaxResendsBeforeDisconnect;
    public static float BackgroundTimeout;
    public static Type SendMonoMessageTargetType;
    public static int ResentReliableCommands;
    public static NetworkingPeer networkingPeer = new NetworkingPeer();
    public static ServerSettings PhotonServerSettings = new ServerSettings();

    static PhotonNetwork()
    {
        Player.beforeUpdate += Dispatch;
    }

    public static bool inRoom { get { return room != null; } }

    public static int countOfPlayers { get { return lobbies.Values.SelectMany(r => r).Sum(r => r.PlayerCount) + (connected && !inRoom ? 1 : 0); } }

    public static PhotonPlayer[] playerList { get { return inRoom ? room.players.ToArray() : new[] { player }; } }

    public static bool offlineMode
    {
        get { return offline; }
        set
        {
            offline = value;
            if (value) { Send(b => b.OnConnectedToMaster()); }
        }
    }

    /// <summary>
    /// Returns the settable Ping field, while PUN measures the round trip to the server.
    /// </summary>
    public static int GetPing() { return Ping; }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        connected = true;
        Send(b => b.OnConnectedToMaster());
        return true;
    }

    public static bool JoinRandomRoom(Hashtable expectedCustomRoomProperties, byte expectedMaxPlayers, MatchmakingMode matchingType, TypedLobby typedLobby, string sqlLobbyFilter, string[] expectedUsers)
    {
        if (offline)
        {
            Enter(new Room("offline room", typedLobby, new RoomOptions { MaxPlayers = 1 }), true);
            return true;
        }
        // PUN also matches expectedCustomRoomProperties and honours matchingType and
        // expectedUsers. This stub ignores all three and picks the first open, non-full room of
        // the lobby that passes the max-player and SQL filter checks.
        Room found = Rooms(typedLobby).FirstOrDefault(r => r.IsOpen && r.PlayerCount < r.MaxPlayers
            && (expectedMaxPlayers == 0 || r.MaxPlayers == expectedMaxPlayers) && r.Fits(sqlLobbyFilter));
        if (found == null)
        {
            Send(b => b.OnPhotonRandomJoinFailed(new object[] { (short)32760, "No match found" }));
            return true;
        }
        Enter(found, false);
        return true;
    }

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        // A name that is already in use still makes a second room here, and
        // OnPhotonCreateRoomFailed is never sent. The Photon server refuses a duplicate room name.
        var created = new Room(roomName ?? Guid.NewGuid().ToString(), typedLobby, roomOptions);
        if (!offline) { Rooms(typedLobby).Add(created); }
        Enter(created, true);
        return true;
    }

    // Another player's room, as a test adds it.
    public static Room AddRoom(TypedLobby typedLobby, RoomOptions roomOptions, string nickName)
    {
        var added = new Room("room " + ++roomCount, typedLobby, roomOptions);
        added.players.Add(new PhotonPlayer { NickName = nickName });
        Rooms(typedLobby).Add(added);
        return added;
    }

    public static void Disconnect()
    {
        if (inRoom)
        {
            room.players.Remove(player);
            if (room.PlayerCount == 0) { Rooms(room.lobby).Remove(room); }
            room = null;
            isMasterClient = false;
            Send(b => b.OnLeftRoom());
        }
        offline = connected = false;
        Send(b => b.OnDisconnectedFromPhoton());
    }

    // Clears the cloud and the client (tests share them).
    public static void Reset()
    {
        lobbies.Clear();
        callbacks.Clear();
        room = null;
        offline = connected = isMasterClient = false;
        isMessageQueueRunning = true;
        player = new PhotonPlayer();
    }

    private static List<Room> Rooms(TypedLobby lobby)
    {
        if (!lobbies.TryGetValue(lobby.Key, out List<Room> rooms)) { lobbies[lobby.Key] = rooms = new List<Room>(); }
        return rooms;
    }

    private static void Enter(Room entered, bool master)
    {
        room = entered;
        isMasterClient = master;
        entered.players.Add(player);
        entered.CustomProperties = new Hashtable();
        foreach (var p in entered.serverProperties) { entered.CustomProperties[p.Key] = p.Value; }
        Send(b => b.OnJoinedRoom());
    }

    private static void Send(Action<Photon.PunBehaviour> callback) { callbacks.Add(callback); }

    private static void Dispatch()
    {
        for (int due = callbacks.Count; isMessageQueueRunning && due > 0; due--)
        {
            Action<Photon.PunBehaviour> callback = callbacks[0];
            callbacks.RemoveAt(0);
            foreach (Photon.PunBehaviour b in UnityEngine.Object.FindObjectsOfType<Photon.PunBehaviour>())
            {
                Player.Run(() => callback(b));
            }
        }
    }
}
