/*
 * Each test class derives from this base. Its constructor resets the static engine, network and
 * payment state, then points the game at a fresh test server. Start loads Outgame and runs the
 * host, and Do sends one command and returns the screen as text.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test gets a fresh game server, PlayerPrefs file and engine, and loads Outgame through the
// host's builders, as the player starts it.
public abstract class GameTest : IDisposable
{
    protected readonly GameServer server = new GameServer();

    protected GameTest()
    {
        // Each test gets a new PlayerPrefs file, so no saved value carries over from an earlier
        // test.
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        Player.Reset();
        PhotonNetwork.Reset();
        PhotonNetwork.Ping = 50;
        UnityPurchasing.paid = false;
        UnityPurchasing.confirmed.Clear();
        OneSDKManager.paid = false;
        // This clears the private static singleton, so getInstance builds a new one for this test.
        typeof(OneSDKDataUtils).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Application.platform = RuntimePlatform.Android;
        WebRequestManager.apiUrl = WebRequestManager.loginUrl = server.Start();
        Host.Register();
    }

    /// <summary>
    /// The platform can be switched here before Outgame loads, for example to IPhonePlayer.
    /// </summary>
    protected string Start(RuntimePlatform platform = RuntimePlatform.Android)
    {
        Application.platform = platform;
        SceneManager.LoadScene("Outgame");
        Host.Run();
        return Host.Screen();
    }

    protected static string Do(string command)
    {
        Host.Command(command);
        return Host.Screen();
    }

    public void Dispose()
    {
        server.Dispose();
    }
}
