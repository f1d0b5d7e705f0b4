// Stand-in for the Barebones master-server framework (lobbies on the master): factories, lobby life cycle, the lobby list.
using System;
using System.Collections.Generic;
using System.Linq;
using Barebones.Networking;
using UnityEngine;

namespace Barebones.MasterServer
{
    public static class MsfDictKeys { public const string LobbyName = "lobbyName", SceneName = "sceneName"; }

    public interface ILobby { }

    public delegate ILobby LobbyCreationFactory(LobbiesModule module, Dictionary<string, string> properties, IPeer creator);

    public class LobbyTeam
    {
        public string Name;
        public int MinPlayers = 1, MaxPlayers = 5;
        public LobbyTeam(string name) { Name = name; }
    }

    public class LobbyConfig
    {
        public bool EnableTeamSwitching = true, PlayAgainEnabled = true, AllowJoiningWhenGameIsLive = true, StartGameWhenAllReady,
            EnableManualStart = true, AllowPlayersChangeLobbyProperties = true, EnableReadySystem = true;
    }

    public class LobbyPropertyData
    {
        public string Label, PropertyKey;
        public List<string> Options;
    }

    public class LobbyMember
    {
        public string Username;
        public IPeer Peer;
        public LobbyTeam Team;
        public bool IsReady;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
        internal Action<IPeer> onDisconnect;
        public LobbyMemberData ToData() => new LobbyMemberData { Username = Username, Team = Team.Name, IsReady = IsReady, Properties = Properties };
    }

    public class LobbiesModule : ServerModuleBehaviour
    {
        readonly Dictionary<string, LobbyCreationFactory> factories = new Dictionary<string, LobbyCreationFactory>();
        public readonly Dictionary<int, BaseLobby> Lobbies = new Dictionary<int, BaseLobby>();
        int lastId;

        void Awake() => AddDependency<AuthModule>();

        public void RegisterFactory(string name, LobbyCreationFactory factory) => factories[name] = factory;
        public int GenerateLobbyId() => ++lastId;
        public BaseLobby LobbyOf(IPeer peer) => Lobbies.Values.FirstOrDefault(l => l.Members.Values.Any(m => m.Peer == peer));

        public override void Initialize(IServer server)
        {
            server.SetHandler(OpCodes.CreateLobby, User(HandleCreate));
            server.SetHandler(OpCodes.JoinLobby, User(HandleJoin));
            server.SetHandler(OpCodes.LeaveLobby, InLobby((m, u, l) => { l.RemovePlayer(m.Peer); m.Respond(ResponseStatus.Success); }));
            server.SetHandler(OpCodes.SetMyProperties, InLobby((m, u, l) =>
            {
                var s = new List<string>().FromBytes(m.AsBytes());
                for (int i = 0; i + 1 < s.Count; i += 2) l.SetMemberProperty(l.Members[u.Username], s[i], s[i + 1]);
                m.Respond(ResponseStatus.Success);
            }));
            server.SetHandler(OpCodes.SetReady, InLobby((m, u, l) => { m.Respond(ResponseStatus.Success); l.SetReady(l.Members[u.Username], bool.Parse(m.AsString())); }));
            server.SetHandler(OpCodes.StartGame, InLobby((m, u, l) =>
            {
                var error = !l.Config.EnableManualStart ? "Manual start is disabled"
                    : l.GameMaster?.Username != u.Username ? "Only the lobby master can start the game"
                    : l.State != LobbyState.Preparations ? "The game is already running"
                    : l.Members.Count < l.MinPlayers ? "Not enough players" : null;
                if (error != null) { m.Respond(error, ResponseStatus.Failed); return; }
                m.Respond(ResponseStatus.Success);
                l.StartGame();
            }));
            server.SetHandler(OpCodes.RoomAccess, InLobby((m, u, l) =>
            {
                if (l.GameServer == null) m.Respond("The game is not running", ResponseStatus.Failed);
                else m.Respond(l.GetRoomAccess(), ResponseStatus.Success);
            }));
            server.SetHandler(OpCodes.FindGames, m => m.Respond(Lobbies.Values.Select(l => new GameInfoPacket
            {
                Id = l.Id, Name = l.Name, OnlinePlayers = l.Members.Count, MaxPlayers = l.MaxPlayers,
                Type = GameInfoType.Lobby, Properties = l.Properties
            }).ToList().ToBytes(), ResponseStatus.Success));
        }

        IncommingMessageHandler User(Action<IIncommingMessage, IUserExtension> handle) => m =>
        {
            var user = m.Peer.GetExtension<IUserExtension>();
            if (user == null) m.Respond("You are not logged in", ResponseStatus.Unauthorized);
            else handle(m, user);
        };

        IncommingMessageHandler InLobby(Action<IIncommingMessage, IUserExtension, BaseLobby> handle) => User((m, u) =>
        {
            var lobby = LobbyOf(m.Peer);
            if (lobby == null) m.Respond("You are not in a lobby", ResponseStatus.Failed);
            else handle(m, u, lobby);
        });

        void HandleCreate(IIncommingMessage message, IUserExtension user)
        {
            var args = new List<string>().FromBytes(message.AsBytes());
            var props = new Dictionary<string, string>();
            for (int i = 1; i + 1 < args.Count; i += 2) props[args[i]] = args[i + 1];
            if (!factories.TryGetValue(args[0], out var factory)) { message.Respond("Invalid lobby factory", ResponseStatus.Failed); return; }
            var lobby = (BaseLobby)factory(this, props, message.Peer);
            Lobbies[lobby.Id] = lobby;
            Debug.Log("Lobby created: " + lobby.Id + " " + lobby.Name);
            message.Respond(lobby.Id.ToString(), ResponseStatus.Success);
        }

        void HandleJoin(IIncommingMessage message, IUserExtension user)
        {
            if (!Lobbies.TryGetValue(message.AsInt(), out var lobby)) { message.Respond("Lobby was not found", ResponseStatus.Failed); return; }
            var old = LobbyOf(message.Peer);
            if (old == lobby) { message.Respond("You are already in this lobby", ResponseStatus.Failed); return; }
            old?.RemovePlayer(message.Peer);
            var error = lobby.AddPlayer(user);
            if (error != null) message.Respond(error, ResponseStatus.Failed);
            else message.Respond(lobby.GetData(user.Username), ResponseStatus.Success);
        }

        internal void Destroyed(BaseLobby lobby) { Lobbies.Remove(lobby.Id); Debug.Log("Lobby destroyed: " + lobby.Id); }
    }

    public class BaseLobby : ILobby
    {
        readonly List<LobbyTeam> teams;
        readonly LobbiesModule module;
        public int Id { get; }
        public string Name { get; set; }
        public LobbyConfig Config { get; }
        public LobbyState State { get; private set; } = LobbyState.Preparations;
        public LobbyMember GameMaster { get; private set; }
        public GameServerStandIn GameServer { get; private set; }
        public readonly Dictionary<string, LobbyMember> Members = new Dictionary<string, LobbyMember>();
        public readonly Dictionary<string, string> Properties = new Dictionary<string, string>();
        public int MaxPlayers => teams.Sum(t => t.MaxPlayers);
        public int MinPlayers => teams.Sum(t => t.MinPlayers);

        public BaseLobby(int id, IEnumerable<LobbyTeam> teams, LobbiesModule module, LobbyConfig config)
        {
            Id = id; this.teams = teams.ToList(); this.module = module; Config = config;
        }

        public void SetLobbyProperties(Dictionary<string, string> properties)
        {
            foreach (var kv in properties) SetLobbyProperty(kv.Key, kv.Value);
        }

        public void SetLobbyProperty(string key, string value)
        {
            Properties[key] = value;
            Broadcast(MessageHelper.Create(OpCodes.LobbyProperty, new List<string> { key, value }.ToBytes()));
        }

        /// The default applies only where the lobby has no value for the control's key.
        public void AddControl(LobbyPropertyData control, string defaultValue)
        {
            if (!Properties.ContainsKey(control.PropertyKey)) Properties[control.PropertyKey] = defaultValue;
        }

        public void Broadcast(IMessage message)
        {
            foreach (var m in Members.Values.ToList()) m.Peer.SendMessage(message, DeliveryMethod.ReliableSequenced);
        }

        /// Returns an error text, or null when the user joined.
        public string AddPlayer(IUserExtension user)
        {
            if (Members.ContainsKey(user.Username)) return "You are already in this lobby";
            if (State != LobbyState.Preparations && !Config.AllowJoiningWhenGameIsLive) return "The game is already running";
            var team = teams.FirstOrDefault(t => Members.Values.Count(m => m.Team == t) < t.MaxPlayers);
            if (team == null) return "Lobby is full";
            var member = new LobbyMember { Username = user.Username, Peer = user.Peer, Team = team };
            Broadcast(MessageHelper.Create(OpCodes.MemberJoined, member.ToData()));
            Members[member.Username] = member;
            member.onDisconnect = RemovePlayer;
            user.Peer.Disconnected += member.onDisconnect;
            if (GameMaster == null) GameMaster = member;
            return null;
        }

        public void RemovePlayer(IPeer peer)
        {
            var member = Members.Values.FirstOrDefault(m => m.Peer == peer);
            if (member == null) return;
            Members.Remove(member.Username);
            peer.Disconnected -= member.onDisconnect;
            Broadcast(MessageHelper.Create(OpCodes.MemberLeft, member.Username));
            if (Members.Count == 0) { module.Destroyed(this); return; }
            if (GameMaster == member)
            {
                GameMaster = Members.Values.First();
                Broadcast(MessageHelper.Create(OpCodes.MasterChanged, GameMaster.Username));
            }
        }

        public void SetMemberProperty(LobbyMember member, string key, string value)
        {
            member.Properties[key] = value;
            Broadcast(MessageHelper.Create(OpCodes.MemberProperty, new List<string> { member.Username, key, value }.ToBytes()));
        }

        public void SetReady(LobbyMember member, bool isReady)
        {
            member.IsReady = isReady;
            Broadcast(MessageHelper.Create(OpCodes.MemberReady, new List<string> { member.Username, isReady.ToString() }.ToBytes()));
            if (Config.StartGameWhenAllReady && State == LobbyState.Preparations && Members.Count >= MinPlayers && Members.Values.All(m => m.IsReady))
                StartGame();
        }

        /// Starts a game-server stand-in for the members and tells them the lobby is GameInProgress; they then ask for room access.
        public void StartGame()
        {
            GameServer = GameServerStandIn.Start(Members.Keys.ToList(), (g, winner) => Debug.Log("Lobby " + Id + " game ended, winner: " + winner));
            State = LobbyState.GameInProgress;
            Broadcast(MessageHelper.Create(OpCodes.StateChanged, (int)State));
        }

        public RoomAccessPacket GetRoomAccess() => new RoomAccessPacket
        {
            RoomIp = "127.0.0.1", RoomPort = GameServer.Port, AssignedPort = GameServer.Port,
            SceneName = "Level" + Properties.GetValueOrDefault(CustomSpawner.LEVEL) + "_Hole" + Properties.GetValueOrDefault(CustomSpawner.STARTHOLE)
        };

        public LobbyDataPacket GetData(string forUser) => new LobbyDataPacket
        {
            LobbyId = Id, LobbyName = Name, MaxPlayers = MaxPlayers, GameMaster = GameMaster?.Username, CurrentUserUsername = forUser,
            EnableReadySystem = Config.EnableReadySystem, State = State, Properties = new Dictionary<string, string>(Properties),
            Members = Members.Values.ToDictionary(m => m.Username, m => m.ToData())
        };
    }
}
