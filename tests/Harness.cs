using System;
using System.Collections.Generic;
using Barebones.MasterServer;
using Barebones.Networking;
using MySqlConnector;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from a new engine and framework: the master scene and the menu scene in one process,
// and further users as client sockets that the test drives.
public abstract class GameTest : IDisposable
{
    protected readonly List<string> Log = new List<string>();
    readonly Action<string> logged;

    static GameTest()
    {
        var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
        l.Start();
        Scenes.Port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
    }

    protected GameTest()
    {
        Msf.Reset();
        EngineLoop.Reset();
        Scenes.RegisterAll();
        logged = Log.Add;
        Debug.logged += logged;
    }

    public void Dispose()
    {
        Debug.logged -= logged;
        Msf.Reset();
        EngineLoop.Reset();
        Assert.DoesNotContain(Log, l => l.StartsWith("[Exception]"));
    }

    // The users a test names start with no account, friends or requests.
    protected static void Forget(params string[] names)
    {
        using var db = new MySqlConnection("Server=127.0.0.1;Port=3306;Database=minigolf;User ID=minigolf;Password=minigolf");
        db.Open();
        foreach (var n in names)
            foreach (var sql in new[] { "DELETE FROM accounts WHERE username=@n", "DELETE FROM friends WHERE user1=@n OR user2=@n",
                                        "DELETE FROM friend_requests WHERE sender=@n OR receiver=@n" })
            {
                using var cmd = new MySqlCommand(sql, db);
                cmd.Parameters.AddWithValue("@n", n);
                cmd.ExecuteNonQuery();
            }
    }

    protected static bool Until(Func<bool> done, float seconds = 10f) => EngineLoop.RunUntil(done, seconds);

    protected bool Logged(string text) => Log.Exists(l => l.Contains(text));

    protected static void Master() => Scenes.BuildMaster();

    // The menu scene signed in as name; waits for the login to finish.
    protected static MSFClientController Client(string name, bool waitForLogin = true)
    {
        Scenes.StartClient(name);
        if (waitForLogin) Assert.True(Until(() => Msf.Client.Auth.IsLoggedIn && State() == "BetweenGames"), "login");
        return MSFClientController.singleton;
    }

    protected static string State() => typeof(MSFClientController).GetField("clientState",
        System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(MSFClientController.singleton).ToString();

    // Another user: a second client socket, connected and logged in.
    protected static MsfClient User(string name)
    {
        var c = new MsfClient(new ClientSocketUnet());
        c.Connection.Connect("127.0.0.1", Scenes.Port);
        Assert.True(Until(() => c.Connection.IsConnected), "connect " + name);
        bool done = false;
        c.Auth.LogIn(name, (a, e) => done = true);
        Assert.True(Until(() => done && c.Auth.IsLoggedIn), "login " + name);
        return c;
    }

    // Sends a request from a driven user and waits for its answer.
    protected static (ResponseStatus status, IIncommingMessage response) Ask(MsfClient c, short op, ISerializablePacket packet)
    {
        ResponseStatus st = ResponseStatus.Timeout;
        IIncommingMessage res = null;
        bool done = false;
        c.Connection.SendMessage(MessageHelper.Create(op, packet), (s, r) => { st = s; res = r; done = true; });
        Assert.True(Until(() => done), "answer to " + op);
        return (st, res);
    }
}
