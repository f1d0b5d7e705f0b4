// Stand-in for the Barebones master-server framework (master server): listener, modules, auth module.
using System;
using System.Collections.Generic;
using System.Linq;
using Barebones.Networking;
using UnityEngine;
using UnityEngine.UI;

namespace Barebones.MasterServer
{
    public interface IServer { void SetHandler(short opCode, IncommingMessageHandler handler); }

    public class MasterServerBehaviour : MonoBehaviour
    {
        static ServerSocket server;
        public static bool IsMasterRunning => server != null;

        /// Listens on 127.0.0.1:port, lets every DatabaseAccessorFactory create its accessors, then initialises
        /// the scene's modules, each after the modules it depends on.
        public void StartServer(int port)
        {
            if (server != null) return;
            server = new ServerSocket();
            server.Listen(port);
            foreach (var f in FindObjectsOfType<DatabaseAccessorFactory>()) f.CreateAccessors();
            var todo = FindObjectsOfType<ServerModuleBehaviour>().ToList();
            var all = todo.ToList();
            var done = new List<ServerModuleBehaviour>();
            bool Ready(Type t, bool optional) => done.Any(t.IsInstanceOfType) || optional && !all.Any(t.IsInstanceOfType);
            while (todo.Count > 0)
            {
                var next = todo.FirstOrDefault(m => m.dependencies.All(t => Ready(t, false)) && m.optionalDependencies.All(t => Ready(t, true)));
                if (next == null)
                {
                    foreach (var m in todo) Debug.LogError("Module " + m.GetType().Name + " is missing a dependency; not initialised");
                    break;
                }
                next.Initialize(server);
                todo.Remove(next); done.Add(next);
            }
            Debug.Log("Master server started on port " + port);
        }

        public static void StopServer() => Stop(true);
        internal static void Stop(bool notify) { server?.Stop(notify); server = null; }
        void OnDestroy() => StopServer();
    }

    /// Base of the game's ServerStarter: the operator's start button and port field.
    public class BasicsMsfStarterUi : MonoBehaviour
    {
        public Button StartMasterButton;
        public InputField Port;
    }

    public class ServerModuleBehaviour : MonoBehaviour
    {
        internal readonly List<Type> dependencies = new List<Type>(), optionalDependencies = new List<Type>();
        public void AddDependency<T>() => dependencies.Add(typeof(T));
        public void AddOptionalDependency<T>() => optionalDependencies.Add(typeof(T));
        public virtual void Initialize(IServer server) { }
    }

    public interface IUserExtension
    {
        string Username { get; }
        IPeer Peer { get; }
        FriendStatus Status { get; set; }
    }

    class UserExtension : IUserExtension
    {
        public string Username { get; set; }
        public IPeer Peer { get; set; }
        public FriendStatus Status { get; set; }
    }

    /// Logs in by user name; the account comes from the IAccountsDatabase accessor. A name logs in once; logout on disconnect.
    public class AuthModule : ServerModuleBehaviour
    {
        readonly Dictionary<string, IUserExtension> users = new Dictionary<string, IUserExtension>();
        public event Action<IUserExtension> LoggedIn;
        public event Action<IUserExtension> LoggedOut;

        public bool IsUserLoggedIn(string username) => username != null && users.ContainsKey(username);
        public IUserExtension GetLoggedInUser(string username) => users.TryGetValue(username, out var u) ? u : null;

        public override void Initialize(IServer server) => server.SetHandler(OpCodes.LogIn, HandleLogIn);

        void HandleLogIn(IIncommingMessage message)
        {
            var name = message.AsString();
            if (string.IsNullOrWhiteSpace(name)) { message.Respond("Invalid username", ResponseStatus.Invalid); return; }
            if (message.Peer.GetExtension<IUserExtension>() != null) { message.Respond("Already logged in", ResponseStatus.Failed); return; }
            if (users.ContainsKey(name)) { message.Respond("This account is already logged in", ResponseStatus.Failed); return; }
            Dictionary<string, string> props = null;
            try { props = Msf.Server.DbAccessors.GetAccessor<IAccountsDatabase>()?.GetOrCreateAccount(name); }
            catch (Exception e) { Debug.LogError("Account database failed: " + e.Message); }
            if (props == null) { message.Respond("Failed to get the account", ResponseStatus.Error); return; }

            var user = new UserExtension { Username = name, Peer = message.Peer, Status = FriendStatus.Online };
            users[name] = user;
            message.Peer.AddExtension<IUserExtension>(user);
            message.Peer.Disconnected += p =>
            {
                users.Remove(name);
                LoggedOut?.Invoke(user);
            };
            message.Respond(new AccountInfoPacket { Username = name, Properties = props }, ResponseStatus.Success);
            Debug.Log("Logged in: " + name);
            LoggedIn?.Invoke(user);
        }
    }
}
