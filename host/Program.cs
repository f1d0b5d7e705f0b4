using System;
using UnityEngine;

// dotnet run --project host -- master | client NAME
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
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop = true; };
        Scenes.RegisterAll();
        if (args[0] == "master") Scenes.BuildMaster();
        else Scenes.StartClient(args[1]);
        while (!stop) EngineLoop.RunFor(0.1f);
        if (Scenes.MasterServer != null) Barebones.MasterServer.MasterServerBehaviour.StopServer();
        return 0;
    }
}
