// Stand-in for the spawned game server (not rebuilt): listens on a free loopback port, sends "Start Game" once its players are connected and "End Game" when ended.
using System;
using System.Collections.Generic;
using Barebones.Networking;
using UnityEngine;

namespace Barebones.MasterServer
{
    public class GameServerStandIn
    {
        public static List<GameServerStandIn> running = new List<GameServerStandIn>();   // the host/tests find them here
        public int Port;
        public IList<string> Players;
        readonly ServerSocket server = new ServerSocket();
        Action<GameServerStandIn, string> onEnded;
        bool started;

        public static GameServerStandIn Start(IList<string> players, Action<GameServerStandIn, string> onEnded)
        {
            var g = new GameServerStandIn { Players = players, onEnded = onEnded };
            g.Port = g.server.Listen(0);
            g.server.PeerConnected += p => g.OnPeerConnected();
            running.Add(g);
            Debug.Log("Game server stand-in on port " + g.Port + " for " + string.Join(", ", players));
            return g;
        }

        void OnPeerConnected()
        {
            if (started || server.Peers.Count < Players.Count) return;
            started = true;
            Send("Start Game");
        }

        void Send(string text)
        {
            foreach (var p in server.Peers) p.SendMessage(MessageHelper.Create(MsfMessageTypes.Message, text));
        }

        /// Sends "End Game" to every connected player, calls onEnded(this, winner) on the main loop, then closes.
        public void EndGame(string winner)
        {
            Send("End Game");
            running.Remove(this);
            EngineLoop.Post(() =>
            {
                onEnded?.Invoke(this, winner);
                server.Stop(false);
            });
        }

        internal void Close() { running.Remove(this); server.Stop(false); }
    }
}
