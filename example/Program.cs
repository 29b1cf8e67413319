/*
 * Starts the text-mode session. Command-line flags can set the platform, an external server or the
 * ping, and without a server a local GameServer is started. Both request URLs point at that
 * server, the Outgame scene loads and runs, and then each input line runs as a command and is
 * followed by a fresh screen.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Program
{
    public static void Main(string[] args)
    {
        string server = null;
        // Arguments are read as flag and value pairs, so a trailing flag with no value and any
        // unknown flag are ignored.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--platform") { Application.platform = Enum.Parse<RuntimePlatform>(args[i + 1]); }
            else if (args[i] == "--server") { server = args[i + 1]; }
            else if (args[i] == "--ping") { PhotonNetwork.Ping = int.Parse(args[i + 1]); }
        }
        using GameServer local = server == null ? new GameServer() : null;
        server = server ?? local.Start();
        Console.WriteLine("Game server: " + server);
        WebRequestManager.apiUrl = WebRequestManager.loginUrl = server;
        Application.identifier = "com.example.game";
        Application.version = "1.0";

        Host.Register();
        SceneManager.LoadScene("Outgame");
        Host.Run();
        Console.Write(Host.Screen());
        string line;
        // The loop ends on a quit line, on end of input, or once the application is quitting.
        while (!Application.quitting && (line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Console.WriteLine("> " + line);
            Host.Command(line);
            Console.Write(Host.Screen());
        }
    }
}
