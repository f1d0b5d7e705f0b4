// Stand-in for the Barebones master-server framework (packets): binary packets and the framework's own packet types.
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Barebones.Networking
{
    public class EndianBinaryWriter : BinaryWriter
    {
        public EndianBinaryWriter(Stream s) : base(s, Encoding.UTF8) { }
        public override void Write(string value) => base.Write(value ?? "");
        public void Write(Dictionary<string, string> dict)
        {
            Write(dict?.Count ?? 0);
            if (dict != null) foreach (var kv in dict) { Write(kv.Key); Write(kv.Value); }
        }
    }

    public class EndianBinaryReader : BinaryReader
    {
        public EndianBinaryReader(Stream s) : base(s, Encoding.UTF8) { }
        public Dictionary<string, string> ReadDictionary()
        {
            var d = new Dictionary<string, string>();
            for (int n = ReadInt32(); n > 0; n--) d[ReadString()] = ReadString();
            return d;
        }
    }

    public interface ISerializablePacket
    {
        byte[] ToBytes();
        void ToBinaryWriter(EndianBinaryWriter writer);
        void FromBinaryReader(EndianBinaryReader reader);
    }

    public abstract class SerializablePacket : ISerializablePacket
    {
        public abstract void ToBinaryWriter(EndianBinaryWriter writer);
        public abstract void FromBinaryReader(EndianBinaryReader reader);
        public byte[] ToBytes()
        {
            var ms = new MemoryStream();
            ToBinaryWriter(new EndianBinaryWriter(ms));
            return ms.ToArray();
        }
    }

    public static class SerializationExtensions
    {
        public static byte[] ToBytes<T>(this List<T> list) where T : ISerializablePacket
        {
            var ms = new MemoryStream(); var w = new EndianBinaryWriter(ms);
            w.Write(list.Count);
            foreach (var p in list) p.ToBinaryWriter(w);
            return ms.ToArray();
        }

        public static byte[] ToBytes(this List<string> list)
        {
            var ms = new MemoryStream(); var w = new EndianBinaryWriter(ms);
            w.Write(list.Count);
            foreach (var s in list) w.Write(s);
            return ms.ToArray();
        }

        public static List<T> FromBytes<T>(this List<T> list, byte[] data) where T : ISerializablePacket, new()
        {
            var r = new EndianBinaryReader(new MemoryStream(data));
            for (int n = r.ReadInt32(); n > 0; n--) { var p = new T(); p.FromBinaryReader(r); list.Add(p); }
            return list;
        }

        public static List<string> FromBytes(this List<string> list, byte[] data)
        {
            var r = new EndianBinaryReader(new MemoryStream(data));
            for (int n = r.ReadInt32(); n > 0; n--) list.Add(r.ReadString());
            return list;
        }
    }
}

namespace Barebones.MasterServer
{
    using Barebones.Networking;

    public class AccountInfoPacket : SerializablePacket
    {
        public string Username;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
        public override void ToBinaryWriter(EndianBinaryWriter w) { w.Write(Username); w.Write(Properties); }
        public override void FromBinaryReader(EndianBinaryReader r) { Username = r.ReadString(); Properties = r.ReadDictionary(); }
    }

    public enum GameInfoType { Unknown, Lobby }

    public class GameInfoPacket : SerializablePacket
    {
        public int Id, OnlinePlayers, MaxPlayers;
        public string Address, Name;
        public bool IsPasswordProtected;
        public GameInfoType Type;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
        public override void ToBinaryWriter(EndianBinaryWriter w)
        {
            w.Write(Id); w.Write(Address); w.Write(Name); w.Write(OnlinePlayers); w.Write(MaxPlayers);
            w.Write(IsPasswordProtected); w.Write((int)Type); w.Write(Properties);
        }
        public override void FromBinaryReader(EndianBinaryReader r)
        {
            Id = r.ReadInt32(); Address = r.ReadString(); Name = r.ReadString(); OnlinePlayers = r.ReadInt32(); MaxPlayers = r.ReadInt32();
            IsPasswordProtected = r.ReadBoolean(); Type = (GameInfoType)r.ReadInt32(); Properties = r.ReadDictionary();
        }
    }

    public class RoomAccessPacket : SerializablePacket
    {
        public string RoomIp, SceneName;
        public int RoomPort, AssignedPort;
        public override void ToBinaryWriter(EndianBinaryWriter w) { w.Write(RoomIp); w.Write(RoomPort); w.Write(AssignedPort); w.Write(SceneName); }
        public override void FromBinaryReader(EndianBinaryReader r) { RoomIp = r.ReadString(); RoomPort = r.ReadInt32(); AssignedPort = r.ReadInt32(); SceneName = r.ReadString(); }
    }

    public class LobbyMemberData : SerializablePacket
    {
        public string Username, Team;
        public bool IsReady;
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
        public override void ToBinaryWriter(EndianBinaryWriter w) { w.Write(Username); w.Write(Team); w.Write(IsReady); w.Write(Properties); }
        public override void FromBinaryReader(EndianBinaryReader r) { Username = r.ReadString(); Team = r.ReadString(); IsReady = r.ReadBoolean(); Properties = r.ReadDictionary(); }
    }

    public class LobbyDataPacket : SerializablePacket
    {
        public int LobbyId, MaxPlayers;
        public string LobbyName, GameMaster, CurrentUserUsername, StatusText;
        public bool EnableReadySystem;
        public LobbyState State;
        public Dictionary<string, LobbyMemberData> Members = new Dictionary<string, LobbyMemberData>();
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
        public override void ToBinaryWriter(EndianBinaryWriter w)
        {
            w.Write(LobbyId); w.Write(MaxPlayers); w.Write(LobbyName); w.Write(GameMaster); w.Write(CurrentUserUsername);
            w.Write(StatusText); w.Write(EnableReadySystem); w.Write((int)State); w.Write(Properties);
            w.Write(Members.Count);
            foreach (var m in Members.Values) m.ToBinaryWriter(w);
        }
        public override void FromBinaryReader(EndianBinaryReader r)
        {
            LobbyId = r.ReadInt32(); MaxPlayers = r.ReadInt32(); LobbyName = r.ReadString(); GameMaster = r.ReadString(); CurrentUserUsername = r.ReadString();
            StatusText = r.ReadString(); EnableReadySystem = r.ReadBoolean(); State = (LobbyState)r.ReadInt32(); Properties = r.ReadDictionary();
            for (int n = r.ReadInt32(); n > 0; n--) { var m = new LobbyMemberData(); m.FromBinaryReader(r); Members[m.Username] = m; }
        }
    }

    /// Named by the game's lobby listener only: the lobbies here have one team and no chat.
    public class LobbyTeamData { }
    public class LobbyChatPacket { }
}
