// Stand-in for the Barebones master-server framework (client side): auth, lobbies and matchmaker over one client socket.
using System;
using System.Collections.Generic;
using Barebones.Networking;

namespace Barebones.MasterServer
{
    /// Msf.Client; a second user in a test is `new MsfClient(new ClientSocketUnet())`.
    public class MsfClient
    {
        public readonly IClientSocket Connection;
        public readonly MsfAuthClient Auth;
        public readonly MsfLobbiesClient Lobbies;
        public readonly MsfMatchmakerClient Matchmaker;
        /// <summary>
        /// This stub builds only auth, lobbies and matchmaker over the socket; the Barebones
        /// MsfClient also builds other modules, such as rooms, chat and profiles.
        /// </summary>
        public MsfClient(IClientSocket connection)
        {
            Connection = connection;
            Auth = new MsfAuthClient(connection);
            Lobbies = new MsfLobbiesClient(connection);
            Matchmaker = new MsfMatchmakerClient(connection);
        }
    }

    public class MsfAuthClient
    {
        readonly IClientSocket connection;
        public bool IsLoggedIn { get; private set; }
        public AccountInfoPacket AccountInfo { get; private set; }
        public event Action LoggedIn;
        public event Action LoggedOut;   // the master ends a session only with the connection; see Disconnected

        public MsfAuthClient(IClientSocket connection)
        {
            this.connection = connection;
            connection.Disconnected += () => IsLoggedIn = false;
        }

        /// <summary>
        /// This stub logs in with a username alone, while the Barebones client logs in with a
        /// username and password.
        /// </summary>
        public void LogIn(string username, Action<AccountInfoPacket, string> callback)
        {
            if (!connection.IsConnected) { callback(null, "Not connected to server"); return; }
            connection.SendMessage(MessageHelper.Create(OpCodes.LogIn, username), (status, response) =>
            {
                if (status != ResponseStatus.Success) { callback(null, response.AsString()); return; }
                AccountInfo = response.Deserialize(new AccountInfoPacket());
                IsLoggedIn = true;
                callback(AccountInfo, null);
                LoggedIn?.Invoke();
            });
        }
    }

    public class MsfMatchmakerClient
    {
        readonly IClientSocket connection;
        public MsfMatchmakerClient(IClientSocket connection) { this.connection = connection; }

        public void FindGames(Action<List<GameInfoPacket>> callback)
        {
            connection.SendMessage(MessageHelper.Create(OpCodes.FindGames), (status, response) =>
                callback(status == ResponseStatus.Success ? new List<GameInfoPacket>().FromBytes(response.AsBytes()) : new List<GameInfoPacket>()));
        }
    }

    public enum LobbyState { Preparations, GameInProgress }

    public interface ILobbyListener
    {
        void Initialize(JoinedLobby lobby);
        void OnMemberPropertyChanged(LobbyMemberData member, string property, string value);
        void OnMemberJoined(LobbyMemberData member);
        void OnMemberLeft(LobbyMemberData member);
        void OnLobbyLeft();
        void OnLobbyPropertyChanged(string property, string value);
        void OnMasterChanged(string masterUsername);
        void OnMemberReadyStatusChanged(LobbyMemberData member, bool isReady);
        void OnLobbyStatusTextChanged(string statusText);
        void OnLobbyStateChange(LobbyState state);
    }

    public class MsfLobbiesClient
    {
        readonly IClientSocket connection;
        public JoinedLobby LastJoinedLobby { get; private set; }

        public MsfLobbiesClient(IClientSocket connection)
        {
            this.connection = connection;
            On(OpCodes.MemberJoined, (l, m) =>
            {
                var d = m.Deserialize(new LobbyMemberData());
                l.Members[d.Username] = d;
                l.Listener?.OnMemberJoined(d);
            });
            On(OpCodes.MemberLeft, (l, m) =>
            {
                if (!l.Members.TryGetValue(m.AsString(), out var d)) return;
                l.Members.Remove(d.Username);
                l.Listener?.OnMemberLeft(d);
            });
            OnStrings(OpCodes.MemberReady, (l, s) =>
            {
                if (!l.Members.TryGetValue(s[0], out var d)) return;
                d.IsReady = bool.Parse(s[1]);
                l.Listener?.OnMemberReadyStatusChanged(d, d.IsReady);
            });
            OnStrings(OpCodes.MemberProperty, (l, s) =>
            {
                if (!l.Members.TryGetValue(s[0], out var d)) return;
                d.Properties[s[1]] = s[2];
                l.Listener?.OnMemberPropertyChanged(d, s[1], s[2]);
            });
            OnStrings(OpCodes.LobbyProperty, (l, s) => { l.Properties[s[0]] = s[1]; l.Listener?.OnLobbyPropertyChanged(s[0], s[1]); });
            On(OpCodes.MasterChanged, (l, m) => { l.Data.GameMaster = m.AsString(); l.Listener?.OnMasterChanged(l.Data.GameMaster); });
            On(OpCodes.StateChanged, (l, m) => { l.Data.State = (LobbyState)m.AsInt(); l.Listener?.OnLobbyStateChange(l.State); });
            On(OpCodes.StatusText, (l, m) => { l.Data.StatusText = m.AsString(); l.Listener?.OnLobbyStatusTextChanged(l.Data.StatusText); });
        }

        /// Pushes about the lobby this client is in.
        void On(short op, Action<JoinedLobby, IIncommingMessage> handle)
            => connection.SetHandler(op, m => { if (LastJoinedLobby != null && !LastJoinedLobby.HasLeft) handle(LastJoinedLobby, m); });
        void OnStrings(short op, Action<JoinedLobby, List<string>> handle)
            => On(op, (l, m) => handle(l, new List<string>().FromBytes(m.AsBytes())));

        /// Appends key, value, key, value... to args.
        static List<string> Pairs(List<string> args, Dictionary<string, string> properties)
        {
            foreach (var kv in properties) { args.Add(kv.Key); args.Add(kv.Value); }
            return args;
        }

        public void CreateAndJoin(string factory, Dictionary<string, string> properties, Action<JoinedLobby, string> callback)
        {
            connection.SendMessage(MessageHelper.Create(OpCodes.CreateLobby, Pairs(new List<string> { factory }, properties).ToBytes()), (status, response) =>
            {
                if (status != ResponseStatus.Success) { callback(null, response.AsString()); return; }
                JoinLobby(int.Parse(response.AsString()), callback);
            });
        }

        public void JoinLobby(int lobbyId, Action<JoinedLobby, string> callback)
        {
            connection.SendMessage(MessageHelper.Create(OpCodes.JoinLobby, lobbyId), (status, response) =>
            {
                if (status != ResponseStatus.Success) { callback(null, response.AsString()); return; }
                LastJoinedLobby = new JoinedLobby(response.Deserialize(new LobbyDataPacket()), connection);
                callback(LastJoinedLobby, null);
            });
        }

        public void SetMyProperties(Dictionary<string, string> properties, Action<bool, string> callback)
        {
            connection.SendMessage(MessageHelper.Create(OpCodes.SetMyProperties, Pairs(new List<string>(), properties).ToBytes()),
                (status, response) => callback(status == ResponseStatus.Success, status == ResponseStatus.Success ? null : response.AsString()));
        }
    }

    public class JoinedLobby
    {
        readonly IClientSocket connection;
        public LobbyDataPacket Data { get; }
        public int Id => Data.LobbyId;
        public string LobbyName => Data.LobbyName;
        public Dictionary<string, LobbyMemberData> Members => Data.Members;
        public Dictionary<string, string> Properties => Data.Properties;
        public LobbyState State => Data.State;
        public bool HasLeft { get; private set; }
        public ILobbyListener Listener { get; private set; }

        public JoinedLobby(LobbyDataPacket data, IClientSocket connection) { Data = data; this.connection = connection; }

        public void SetListener(ILobbyListener listener)
        {
            Listener = listener;
            listener?.Initialize(this);
        }

        /// The callback runs whatever the master answers; the lobby counts as left.
        public void Leave(Action callback = null)
        {
            connection.SendMessage(MessageHelper.Create(OpCodes.LeaveLobby, Id), (status, response) =>
            {
                HasLeft = true;
                Listener?.OnLobbyLeft();
                callback?.Invoke();
            });
        }

        public void SetReadyStatus(bool isReady, Action<bool, string> callback = null) => Request(OpCodes.SetReady, isReady.ToString(), callback);
        public void StartGame(Action<bool, string> callback) => Request(OpCodes.StartGame, "", callback);

        void Request(short op, string text, Action<bool, string> callback)
            => connection.SendMessage(MessageHelper.Create(op, text), (status, response) =>
                callback?.Invoke(status == ResponseStatus.Success, status == ResponseStatus.Success ? null : response.AsString()));

        public void GetLobbyRoomAccess(Action<RoomAccessPacket, string> callback)
        {
            connection.SendMessage(MessageHelper.Create(OpCodes.RoomAccess), (status, response) =>
            {
                if (status != ResponseStatus.Success) callback(null, response.AsString());
                else callback(response.Deserialize(new RoomAccessPacket()), null);
            });
        }
    }
}
