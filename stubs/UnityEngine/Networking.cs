// Stand-in for Unity's UNET, UnityEngine.Networking (not the engine): one process is the host; [Command]/[ClientRpc] run in place.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Field)] public class SyncVarAttribute : Attribute { public string hook; }
    public class CommandAttribute : Attribute { }
    public class ClientRpcAttribute : Attribute { }
    public class ClientAttribute : Attribute { }
    public class ClientCallbackAttribute : Attribute { }

    public static class NetworkServer
    {
        public static bool active;
        internal static readonly List<GameObject> spawned = new List<GameObject>();
        public static void Destroy(GameObject g) { spawned.Remove(g); Object.Destroy(g); }
        internal static void DestroyAll() { foreach (var g in spawned) Object.Destroy(g); spawned.Clear(); }
    }

    public class NetworkIdentity : MonoBehaviour
    {
        [NonSerialized] internal bool local;
        public bool isLocalPlayer => local;
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        NetworkIdentity id => GetComponentInParent<NetworkIdentity>();
        public bool isLocalPlayer => id ? id.isLocalPlayer : false;
        /// <summary>
        /// Unlike UNET, where isServer comes from the object's own NetworkIdentity, this stub reads
        /// one global flag, so every behaviour reports true while a host runs.
        /// </summary>
        public bool isServer => NetworkServer.active;
        public virtual void OnStartLocalPlayer() { }
    }

    public class SyncList<T> : IEnumerable<T>
    {
        /// <summary>
        /// Only Add and the indexer exist here, so only OP_ADD and OP_SET are ever raised; UNET's
        /// SyncList also has Insert, Remove, RemoveAt and Clear.
        /// </summary>
        public enum Operation { OP_ADD, OP_SET }
        public delegate void SyncListChanged(Operation op, int itemIndex);
        public SyncListChanged Callback;
        readonly List<T> items = new List<T>();
        public int Count => items.Count;
        public T this[int i] { get => items[i]; set { items[i] = value; Callback?.Invoke(Operation.OP_SET, i); } }
        public void Add(T v) { items.Add(v); Callback?.Invoke(Operation.OP_ADD, items.Count - 1); }
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }
    public class SyncListInt : SyncList<int> { }

    // StartHost: server and client here, the player prefab's copy is the local player with isServer true.
    public class NetworkManager : MonoBehaviour
    {
        public GameObject playerPrefab;
        public bool isNetworkActive;

        public void StartHost()
        {
            NetworkServer.active = isNetworkActive = true;
            var player = Instantiate(playerPrefab);
            var id = player.GetComponent<NetworkIdentity>() ?? player.AddComponent<NetworkIdentity>();
            id.local = true;
            NetworkServer.spawned.Add(player);
            foreach (var b in player.GetComponentsInChildren<NetworkBehaviour>(true)) b.OnStartLocalPlayer();
        }
        public void StopHost()
        {
            if (!NetworkServer.active) return;
            NetworkServer.active = isNetworkActive = false;
            NetworkServer.DestroyAll();
        }
        internal static void Reset() { NetworkServer.active = false; NetworkServer.spawned.Clear(); }
    }
}
