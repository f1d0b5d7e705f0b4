using Barebones.Networking;


/// <summary>
/// Packet that is sent by a client to the server
/// to challenge another user
/// </summary>
public class ChallengePacket : SerializablePacket
{
    /// <summary>
    /// The reader and writer below both use this field order, and that order is the wire layout. A
    /// new field must go at the same position in both methods.
    /// </summary>
    public string UserFrom;
    public string UserTo;
    public bool ChallengeResponse;
    public string LobbyName;
    public int HoleIndex;
    public bool IsRandom;
    public int MapIndex;
    public int PocetJamiek;

    /// <summary>
    /// Initialized packet with specified values
    /// </summary>
    public ChallengePacket(string userFrom, string userTo, bool response, string lobbyName)
    {
        UserFrom = userFrom;
        UserTo = userTo;
        ChallengeResponse = response;
        LobbyName = lobbyName;
    }

    /// <summary>
    /// Initialized empty packet (can be filled using FromBinaryReader function)
    /// </summary>
    public ChallengePacket()
    {
    }

    /// <summary>
    /// Reads in exactly the order ToBinaryWriter writes. Any mismatch shifts every later field.
    /// </summary>
    public override void FromBinaryReader(EndianBinaryReader reader)
    {
        UserFrom = reader.ReadString();
        UserTo = reader.ReadString();
        ChallengeResponse = reader.ReadBoolean();
        LobbyName = reader.ReadString();
        HoleIndex = reader.ReadInt32();
        IsRandom = reader.ReadBoolean();
        MapIndex = reader.ReadInt32();
        PocetJamiek = reader.ReadInt32();
    }

    public override void ToBinaryWriter(EndianBinaryWriter writer)
    {
        writer.Write(UserFrom);
        writer.Write(UserTo);
        writer.Write(ChallengeResponse);
        writer.Write(LobbyName);
        writer.Write(HoleIndex);
        writer.Write(IsRandom);
        writer.Write(MapIndex);
        writer.Write(PocetJamiek);
    }
}
