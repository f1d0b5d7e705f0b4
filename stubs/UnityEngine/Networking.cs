// Stand-in for Unity's UNET, UnityEngine.Networking (not the engine): one process is host or client; [Command]/[ClientRpc] run in place.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }
    public class ClientAttribute : Attribute { }
    public class ClientCallbackAttribute : Attribute { }

    public class NetworkConnection { public string address; }
    public class NetworkClient { public static bool active; public NetworkConnection connection; public bool isConnected; }

    public static class NetworkServer
    {
        public static bool active;
        internal static readonly List<GameObject> spawned = new List<GameObject>();
        public static void Spawn(GameObject g)
        {
            spawned.Add(g);
            foreach (var b in g.GetComponentsInChildren<NetworkBehaviour>(true))
            {
                if (active) b.OnStartServer();
                if (NetworkClient.active) b.OnStartClient();
            }
        }
        public static bool AddPlayerForConnection(NetworkConnection c, GameObject player, short playerControllerId)
        {
            var id = player.GetComponent<NetworkIdentity>() ?? player.AddComponent<NetworkIdentity>();
            id.local = true;
            Spawn(player);
            foreach (var b in player.GetComponentsInChildren<NetworkBehaviour>(true)) b.OnStartLocalPlayer();
            return true;
        }
        public static void Destroy(GameObject g) { spawned.Remove(g); Object.Destroy(g); }
        internal static void DestroyAll() { foreach (var g in spawned) Object.Destroy(g); spawned.Clear(); }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] internal bool local;
        public bool isLocalPlayer => local;
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool hasAuthority => local;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity id => GetComponentInParent<NetworkIdentity>();
        public bool isLocalPlayer => id ? id.isLocalPlayer : false;
        public bool isServer => NetworkServer.active;
        public bool isClient => NetworkClient.active;
        public bool hasAuthority => id ? id.hasAuthority : false;
        public virtual void OnStartServer() { }
        public virtual void OnStartClient() { }
        public virtual void OnStartLocalPlayer() { }
    }

    public class SyncList<T> : IEnumerable<T>
    {
        public enum Operation { OP_ADD, OP_CLEAR, OP_INSERT, OP_REMOVE, OP_REMOVEAT, OP_SET, OP_DIRTY }
        public delegate void SyncListChanged(Operation op, int itemIndex);
        public SyncListChanged Callback;
        readonly List<T> items = new List<T>();
        public int Count => items.Count;
        public T this[int i] { get => items[i]; set { items[i] = value; Callback?.Invoke(Operation.OP_SET, i); } }
        public void Add(T v) { items.Add(v); Callback?.Invoke(Operation.OP_ADD, items.Count - 1); }
        public void Clear() { items.Clear(); Callback?.Invoke(Operation.OP_CLEAR, 0); }
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
    public class SyncListInt : SyncList<int> { }

    // StartHost: server and client here, the player prefab's copy is the local player with isServer true.
    // StartClient: client only (isServer false), with a local player too, as the game server would spawn it.
    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;
        public GameObject playerPrefab;
        public string networkAddress = "localhost";
        public int networkPort = 7777;
        public bool isNetworkActive;
        public NetworkClient client;

        void Awake() => singleton = this;

        public NetworkClient StartHost()
        {
            singleton = this; NetworkServer.active = true;
            OnStartServer(); OnStartHost();
            return Connect();
        }
        public NetworkClient StartClient() { singleton = this; return Connect(); }
        NetworkClient Connect()
        {
            NetworkClient.active = isNetworkActive = true;
            client = new NetworkClient { connection = new NetworkConnection { address = networkAddress }, isConnected = true };
            OnStartClient(client);
            OnClientConnect(client.connection);
            return client;
        }
        public void StopHost() { OnStopHost(); StopServer(); StopClient(); }
        public void StopServer()
        {
            if (!NetworkServer.active) return;
            NetworkServer.active = false; isNetworkActive = NetworkClient.active;
            OnStopServer(); NetworkServer.DestroyAll();
        }
        public void StopClient()
        {
            if (!NetworkClient.active) return;
            NetworkClient.active = false; isNetworkActive = NetworkServer.active;
            var c = client?.connection; client = null;
            OnStopClient(); NetworkServer.DestroyAll();
            OnClientDisconnect(c);
        }
        public virtual void OnStartServer() { }
        public virtual void OnStartHost() { }
        public virtual void OnStartClient(NetworkClient c) { }
        public virtual void OnStopServer() { }
        public virtual void OnStopHost() { }
        public virtual void OnStopClient() { }
        public virtual void OnClientConnect(NetworkConnection c)
        {
            if (NetworkServer.active) OnServerAddPlayer(c, 0);
            else NetworkServer.AddPlayerForConnection(c, Instantiate(playerPrefab), 0);
        }
        public virtual void OnClientDisconnect(NetworkConnection c) => StopClient();
        public virtual void OnServerAddPlayer(NetworkConnection c, short playerControllerId) =>
            NetworkServer.AddPlayerForConnection(c, Instantiate(playerPrefab), playerControllerId);
        internal static void Reset() { NetworkServer.active = NetworkClient.active = false; NetworkServer.spawned.Clear(); singleton = null; }
    }
}
