/*
 * Runs the game from the command line as the master server or as a named client, driving the
 * engine loop until Ctrl+C or a quit request.
 */
using System;
using System.IO;
using UnityEngine;

// dotnet run --project host -- master | client NAME; then commands on standard input (HostInput)
static class Program
{
    static int Main(string[] args)
    {
        if (args.Length < 1 || (args[0] == "client" && args.Length < 2) || (args[0] != "master" && args[0] != "client"))
        {
            Console.WriteLine("usage: master | client NAME");
            return 1;
        }
        bool stop = false;
        // Cancel keeps the process alive, so the loop ends and the master server still gets
        // stopped.
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop = true; };
        Scenes.RegisterAll();
        if (args[0] == "master") Scenes.BuildMaster();
        else
        {
            // Each client name keeps its own PlayerPrefs file under local application data.
            PlayerPrefs.KeepIn(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "minigolf", args[1] + ".json"));
            Scenes.StartClient(args[1]);
        }
        HostInput.Listen();
        while (!stop && !Application.quitRequested) EngineLoop.RunFor(0.1f);
        if (Scenes.MasterServer != null) Barebones.MasterServer.MasterServerBehaviour.StopServer();
        return 0;
    }
}
