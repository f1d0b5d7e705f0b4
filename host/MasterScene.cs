using Barebones.MasterServer;
using UnityEngine;

public static partial class Scenes
{
    public static MasterServerBehaviour MasterServer;
    public static ServerStarter Starter;

    // The master scene: the framework's server with the game's modules and the operator's start panel.
    // Kept across scene loads, so a client in the same process can load its own scenes; presses start.
    public static GameObject BuildMaster()
    {
        int port = Port;
        var root = Build.Go("MasterServer");
        var t = root.transform;
        MasterServer = root.AddComponent<MasterServerBehaviour>();
        var auth = t.Add<AuthModule>("AuthModule");
        t.Add<LobbiesModule>("LobbiesModule");
        var mm = t.Add<CustomMatchmaker>("CustomMatchmaker");
        var friends = t.Add<FriendsModule>("FriendsModule");
        friends.authModule = auth;
        friends.customMatchmaker = mm;
        mm.authModule = auth;
        t.Add<VersionControll>("VersionControll");
        t.Add<MySqlDatabaseFactory>("DatabaseAccessors");
        var ui = t.Add<Canvas>("Canvas").transform;
        Starter = ui.Add<ServerStarter>("ServerStarter");
        var s = Starter.transform;
        Starter.matchmaker = mm;
        Starter.hraci = s.Input("Players", "2");
        Starter.edicie = s.Input("Editions", mm.pocetEdicii.ToString());
        Starter.Port = s.Input("Port", port.ToString());
        Starter.StartMasterButton = s.Btn("StartMasterButton");
        Object.DontDestroyOnLoad(root);
        Build.Activate();
        EngineLoop.Frame();
        Starter.StartMasterButton.onClick.Invoke();
        return root;
    }
}
